/*
 * Shows a list of layers whose order the user can change. Up and Down swap the selected layer with
 * its neighbour directly in the list the caller passed in, refill the list box from that list, and
 * raise Reordered.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using WorldWind.Renderable;

namespace VisualEsse.UI
{
    /// <summary>
    /// Lists the plug-ins' layers, first drawn at the bottom; Up and Down move the selected layer
    /// in DataSource itself and raise Reordered.
    /// </summary>
    public class LayersOrderForm : Form
    {
        private List<RenderableObject> dataSource;
        private readonly System.Windows.Forms.ListBox list = new System.Windows.Forms.ListBox();

        public event EventHandler Reordered;

        public LayersOrderForm()
        {
            Text = "Layers order";
            ClientSize = new Size(260, 220);
            FormBorderStyle = FormBorderStyle.SizableToolWindow;
            list.SetBounds(8, 8, 170, 204);
            list.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            list.DisplayMember = "Name";
            Button up = new Button { Text = "Up", Anchor = AnchorStyles.Top | AnchorStyles.Right };
            up.SetBounds(186, 8, 66, 24);
            up.Click += delegate { MoveSelected(-1); };
            Button down = new Button { Text = "Down", Anchor = AnchorStyles.Top | AnchorStyles.Right };
            down.SetBounds(186, 40, 66, 24);
            down.Click += delegate { MoveSelected(1); };
            Controls.AddRange(new Control[] { list, up, down });
        }

        public List<RenderableObject> DataSource
        {
            get { return dataSource; }
            set
            {
                dataSource = value;
                // The list box holds its own copy of the items, so later changes to the list show
                // only after DataSource is set again; a null value leaves the box empty.
                list.Items.Clear();
                if (value != null)
                    list.Items.AddRange(value.ToArray());
            }
        }

        /// <summary>
        /// Swaps the selected layer with its neighbour by offset.
        /// </summary>
        private void MoveSelected(int offset)
        {
            int i = list.SelectedIndex, j = i + offset;
            // With nothing selected, i is -1. Moving the first layer up or the last one down puts
            // j outside the list. All of these return without change.
            if (dataSource == null || i < 0 || j < 0 || j >= dataSource.Count)
                return;
            // The swap holds the list's lock, so code that also locks this list never sees it half
            // swapped.
            lock (dataSource)
            {
                RenderableObject ro = dataSource[i];
                dataSource[i] = dataSource[j];
                dataSource[j] = ro;
            }
            // Refilling clears the selection, so it is set to j afterwards. With A, B, C and B
            // selected, Up gives B, A, C with B still selected at index 0.
            DataSource = dataSource;
            list.SelectedIndex = j;
            if (Reordered != null)
                Reordered(this, EventArgs.Empty);
        }
    }
}
