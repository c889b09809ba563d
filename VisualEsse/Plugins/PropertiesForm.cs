/*
 * Shows an always-on-top window where a drop-down lists one or more objects and a property grid
 * edits whichever one is picked. Each grid edit raises OnPropertyChanged with the edited object
 * and its position in the drop-down. UpdateTab swaps the object held at a given position.
 */
using System;
using System.Windows.Forms;

namespace VisualEsse.Plugins
{
    public partial class PropertiesForm : Form
    {
        /// <summary>
        /// The int passed is the drop-down position, which follows the order the objects were given
        /// to the constructor.
        /// </summary>
        public delegate void PropertyChangeDelegate(object obj,int tabIndex);
        public const int TabRenderableObject = 0;
        public const int TabAlgorithm = 1;
        public const int TabDataSource = 2;

        public PropertiesForm(object obj)
        {
            InitializeComponent();
            propertyGrid1.SelectedObject = obj;
            AddSourceObject(obj);
            // Selecting index 0 fires the SelectedIndexChanged handler, which loads that item into
            // the grid, so the list must hold at least one object by this point.
            sourceObjects.SelectedIndex = 0;
        }

        public PropertiesForm(params object[] objects)
        {
            InitializeComponent();
            foreach(object obj in objects)
                AddSourceObject(obj);
            sourceObjects.SelectedIndex = 0;
            propertyGrid1.SelectedObject = objects[0];
        }

        public int SelectedTab
        {
            get { return sourceObjects.SelectedIndex; }
            set { sourceObjects.SelectedIndex = value; }
        }

        /// <summary>
        /// An index outside 0 to Count-1 is ignored, and the grid is refreshed only when the
        /// replaced slot is the selected one.
        /// </summary>
        public void UpdateTab(int index, object newObject)
        {
            if (index < 0 || index > sourceObjects.Items.Count - 1)
                return;

            bool selected = sourceObjects.SelectedIndex == index;
            sourceObjects.Items.RemoveAt(index);
            sourceObjects.Items.Insert(index, newObject);
            if (selected)
            {
                sourceObjects.SelectedIndex = index;
                propertyGrid1.SelectedObject = newObject;
            }
        }

        private void AddSourceObject(Object obj)
        {
            sourceObjects.Items.Add(obj);
        }

        public event PropertyChangeDelegate OnPropertyChanged;
        private void propertyGrid1_PropertyValueChanged(object s, PropertyValueChangedEventArgs e)
        {
            if (OnPropertyChanged != null)
                OnPropertyChanged(propertyGrid1.SelectedObject, sourceObjects.SelectedIndex);
        }

        private void sourceObjects_SelectedIndexChanged(object sender, EventArgs e)
        {
            propertyGrid1.SelectedObject = sourceObjects.SelectedItem;
        }      
    }
}
