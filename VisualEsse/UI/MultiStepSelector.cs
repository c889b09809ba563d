/*
 * Shows a caption button that opens a cascade of list boxes, one per level of an IComplexSelector,
 * so the user picks a value step by step down to a final item. Each pick stores the chosen value
 * in selectionPath at the current level and opens the next box, placed to the left of the previous
 * one. When every level has a value, the item at the end of that path becomes the selection, or in
 * check mode is toggled in or out of checkedValues. Then all boxes close and SelectedItemChanged
 * fires. A level with a single value is picked automatically on the next Render.
 */
using System;
using WorldWind;
using System.Drawing;
using System.Collections.Generic;
using System.Windows.Forms;
using WorldWind.Renderable;
using WorldWind.Widgets;
using VisualEsse.DataEngine;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using Font=Microsoft.DirectX.Direct3D.Font;


namespace VisualEsse.UI
{
    public class MultiStepSelector : CompositeWidget
    {
        /// <summary>
        /// Colours are kept as ARGB ints or Color values; only the list box colours below are
        /// applied by this class.
        /// </summary>
        protected int colorBorder = Color.GhostWhite.ToArgb();
        protected int colorBackground = Color.FromArgb(50, 0, 0, 0).ToArgb();
        protected int colorText = Color.White.ToArgb();
        protected Color colorlbBorder = System.Drawing.Color.Gray;
        protected Color colorlbBackground = System.Drawing.Color.FromArgb(200, 20, 20, 80);
        protected int left = 4;
        protected int right = 4;
        protected int maxDropDownHeight = 100;
        /// <summary>
        /// Fixed widget height: the ClientSize setter and CloseUp force the height to this value
        /// whatever size is requested.
        /// </summary>
        protected int height = 22;

        protected IComplexSelector source;
        /// <summary>
        /// Holds the value chosen at each level from 0 to level-1; ValuesAtLevel and Find are read
        /// against it.
        /// </summary>
        protected object[] selectionPath;
        /// <summary>
        /// Index of the deepest open list box; -1 means no box is open.
        /// </summary>
        protected int level;
        protected ListBox[] boxes;
        protected object selectedItem;
        /// <summary>
        /// Set when the newly opened box has a single value; Render then selects that value.
        /// </summary>
        private bool assignSingleVariant;
        protected TextButton caption;
        protected Font fontItem;
        private bool checkMode;

        private Vector2[] outlineVerts = new Vector2[5];

        /// <summary>
        /// A list of values that have been checked when widget is in check mode.
        /// </summary>
        private List<object> checkedValues = new List<object>();

        public MultiStepSelector()
        {
            this.selectedItem = null;
            this.InitializeControls();
        }

        public bool CheckMode
        {
            get { return checkMode; }
            set
            {
                // The list is cleared only when check mode goes from off to on, so toggling it on
                // again starts with no checked values.
                if (!checkMode)
                    if (value)
                        checkedValues.Clear(); // emptying the list of checked values to avoid errors in multiple selection which uses it as its point of reference
                checkMode = value;
            }
        }

        public IComplexSelector Source
        {
            get { return source; }
            set
            {
                // Open boxes belong to the old source's levels, so they are closed before the
                // arrays are replaced.
                if (boxes != null)
                    CloseAll();
                source = value;
                checkedValues.Clear();
                selectedItem = null;
                if (this.SelectedItemChanged != null)
                    SelectedItemChanged(this, new EventArgs());

                if (source != null)
                {
                    // Both arrays get one slot per level of the new source; a null source leaves
                    // the old arrays in place.
                    selectionPath = new object[source.Levels];
                    boxes = new ListBox[source.Levels];
                    level = -1;
                }
            }
        }

        private void InitializeControls()
        {
            caption = new TextButton();
            caption.Text = "";
            caption.Visible = true;
            caption.ClientLocation = new Point(0, 0);
            caption.Click += this.OnCaptionClick;
            AddChildWidget(caption);
        }

        /// <summary>
        /// Returns the first value the source offers at the given level for the current path, and
        /// throws if it offers none.
        /// </summary>
        private object GetSingleVariant(int level)
        {
            object obj = null;
            foreach (object val in this.source.ValuesAtLevel(level, this.selectionPath))
            {
                obj = val;
                break;
            }
            if (obj == null)
                throw new ApplicationException("MultiStepSelector: error with variants detection.");
            return obj;
        }

        private void GoToNextLevel()
        {
            // Reaching source.Levels means every level has a value, so the branch below finishes
            // the selection instead of opening another box.
            ++level;
            if (level == this.source.Levels)
            {
                // Asks the source for the values one level past the last, using the full path, and
                // takes the first as the selected item; if none come back, selectedItem keeps its
                // old value.
                foreach (object val in this.source.ValuesAtLevel(level, selectionPath))
                {
                    selectedItem = val;
                    break;
                }

                // Toggles the item: a linear scan finds its position j; if found it is removed,
                // otherwise added. For example, with [A, B] and B picked, j becomes 1 and the list
                // becomes [A]; picking C gives [A, C].
                if (checkMode)
                {
                    bool amongCheckedValues = false;
                    int j = -1;
                    foreach (object obj in checkedValues)
                    {
                        j++;
                        amongCheckedValues = selectedItem.Equals(obj);
                        if (amongCheckedValues)
                            break;
                    }
                    if (amongCheckedValues)
                        checkedValues.RemoveAt(j);
                    else
                        checkedValues.Add(selectedItem);
                }

                // Closing also rewrites the caption from the new selection and check count, so it
                // has to come after the toggle.
                CloseAll();

                if (this.SelectedItemChanged != null)
                    SelectedItemChanged(this, new EventArgs());
            }
            else
            {
                ListBox listBox = new ListBox();
                listBox.CheckMode = checkMode;
                listBox.AutoCheck = false;
                // Only boxes after the first auto-size; the first keeps the selector's width from
                // SetupListBox.
                if (level > 0)
                {
                    listBox.AutoSize = true;
                    listBox.AutoSizeAlignment = ListBox.AutoSizeAlign.Right;
                }
                listBox.Visible = true;
                listBox.BackgroundColor = colorlbBackground;
                listBox.BorderColor = colorlbBorder;
                listBox.SelectedItemChanged += OnSelectedItemChangedAtLevel;

                int counter = 0; // to avoid multiple computation of source.ValuesAtLevel()
                foreach (object val in this.source.ValuesAtLevel(level, selectionPath))
                {
                    listBox.Items.Add(val);
                    ++counter;
                }

                // SetupListBox reads the item count and the current level for size and position,
                // so the items must be added first.
                SetupListBox(listBox);
                AddChildWidget(listBox);

                // managing check statuses
                foreach (object val in checkedValues)
                {
                    // skipping all irrelevant checked values
                    object[] origin = this.source.Find(val);

                    // An item counts only if the first level values of its path, as returned by
                    // Find, equal the current selection path.
                    bool match = true;
                    for (int i = 0; i < level; i++)
                        if (!selectionPath[i].Equals(origin[i]))
                        {
                            match = false;
                            break;
                        }

                    if (!match)
                        continue;

                    int k = 0;
                    foreach (object item in listBox.Items)
                    {
                        // Checks every item equal to the checked value's path entry at this level;
                        // items are matched with Equals, not by reference.
                        if (item.Equals(origin[level]))
                            listBox.SetChecked(k, true);
                        k++;
                    }
                }

                boxes[level] = listBox;

                // With exactly one value the path entry is filled at once, but the box's index is
                // set later in Render. That selection raises SelectedItemChanged and moves on to
                // the next level.
                if (counter == 1)
                {
                    // automatically select only level item and move on
                    this.selectionPath[level] = this.GetSingleVariant(level);
                    this.assignSingleVariant = true;
                }
            }
        }

        /// <summary>
        /// Places the child to the left of its parent and level with the parent's selected row. For
        /// example, a parent at X=0 whose selected row starts at 0, with a child 150 wide, gives x
        /// = -151.
        /// </summary>
        private Point GetChildLocation(ListBox parent, ListBox child)
        {
            Rectangle r = parent.SelectedItemRectangle;
            int x = r.Left + parent.ClientLocation.X;
            int y = r.Top + parent.ClientLocation.Y;
            return new Point(x - child.ClientSize.Width - 1, y);
        }

        private void OnSelectedItemChangedAtLevel(object sender, EventArgs e)
        {
            ListBox listbox = (ListBox)sender;
            // Finds which level raised the event; a box that is no longer in the array is ignored.
            int index = Array.FindIndex(boxes, obj => obj.Equals(listbox));
            if (index == -1)
                return;
            // getting rid of all lists after one that posted event
            while (level > index)
            {
                GoToPrevLevel();
            }
            this.selectionPath[level] = listbox.SelectedItem;
            GoToNextLevel();
        }

        /// <summary>
        /// Removes and disposes only the deepest box; doing nothing at -1 keeps the level from
        /// going below -1.
        /// </summary>
        private void GoToPrevLevel()
        {
            if (level == -1)
                return;
            RemoveChildWidget(boxes[level]);
            boxes[level].Dispose();
            boxes[level] = null;
            --level;
        }

        private void OnCaptionClick(object sender, EventArgs e)
        {
            // The caption acts as a toggle: a second click closes all boxes without changing the
            // selection.
            if (caption.Checked)
            {
                this.CloseAll();
            }
            else if (source != null)
            {
                caption.Checked = true;
                this.GoToNextLevel();
            }
        }

        private void SetupListBox(ListBox listBox)
        {
            // Sizes the box for its items, counting an empty list as one row, and caps the height
            // at maxDropDownHeight. For example, a box whose height for 12 rows is 180 is cut to
            // 100.
            int height = listBox.GetControlHeight(listBox.Items.Count > 0 ? listBox.Items.Count : 1);
            if (height > maxDropDownHeight)
                height = maxDropDownHeight;
            listBox.ClientSize = new Size(this.ClientSize.Width, height);

            // The first box sits one pixel below the caption (y = 23 with the default height 22);
            // later boxes use GetChildLocation against the previous level's box.
            listBox.ClientLocation = (level == 0) ? new Point(0, ClientSize.Height + 1) : this.GetChildLocation(boxes[level - 1], listBox);// for the first list; children boxes go on the left from a parent one
        }

        private void CloseAll()
        {
            for (int i = 0; i < boxes.Length; i++)
            {
                if (boxes[i] != null)
                {
                    RemoveChildWidget(boxes[i]);
                    boxes[i].Dispose();
                    boxes[i] = null;
                }
            }
            // Resets the path and level after all boxes have been disposed.
            this.selectionPath.Initialize();
            level = -1;
            if (selectedItem != null)
            {
                // Shows the selected item's text outside check mode or when exactly one value is
                // checked; with more checked values it shows the count, such as "3 items
                // selected".
                if (!checkMode || checkedValues.Count == 1)
                    caption.Text = this.selectedItem.ToString();
                else if (checkMode)
                    caption.Text = this.checkedValues.Count.ToString() + " items selected";
                else
                    caption.Text = "";
            }
            else
                caption.Text = "";
            caption.Checked = false;
            this.assignSingleVariant = false;
        }

        /// <summary>
        /// Closes on Escape: removes the boxes and resets the height, but leaves the caption text
        /// and the selection as they were.
        /// </summary>
        private void CloseUp()
        {
            base.ClientSize = new Size(this.ClientSize.Width, height);
            while (level > -1)
                this.GoToPrevLevel();
            caption.Checked = false;
            this.assignSingleVariant = false;
        }

        /// <summary>
        /// Draws the object.
        /// </summary>
        /// <param name="da"></param>
        public override void Render(DrawArgs da)
        {
            // checking widget's visibility
            if (!this.Visible)
                return;

            base.Render(da);

            // The automatic pick is done here, outside GoToNextLevel. This way the event chain it
            // starts runs on the next frame rather than inside the box-creation code.
            if (this.assignSingleVariant)
            {
                assignSingleVariant = false;
                if (level > -1 && boxes[level] != null)
                    boxes[level].SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Releases unmanaged resources.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            this.assignSingleVariant = false;
        }

        public override System.Drawing.Size ClientSize 
        {
            get { return base.ClientSize; }
            set 
            { 
                // Any height passed in is replaced by the fixed height; the caption always matches
                // the widget's size.
                value.Height = height;
                base.ClientSize = value;
                caption.ClientSize = value;
            }
        }

        public override bool OnMouseDown(MouseEventArgs e)
        {
            // Clicks inside the selector are passed on to the children and then reported as
            // handled, so the parent does not act on them too.
            if (IsPointInClientArea(e.X, e.Y))
            {
                base.OnMouseDown(e);
                return true;
            }
            return base.OnMouseDown(e);
        }
        public override bool OnMouseUp(MouseEventArgs e)
        {
            if (IsPointInClientArea(e.X, e.Y))
            {
                // this code is for preventing parent widget and top-level <code>Orb</code> from taking actions 
                // executed here.
                return true;
            }
            return base.OnMouseUp(e);
        }
        public override bool OnKeyDown(KeyEventArgs e)
        {
            //Checking Keys
            if (e.KeyCode == Keys.Escape && caption.Checked == true)
            {
                e.Handled = true;
                this.CloseUp();
                return true;
            }
            return base.OnKeyDown(e);
        }

        public int DropDownHeight
        {
            get { return this.maxDropDownHeight; }
            set { this.maxDropDownHeight = value; }
        }

        public object[] CheckedItems
        {
            get
            {
                // Outside check mode no checked items are reported, even if the list still holds
                // values from earlier.
                if (!checkMode || this.checkedValues.Count == 0)
                    return new object[0];

                // Returns a copy, so changing the result does not change the widget's checked
                // list.
                object[] result = new object[this.checkedValues.Count];
                int i = 0;
                foreach (object obj in this.checkedValues)
                    result[i++] = obj;
                return result;
            }
        }
        public object SelectedItem
        {
            get { return selectedItem; }
            set
            {
                selectedItem = value;
                // In check mode setting a value from code adds it to the checked list as well;
                // null only clears the selection.
                if (checkMode && value != null)
                    checkedValues.Add(value);
                caption.Text = selectedItem == null ? "" : selectedItem.ToString();
                if (SelectedItemChanged != null)
                    SelectedItemChanged(this, new EventArgs());
            }
        }

        public event EventHandler SelectedItemChanged;
    }
}
