/*
 * Stacks widgets vertically in a panel and keeps each one under a string key, with a count of how
 * many callers asked for it. InsertControl either raises the count of an existing key or creates
 * the widget from its type by reflection. It then records the widget in the key map, the child
 * list and the display order, and lays the panel out again. RearrangeControls sizes the panel to
 * fit its children, centres each one, and runs again whenever a child resizes. RemoveControl drops
 * references and hides the panel once no keys remain. Render draws the children in reverse display
 * order.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using WorldWind.Widgets;
using WorldWind;
using System.Reflection;

namespace VisualEsse.UI
{
    /// <summary>
    /// Widget container. Actual widgets are shared between containers so there is no need
    /// to track where a widget is present.
    /// </summary>
    public abstract class ControlPanelContainer : CompositeWidget, IDisposable
    {
        /// <summary>
        /// Set on the first Dispose so that later Dispose calls and the finalizer do nothing.
        /// </summary>
        private bool disposed;
        /// <summary>
        /// Maps each key to its widget and count. A key appears once however many callers share it,
        /// and orderedControls holds the same widgets in top-to-bottom display order.
        /// </summary>
        private Dictionary<string, WidgetRef> controls = new Dictionary<string, WidgetRef>();
		private List<IWidget> orderedControls = new List<IWidget>();
        /// <summary>
        /// Margins in pixels: TopMargin goes above the first child, BottomMargin below the last,
        /// and SideMargin on both the left and the right.
        /// </summary>
        protected int TopMargin = 5;
        protected int BottomMargin = 5;
        protected int SideMargin = 2;

        ~ControlPanelContainer()
        {
            Dispose(false);
        }

        /// <summary>
        /// Removes all controls and disposes widgets that implement IDisposable
        /// </summary>
        public virtual void Clear()
        {
            for (int i = 0; i < ChildWidgets.Count; i++)
            {
                IDisposable d = ChildWidgets[i] as IDisposable;
                if (d != null)
                    d.Dispose(); 
            }

            base.Dispose();

            orderedControls.Clear();
            controls.Clear();
            ChildWidgets.Clear();
        }

        /// <summary>
        /// Adds a control that will be displayed in specified position in the container.
        /// If a control already exists, returns reference to it instead.
        /// </summary>
        /// <param name="key">Uniquely identifies the widget instance</param>
        /// <param name="controlType">Control class type</param>
        /// <returns></returns>
		public virtual IWidget AddControl(string key,Type controlType)
		{
			// Passing the current count as the position appends the widget at the bottom of the
			// stack.
			return InsertControl(orderedControls.Count, key, controlType);
		}

        /// <summary>
        /// Adds a control that will be inserted in the given position in the area. The control is
        /// only added if it no control with the specified key exists in the container
        /// </summary>
        /// <param name="position">Position to insert control</param>
        /// <param name="key">Control ID</param>
        /// <param name="controlType">Control class type</param>
        /// <returns>Added or existing control</returns>
        public virtual IWidget InsertControl(int position, string key, Type controlType)
        {
            // Control already exists. IncRef
            if (controls.ContainsKey(key))
            {
                // A repeated key returns the existing widget and ignores controlType, so a
                // different type is never created under a key that is already taken.
                WidgetRef r = controls[key];
                r.AddRef();
                return r.Widget;
            }

            // Shows the panel again if RemoveControl hid it when its last key went away.
            if (!Visible) Visible = true;

            // Add a new control
            IWidget w = controlType.Assembly.CreateInstance(controlType.ToString()) as IWidget;
            if (w == null)
                throw new ArgumentException("Control must implement IWidget interface", "controlType");

            controls.Add(key, new WidgetRef(w));
            w.ParentWidget = this;
            ChildWidgets.Add(w);
			// position indexes orderedControls only, while ChildWidgets always gets the widget at
			// its end, so display order and child order can differ.
			orderedControls.Insert(position, w);

            RearrangeControls();

            // Prepare to handle size changes
            WidgetBase wb = w as WidgetBase;
            if (wb != null)
            {
                // Any later size change of the child runs the layout again, so the stack stays
                // centred and the panel still fits.
                wb.Resize += new EventHandler(OnChildResize);
                ControlPanelTab cpt = wb as ControlPanelTab;
                if(cpt != null)
                {
                    cpt.Closing += new EventHandler(OnTabClosing);
                }
            }

            // The key is kept in Tag so that OnTabClosing can find which entry to release from the
            // widget alone.
            w.Tag = key;
            return w;
        }

        private void OnTabClosing(object sender,EventArgs e)
        {
            // Release reference treating alive widget as external control
            string key = (sender as IWidget).Tag as string;
            RemoveControl(key);
        }

        private void OnChildResize(object sender, EventArgs e)
        {
            RearrangeControls();
        }

        /// <summary>
        /// Calculates total child widget size and repositions each child control into new place 
        /// </summary>
        public virtual void RearrangeControls()
        {
            // Size parent widget accordingly
            Size total = GetTotalSize();
            int top = TopMargin;
			// Make all child widget be in the center
			foreach (IWidget w in orderedControls)
			{
                // With two children of 100x20 and 80x30 and margins of 5, 5 and 2, the total is
                // 104x60. The first child goes to (2, 5) and the second to (12, 25), each centred
                // by halving the spare width.
                w.ClientLocation = new Point((total.Width - w.ClientSize.Width) / 2, top);
				top += w.ClientSize.Height;
			}

            ClientSize = total;
        }

        protected Size GetTotalSize()
        {
            int maxWidth = 0;
            int totalHeight = TopMargin;
            
            // Based of min client size
			for (int i = 0; i < orderedControls.Count; i++)
			{
				IWidget w = orderedControls[i];
                Size childSize = w.ClientSize;

                totalHeight += childSize.Height;
				if (maxWidth < childSize.Width) maxWidth = childSize.Width;
			}

            // SideMargin is shifted left by one to double it, giving a margin on each side. With
            // no children the result is 4x10 for the default margins.
            return new Size(maxWidth + (SideMargin<<1), totalHeight + BottomMargin);
        }

        /// <summary>
        /// Checks if the container has a wigdet associated with that key
        /// </summary>
        /// <param name="key">Key to check</param>
        /// <returns>Value indicating whether the specified key exists</returns>
        protected bool ContainsKey(string key)
        {
            return controls.ContainsKey(key);
        }

        /// <summary>
        /// Retrieves a control with a given ID
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public virtual IWidget this[string key]
        {
            get
            {
                if (!controls.ContainsKey(key))
                    throw new ArgumentException("No control is associated with specified key", "key");
                return controls[key].Widget;
            }
        }

        /// <summary>
        /// Number of controls in the container
        /// </summary>
        public int Count
        {
            // Counts distinct keys, not the references held on them.
            get { return controls.Count; }
        }

        /// <summary>
        /// Releases reference to the control and removes the widget from the container
        /// depending on the result of the release. Assumes it is not used outside container,
        /// so disposes it as well.
        /// </summary>
        /// <param name="key">ID of the control to release</param>
        /// <returns>True if the control has been removed from the container</returns>
        public virtual bool RemoveControl(string key)
        {
            bool removed = false;

            // Releasing an unknown key throws, so each release must match an earlier add of the
            // same key.
            if (!controls.ContainsKey(key))
                throw new ArgumentException("No control is associated with specified key", "key");

            WidgetRef r = controls[key];
            if (!r.Release())
            {
                int index=0;
                for (; index < ChildWidgets.Count; index++)
                {
                    // The search compares object identity, so only this exact widget instance is
                    // found, even if another child compares equal.
                    if (object.ReferenceEquals(ChildWidgets[index], r.Widget))
                        break;
                }
                orderedControls.Remove(r.Widget);

                // If the widget is not among the children, the loop ends at Count and nothing is
                // removed from ChildWidgets.
                if (index < ChildWidgets.Count)
                    ChildWidgets.RemoveAt(index);

                controls.Remove(key);
                WidgetBase wb = r.Widget as WidgetBase;
                if(wb != null)
                    wb.Resize -= new EventHandler(OnChildResize);

                if (r.Widget is IDisposable) (r.Widget as IDisposable).Dispose();
                RearrangeControls();
                removed = true;
            }

            // Hide container if there is not child left
            if (controls.Count <= 0 && Visible) Visible = false;

            return removed;
        }

        public override void Dispose()
        {
            Dispose(true);
        }

        private void Dispose(bool supress)
        {
            if (!disposed)
            {
                // Dispose each widget (in case it implements IDisposable)
                for (int i = 0; i < ChildWidgets.Count; i++)
                {
                    IDisposable d = ChildWidgets[i] as IDisposable;
                    if (d != null)
                        d.Dispose(); 
                }

                base.Dispose();
                orderedControls.Clear();
                controls.Clear();
                disposed = true;
                // The finalizer passes false, so finalization is suppressed only on an explicit
                // Dispose call.
                if (supress) GC.SuppressFinalize(this);
            }
        }

        public override void Render(DrawArgs da)
        {
            if (!Visible) return;
            int count = orderedControls.Count;
            // Counting down from the last index draws the bottom widget first and the top widget
            // last.
            while (--count >= 0)
            {
                orderedControls[count].Render(da); 
            }
        }
    }
}
