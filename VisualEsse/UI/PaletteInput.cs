/*
 * A modal dialog that shows a palette's type, range source and numeric range in four labelled
 * rows. The setter stores the given palette and loads it into the controls. The getter starts from
 * that stored palette and overwrites its fields from the controls, so callers set the property
 * before showing the form and read it after it closes with OK.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using VisualEsse.DataEngine;
using VisualEsse.DataEngine.Types;

namespace VisualEsse.UI
{
    /// <summary>
    /// Edits a palette's type, value range and range source; OK keeps the edits.
    /// </summary>
    public class PaletteInput : Form
    {
        /// <summary>
        /// The getter's base: keeps fields the dialog has no control for, and supplies the range
        /// when typed bounds fail to parse.
        /// </summary>
        private PaletteDescription palette;
        private readonly System.Windows.Forms.ComboBox type = new System.Windows.Forms.ComboBox { DropDownStyle = ComboBoxStyle.DropDownList };
        private readonly System.Windows.Forms.ComboBox minmax = new System.Windows.Forms.ComboBox { DropDownStyle = ComboBoxStyle.DropDownList };
        private readonly TextBox min = new TextBox(), max = new TextBox();

        public PaletteInput()
        {
            Text = "Palette";
            ClientSize = new Size(260, 160);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            type.Items.AddRange(new object[] { PaletteDescription.PaletteType.RedGreenBlue,
                PaletteDescription.PaletteType.BlackAndWhiteHoles, PaletteDescription.PaletteType.BlackAndWhiteHolesTBorder });
            // Items are the enum's names as strings, so the setter selects by ToString and the
            // getter converts back with Enum.Parse.
            minmax.Items.AddRange(Array.ConvertAll(Enum.GetNames(typeof(PaletteDescription.MinMaxType)), s => (object)s));
            string[] names = { "Type", "Range from", "Minimum", "Maximum" };
            Control[] edits = { type, minmax, min, max };
            for (int i = 0; i < edits.Length; i++)
            {
                // Rows are 28 pixels apart, and labels sit 2 pixels lower to line up with their
                // edits; the last row ends at 116, above the buttons.
                Controls.Add(new System.Windows.Forms.Label { Text = names[i], Bounds = new Rectangle(8, 10 + 28 * i, 80, 20) });
                edits[i].SetBounds(92, 8 + 28 * i, 160, 24);
                Controls.Add(edits[i]);
            }
            Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Bounds = new Rectangle(92, 126, 76, 26) };
            Button cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Bounds = new Rectangle(176, 126, 76, 26) };
            Controls.AddRange(new Control[] { ok, cancel });
            AcceptButton = ok;
            CancelButton = cancel;
        }

        public PaletteDescription PaletteDescription
        {
            get
            {
                PaletteDescription p = palette;
                p.type = (PaletteDescription.PaletteType)type.SelectedItem;
                p.minmaxType = (PaletteDescription.MinMaxType)Enum.Parse(typeof(PaletteDescription.MinMaxType), (string)minmax.SelectedItem);
                double a, b;
                // Both bounds use the invariant culture, as the setter does, so the decimal
                // separator is a dot whatever the locale; if either bound fails to parse, the
                // stored range is kept whole.
                if (double.TryParse(min.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out a)
                    && double.TryParse(max.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out b))
                    p.range = new Range(a, b);
                return p;
            }
            set
            {
                palette = value;
                type.SelectedItem = value.type;
                minmax.SelectedItem = value.minmaxType.ToString();
                min.Text = value.range.Min.ToString(CultureInfo.InvariantCulture);
                max.Text = value.range.Max.ToString(CultureInfo.InvariantCulture);
            }
        }
    }
}
