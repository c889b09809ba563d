/*
 * Lays out every control by hand in the constructor. AddRow stacks rows 28 pixels apart, and the
 * radio buttons switch which fields are enabled. The public properties read the choice back once
 * the form has closed.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Settings = VisualEsse.DataEngine.Properties.Settings;

namespace VisualEsse.Grids.UI
{
    /// <summary>
    /// Asks where a new grid layer takes its data from: a saved data service response file, or
    /// a data service resource. The service fields start from the application settings. OK sets
    /// DialogResult and closes the form; the owner reads the choice when the form has closed.
    /// </summary>
    public class AddParameterForm : Form
    {
        public enum ParameterSourceType { File, Web }

        /// <summary>
        /// Both radio buttons are added straight to the form, so WinForms treats them as one group:
        /// checking one unchecks the other.
        /// </summary>
        private RadioButton fileRadio = new RadioButton();
        private RadioButton webRadio = new RadioButton();
        private TextBox fileBox = new TextBox();
        private Button browseButton = new Button();
        private TextBox urlBox = new TextBox();
        private TextBox resourceBox = new TextBox();
        private TextBox sourceBox = new TextBox();

        public AddParameterForm()
        {
            Text = "Add Parameter";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = false;
            ClientSize = new Size(420, 230);

            fileRadio.Text = "Saved response file";
            fileRadio.Checked = true;
            webRadio.Text = "Data service";
            browseButton.Text = "...";
            browseButton.Click += new EventHandler(OnBrowse);
            urlBox.Text = Settings.Default.DataServiceUrl;
            resourceBox.Text = Settings.Default.ResourceName;
            sourceBox.Text = Settings.Default.DataSource;
            // Only fileRadio is watched. CheckedChanged fires on both check and uncheck, so a
            // switch either way updates the fields.
            fileRadio.CheckedChanged += new EventHandler(OnSourceTypeChanged);

            // y is the top of the next row, and each AddRow call moves it down 28 pixels.
            int y = 10;
            AddRow(fileRadio, null, ref y);
            // The empty label gives the file box the indented layout of a labelled row.
            AddRow(new Label(), fileBox, ref y);
            // This runs after AddRow has set the width, so the box shrinks from 295 to 260 pixels.
            // That leaves a 5-pixel gap and a 30-pixel button ending at x = 410 inside the
            // 420-pixel client area.
            fileBox.Width -= 35;
            browseButton.SetBounds(fileBox.Right + 5, fileBox.Top, 30, fileBox.Height);
            Controls.Add(browseButton);
            AddRow(webRadio, null, ref y);
            AddRow(MakeLabel("URL"), urlBox, ref y);
            AddRow(MakeLabel("Resource"), resourceBox, ref y);
            AddRow(MakeLabel("Data source"), sourceBox, ref y);

            Button ok = new Button();
            ok.Text = "OK";
            // OK sits at x = 250 and Cancel at x = 335, each 75 wide, below the last row.
            ok.SetBounds(ClientSize.Width - 170, y + 5, 75, 25);
            ok.Click += new EventHandler(OnOk);
            Button cancel = new Button();
            cancel.Text = "Cancel";
            cancel.SetBounds(ClientSize.Width - 85, y + 5, 75, 25);
            cancel.Click += new EventHandler(OnCancel);
            Controls.Add(ok);
            Controls.Add(cancel);
            // Enter clicks OK and Esc clicks Cancel.
            AcceptButton = ok;
            CancelButton = cancel;
            // fileRadio was checked before the handler was attached, so it is called once here to
            // set the starting enabled state.
            OnSourceTypeChanged(this, EventArgs.Empty);
        }

        public ParameterSourceType SourceType
        {
            // Read from the radio button each time.
            get { return fileRadio.Checked ? ParameterSourceType.File : ParameterSourceType.Web; }
        }

        /// <summary>
        /// All four text properties return the box contents whatever SourceType is, so the caller
        /// picks by SourceType.
        /// </summary>
        public string FileName
        {
            get { return fileBox.Text; }
        }

        public string DataServiceUrl
        {
            get { return urlBox.Text; }
        }

        public string ResourceName
        {
            get { return resourceBox.Text; }
        }

        public string DataSource
        {
            get { return sourceBox.Text; }
        }

        private static Label MakeLabel(string text)
        {
            Label label = new Label();
            label.Text = text;
            return label;
        }

        /// <summary>
        /// With no right control, the left one spans a 300-pixel row at x = 10. Otherwise the label
        /// sits at x = 30, 3 pixels lower, and the field runs from x = 115 to 10 pixels short of
        /// the right edge.
        /// </summary>
        private void AddRow(Control left, Control right, ref int y)
        {
            if (right == null)
            {
                left.SetBounds(10, y, 300, 22);
            }
            else
            {
                left.SetBounds(30, y + 3, 80, 22);
                // The width depends on ClientSize, so ClientSize must be set before any row is
                // added.
                right.SetBounds(115, y, ClientSize.Width - 125, 22);
            }
            Controls.Add(left);
            if (right != null)
                Controls.Add(right);
            y += 28;
        }

        private void OnSourceTypeChanged(object sender, EventArgs e)
        {
            bool file = fileRadio.Checked;
            fileBox.Enabled = browseButton.Enabled = file;
            urlBox.Enabled = resourceBox.Enabled = sourceBox.Enabled = !file;
        }

        /// <summary>
        /// The dialog starts from the current text; cancelling leaves the text unchanged.
        /// </summary>
        private void OnBrowse(object sender, EventArgs e)
        {
            using (OpenFileDialog dialog = new OpenFileDialog())
            {
                dialog.FileName = fileBox.Text;
                if (dialog.ShowDialog(this) == DialogResult.OK)
                    fileBox.Text = dialog.FileName;
            }
        }

        /// <summary>
        /// The values are not checked here; the owner gets whatever the boxes hold.
        /// </summary>
        private void OnOk(object sender, EventArgs e)
        {
            DialogResult = DialogResult.OK;
            Close();
        }

        private void OnCancel(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
            Close();
        }
    }
}
