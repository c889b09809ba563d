/*
 * Builds an editor panel for an object by reflecting over its public instance properties and
 * adding a control for each one marked with DisplayModeAttribute. The controls are stacked from
 * top to bottom. Palette properties get a WidgetColorPalette, whose changes are passed on to
 * PaletteDescriptionChangeEvent. ComboBox properties get a label and a combo box filled from the
 * attribute's StringConverter; a new pick is converted back and written to the property. Each
 * control's Tag holds its PropertyInfo, which the change handler uses to find the property to set.
 * The panel's height follows the controls it holds, and it hides itself when none apply.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using System.Reflection;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Diagnostics;
using System.Collections.Generic;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using WorldWind;
using WorldWind.Widgets;
using VisualEsse.DataEngine;
using Font=Microsoft.DirectX.Direct3D.Font;
using VisualEsse;

namespace VisualEsse.UI
{
    /// <summary>
    /// Widget providing means to view and modify a public properties of given object.
    /// </summary>
    public class PropertiesWidget : CompositeWidget, IDisposable
    {
        /// <summary>
        /// Layout constants: horizontal margin, top offset of the first control, and the gap added
        /// after each property's controls.
        /// </summary>
        protected const int left=10;
        protected const int top = 4;
        protected const int inter = 6;

        /// <summary>
        /// The height of 3 is used whenever the panel has no controls.
        /// </summary>
        public static readonly Size DefaultSize =  new Size(250, 3);

        protected string homeDir;

        /// <summary>
        /// Constructor.
        /// </summary>
        public PropertiesWidget()
        {
            homeDir = PluginExtensions.HomeDirectory;
            ClientSize = DefaultSize;
        }

        protected object selectedObject;
        /// <summary>
        /// Gets or sets an <see cref="System.Object"/> which properties 
        /// is to be edited by this widget.
        /// </summary>
        public object SelectedObject 
        { 
            get 
            { 
                return selectedObject; 
            } 
            set 
            {
                // Every assignment rebuilds all controls, even if the same object is assigned
                // again.
                selectedObject = value;
                CreateControls();
                if (SelectedObjectChanged != null) 
                    SelectedObjectChanged(this, new EventArgs());
            }
        }

        /// <summary>
        /// Iterates over public, properties of selected object and 
        /// adds corresponding editor controls for it.
        /// </summary>
        protected void CreateControls()
        {
            // Removes the previous object's editors before building new ones.
            ChildWidgets.Clear();
            if (selectedObject == null)
            {
                ClientSize = new Size(ClientSize.Width, DefaultSize.Height);
                return;
            }

            int currentY = top;
            Type t = selectedObject.GetType();

            // Properties without DisplayModeAttribute are skipped. A property whose control type
            // has no case here still adds the inter gap.
            foreach(PropertyInfo p in t.GetProperties(BindingFlags.Public|BindingFlags.Instance))
            {
               try
               {
                   object[] attrs = p.GetCustomAttributes(typeof(DisplayModeAttribute), false);
                    if (attrs.Length == 0) continue;
                    DisplayModeAttribute attr = attrs[0] as DisplayModeAttribute;

                    switch(attr.Type)
                    {
                        case DisplayModeAttribute.ControlType.Palette:
                            AddPalette(p, p.GetValue(selectedObject, null), ref currentY);
                            break;
                        case DisplayModeAttribute.ControlType.ComboBox:
                            AddComboBox(p, attr.StringConverter, ref currentY);
                            break;
                    }
                    currentY += inter;
                }
                catch(Exception ex)
                {
                    // A failing property is reported in a message box and the loop carries on with
                    // the next one, so one bad property does not stop the rest.
                    MessageBox.Show(ex.StackTrace, ex.Message);
                }
            }

            if (ChildWidgets.Count == 0)
            {
                Visible = false;
                ClientSize = new Size(ClientSize.Width, DefaultSize.Height);
            }
            else
            {
                Visible = true;
                // The final currentY becomes the height, so the panel fits the stacked controls
                // plus the last gap.
                ClientSize = new Size(ClientSize.Width, currentY);
            }
        }

        /// <summary>
        /// Adds combobox to show data from propery <code>p</code>.
        /// </summary>
        protected virtual void AddComboBox(PropertyInfo p, StringConverter converter, ref int currentY)
        {
            // Adds a 15-pixel label and then the combo 5 pixels below it. For example, starting at
            // y=4, the label sits at 4 and the combo at 24.
            if (converter == null)
                throw new Exception("Converter must be instantiated.");

            object v = p.GetValue(selectedObject, null);

            TextLabel label = new TextLabel();
            label.ParentWidget = this;
            label.ClientLocation = new Point(left, currentY);
            label.ClientSize = new Size(PreferredControlWidth, 15);
            label.Text = p.Name + ":";
            currentY += label.ClientSize.Height + 5;
            ChildWidgets.Add(label);

            ComboBox combo = new ComboBox();
            combo.Tag = p;
            combo.ParentWidget = this;
            combo.ClientLocation = new Point(left, currentY);
            combo.ClientSize = new Size(PreferredControlWidth, 0);
            int selectedVariant = 0;

            ICollection vals = GetValuesForComboBox(p, converter);

            foreach (string s in vals)
            {
                int index = combo.Items.Add(s);
                // == on object compares references, so the current value counts as a match only
                // when the converter returns that same instance; otherwise the first entry (index
                // 0) is selected.
                if (v == converter.ConvertFrom(s))
                    selectedVariant = index;
            }

            ChildWidgets.Add(combo);
            // The handler is attached before the initial index is set.
            combo.SelectedItemChanged += new System.EventHandler(OnComboBoxSelectedItemChanged);
            combo.SelectedIndex = selectedVariant;
            currentY += combo.ClientSize.Height;
        }

        /// <summary>
        /// Returns collection of values to be assigned to combobox created for specified property.
        /// </summary>
        protected virtual ICollection GetValuesForComboBox(PropertyInfo p, StringConverter converter)
        {
            return converter.GetStandardValues();
        }

        private void OnComboBoxSelectedItemChanged(object sender, System.EventArgs e)
        {
            ComboBox cb = sender as ComboBox;
            PropertyInfo p = FindPropertyFor(cb);
            if (p == null) return;

            object[] attrs = p.GetCustomAttributes(typeof(DisplayModeAttribute), false);
            if (attrs.Length == 0) return; 
            DisplayModeAttribute attr = attrs[0] as DisplayModeAttribute;

            // Only results that convert to a Type are written to the property; anything else
            // leaves it unchanged.
            Type val = attr.StringConverter.ConvertFrom(cb.SelectedItem) as Type;
            if (val == null) return;
            p.SetValue(selectedObject, val, null);
        }

        /// <summary>
        /// Adds palette widget to show data from propery <code>p</code>. 
        /// </summary>
        protected virtual void AddPalette(PropertyInfo p, object value, ref int currentY)
        {
            // The cast throws for a property whose value is not a PaletteDescription;
            // CreateControls catches this and reports it.
            PaletteDescription v = (PaletteDescription)value;
            WidgetColorPalette widget = new WidgetColorPalette(v, homeDir);
            widget.Tag = p;
            widget.ClientLocation = new Point(left, currentY);
            int width = PreferredControlWidth;
            widget.ClientSize = new Size(width, 55);
            widget.Visible = true;
            widget.ParentWidget = this;
            ChildWidgets.Add(widget);
            // Palette edits are reported through this widget's own event.
            widget.PaletteDescriptionChangeEvent += new PaletteDescriptionChangeHandler(widget_PaletteDescriptionChangeEvent);
            currentY += widget.ClientSize.Height;
        }

        /// <summary>
        /// Propagating event from palette widget to its owner (to ensure bubbling).
        /// </summary>
        private void widget_PaletteDescriptionChangeEvent(object sender, PaletteDescriptionChangeEventArgs e)
        {
            if (PaletteDescriptionChangeEvent != null)
                PaletteDescriptionChangeEvent(sender, e);
        }

        private PropertyInfo FindPropertyFor(IWidget widget)
        {
            // Editors carry their PropertyInfo in Tag; a widget without one gives null, and the
            // combo handler then ignores the event.
            return widget.Tag as PropertyInfo;
        }

        private int PreferredControlWidth
        {
            get
            {
                // Controls leave a left margin on both sides. For example, the default width of
                // 250 gives controls 230 pixels wide.
                return ClientSize.Width - 2 * left;
            }
        }

        /// <summary>
        /// Draws the object.
        /// </summary>
        /// <param name="drawArgs">The draw arguments.</param>
        public override void Render(DrawArgs drawArgs)
        {
            if (!Visible) return;
            base.Render(drawArgs);
        }

        /// <summary>
        /// Invoked when changes in palettes are taken place.
        /// </summary>
        public event PaletteDescriptionChangeHandler PaletteDescriptionChangeEvent;
        /// <summary>
        /// Invoked when selected object is changed.
        /// </summary>
        public event EventHandler SelectedObjectChanged;

        /// <summary>
        /// Releases unmanaged resources.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
        }
    }
}
