/*
 * A scrollable list widget drawn over the globe: a translucent box with a border, one row of
 * lineHeight pixels per item starting at firstLine, and a child scroll bar that shows only when
 * items outnumber the rows that fit. Items live in ListBoxCollection, which calls OnItemsAdded or
 * OnItemsRemoved after each change, so the selection, checked indices, scroll range and auto-size
 * flag follow every insertion and removal. Setting ClientSize derives maxLines and snaps the
 * height to whole rows, and Render does the deferred font and auto-size work. A mouse-up turns the
 * click's y offset into an item index.
 */
using System;
using System.Drawing;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using System.Collections.Generic;
using WorldWind.Widgets;
using System.Windows.Forms;

namespace VisualEsse.UI
{
    public class ListBox : CompositeWidget
    {
        // LISTBOX ////////////////////////////////////////////////////////////////

        protected const int left = 4;
        /// <summary>
        /// Inner padding in pixels on each side, together with left. lineHeight is the fixed row
        /// height used by all row arithmetic and by GetControlHeight.
        /// </summary>
        protected const int right = 4;
        protected const int top = 4;
        protected const int bottom = 4;
        protected const int lineHeight = 20;

        protected string pluginDir;
        private VScrollBar scrollBar;
        protected ListBoxCollection items;
        /// <summary>
        /// -1 means no item is selected.
        /// </summary>
        protected int selectedIndex = -1;
        /// <summary>
        /// Index of the item drawn in the top row; only the scroll bar's ValueChanged changes it.
        /// </summary>
        protected int firstLine;
        /// <summary>
        /// Number of whole rows that fit; it is set by the ClientSize setter and stays 0 until
        /// then.
        /// </summary>
        protected int maxLines;
        protected int colorBorder = Color.GhostWhite.ToArgb();
        /// <summary>
        /// Alpha 100 makes the highlight translucent over the background.
        /// </summary>
        protected int colorSelected =
            Color.FromArgb(100, Color.LightGray).ToArgb();
        protected int colorChecked =
            Color.FromArgb(100, Color.LimeGreen).ToArgb();
        protected int colorBackground =
            Color.FromArgb(50, 0, 0, 0).ToArgb();
        protected int colorText = Color.White.ToArgb();
        protected int colorSelectedText = Color.White.ToArgb();
        protected int colorCheckedText = Color.White.ToArgb();

        protected bool autoSize;
        /// <summary>
        /// Pending-resize flag. MakeAutoSize runs on the next Render, when both this and autoSize
        /// are set, because measuring needs the font that only Render supplies.
        /// </summary>
        protected bool makeAutoSize;
        protected AutoSizeAlign autoSizeAlign;
        /// <summary>
        /// Null until the first Render takes drawArgs.defaultDrawingFont.
        /// </summary>
        protected Microsoft.DirectX.Direct3D.Font fontItem;

        private bool checkMode;
        private bool autoCheck;
        /// <summary>
        /// Holds item positions, not items, so removals shift them and insertions clear them.
        /// </summary>
        private List<int> checkedItems = new List<int>();

        /// <summary>
        /// Five points: the fifth repeats the first to close the outline.
        /// </summary>
        private Vector2[] outlineVerts = new Vector2[5];

        public ListBox()
        {
            pluginDir = PluginExtensions.HomeDirectory;
            selectedIndex = -1;

            items = new ListBoxCollection( this );

            scrollBar = new VScrollBar( pluginDir );
            // At this point ClientSize is still the base default; the ClientSize setter moves the
            // bar again later.
            scrollBar.ClientLocation =
                new Point( ClientSize.Width - scrollBar.ClientSize.Width - 1, 0 );
            scrollBar.Visible = false;
            // The range starts at 0..0 and the bar stays hidden until SetupScrollBar and Render
            // set them.
            scrollBar.Minimum = 
                scrollBar.Maximum = scrollBar.Value = 0;
            scrollBar.ValueChanged +=
                new EventHandler( OnScrollBarValueChanged );
            AddChildWidget( scrollBar );
        }

        public bool CheckMode
        {
            get { return checkMode; }
            set
            {
                // Only switching from off to on clears old checks. Switching off keeps the list,
                // but Render ignores it while check mode is off.
                if ( !checkMode )
                    if ( value )
                        checkedItems.Clear();
                checkMode = value;
            }
        }

        public bool AutoCheck
        {
            get { return autoCheck; }
            set { autoCheck = value; }
        }

        public ListBoxCollection Items
        {
            get { return items; }
        }

        /// <summary>
        /// Never adds an index twice and does not check it against Items.Count.
        /// </summary>
        public void SetChecked( int index, bool check )
        {
            if ( checkedItems.Contains( index ) )
            {
                if ( !check )
                    checkedItems.Remove( index );
            }
            else
            {
                if ( check )
                    checkedItems.Add( index );
            }
        }

        public bool AutoSize
        {
            get { return autoSize; }
            // Turning AutoSize on schedules a resize for the next Render.
            set { makeAutoSize = autoSize = value; }
        }

        public AutoSizeAlign AutoSizeAlignment
        {
            get { return autoSizeAlign; }
            // Changing the alignment schedules a resize only while AutoSize is on.
            set { autoSizeAlign = value; makeAutoSize = autoSize; }
        }

        private void MakeAutoSize()
        {
            // Returns before clearing the flag, so the resize is tried again once a font exists.
            if ( fontItem == null ) return;

            makeAutoSize = false;
            int maxItemWidth = 0;
            string itemText;
            Rectangle rect;
            foreach ( object item in items )
            {
                itemText = item.ToString();
                rect = fontItem.MeasureString( null, itemText,
                    DrawTextFormat.VerticalCenter,
                    colorText );
                if ( rect.Width > maxItemWidth )
                    maxItemWidth = rect.Width;
            }
            // Adds 12 px to the widest item, plus the scroll bar width when scrolling. Example:
            // widest 80 → 92, or 108 with a 16 px bar.
            maxItemWidth += 12;

            if ( VScrollingOn )
                maxItemWidth += scrollBar.ClientSize.Width;

            // Right alignment keeps the right edge fixed. Example: X 200, width 150, new width 108
            // → X becomes 242.
            if ( autoSizeAlign == AutoSizeAlign.Right )
                ClientLocation = new Point(
                    ClientLocation.X + ClientSize.Width - maxItemWidth,
                    ClientLocation.Y );

            // Goes through the ClientSize setter with the current height, so rows and the scroll
            // bar are recomputed.
            ClientSize = new Size( maxItemWidth, size.Height );
        }

        public override Size ClientSize
        {
            get { return base.ClientSize; }
            set
            {
                // Rows are the whole number of lineHeights left after the top and bottom padding.
                // Example: height 100 → floor(92 / 20) = 4 rows, and the height snaps to 4·20 + 8
                // = 88.
                maxLines = (int)Math.Floor(
                    (double)( value.Height - top - bottom ) /
                    (double)lineHeight );

                value.Height = maxLines * lineHeight + top + bottom; ;

                // Runs after maxLines is updated, so the scroll range matches the new row count.
                SetupScrollBar();

                scrollBar.ClientSize =
                    new Size( scrollBar.ClientSize.Width, value.Height );
                // Keeps the bar against the right edge, 1 px inside, at the new width.
                scrollBar.ClientLocation =
                    new Point( value.Width - scrollBar.ClientSize.Width - 1, 0 );

                base.ClientSize = value;
            }
        }

        public Color BackgroundColor
        {
            get { return Color.FromArgb( colorBackground ); }
            set { colorBackground = value.ToArgb(); }
        }

        public Color BorderColor
        {
            get { return Color.FromArgb( colorBorder ); }
            set { colorBorder = value.ToArgb(); }
        }

        public int SelectedIndex
        {
            get
            {
                // Resets a stale selection left by shrinking the list to -1, without raising any
                // event.
                if ( selectedIndex >= items.Count )
                    selectedIndex = -1;
                return selectedIndex;
            }
            set
            {
                // Events fire only on a real change, with SelectedIndexChanged before
                // SelectedItemChanged. This setter is the only place SelectedItemChanged fires.
                if ( selectedIndex != value )
                {
                    selectedIndex = value;
                    if ( SelectedIndexChangedHandler != null )
                        SelectedIndexChangedHandler( this, new EventArgs() );
                    if ( SelectedItemChangedHandler != null )
                        SelectedItemChangedHandler( this, new EventArgs() );
                }
            }
        }

        public object SelectedItem
        {
            get
            {
                int index = SelectedIndex;
                // Null when nothing is selected.
                return index < 0 ? null : items[index];
            }
        }

        public Rectangle SelectedItemRectangle
        {
            get
            {
                // Relative to the list, not absolute. Example: selectedIndex 5, firstLine 3 → Y =
                // 4 + 2·20 = 44.
                return new Rectangle( 0, top + ( selectedIndex - firstLine ) * lineHeight,
                    ClientSize.Width - left - right + 1, lineHeight );
            }
        }

        public override void Render( WorldWind.DrawArgs drawArgs )
        {
            if ( !Visible )
                return;

            if ( fontItem == null )
                fontItem = drawArgs.defaultDrawingFont;

            if ( autoSize && makeAutoSize )
                MakeAutoSize();

            // The background is filled first, so the outline and rows draw over it.
            Utilities.DrawBox( AbsoluteLocation.X, AbsoluteLocation.Y,
                ClientSize.Width, ClientSize.Height, 0f, colorBackground, drawArgs.device );

            // add area to make line
            outlineVerts[0].X = AbsoluteLocation.X;
            outlineVerts[0].Y = AbsoluteLocation.Y;
            outlineVerts[1].X = AbsoluteLocation.X + ClientSize.Width;
            outlineVerts[1].Y = AbsoluteLocation.Y;
            outlineVerts[2].X = AbsoluteLocation.X + ClientSize.Width;
            outlineVerts[2].Y = AbsoluteLocation.Y + ClientSize.Height;
            outlineVerts[3].X = AbsoluteLocation.X;
            outlineVerts[3].Y = AbsoluteLocation.Y + ClientSize.Height;
            outlineVerts[4] = outlineVerts[0];

            // draw line
            Utilities.DrawLine( outlineVerts, colorBorder, drawArgs.device );

            // draw each line
            bool scrollingOn = VScrollingOn;

            // The first row sits inside the padding; when scrolling is on, the scroll bar's width
            // is taken off the row.
            Rectangle itemRect = new Rectangle(
                AbsoluteLocation.X + left, 
                AbsoluteLocation.Y + top,
                ClientSize.Width - left - right - 1,
                lineHeight );
            if ( scrollingOn )
                itemRect.Width = itemRect.Width - scrollBar.ClientSize.Width;

            for ( int i = firstLine; i < items.Count; i++ )
            {
                // Checked styling takes priority over selection styling for the same item.
                if ( checkMode && checkedItems.Contains( i ) )
                {
                    Utilities.DrawBox(
                        itemRect.X - 1,
                        itemRect.Y,
                        itemRect.Width + 2,
                        itemRect.Height,
                        0f, 
                        colorChecked, drawArgs.device );
                    fontItem.DrawText( null, items[i].ToString(), itemRect,
                        DrawTextFormat.VerticalCenter,
                        colorCheckedText );
                }
                else if ( selectedIndex == i )
                {
                    Utilities.DrawBox(
                        itemRect.X - 1,
                        itemRect.Y, 
                        itemRect.Width + 2,
                        itemRect.Height, 
                        0f, 
                        colorSelected, drawArgs.device );
                    fontItem.DrawText( null, items[i].ToString(), itemRect,
                        DrawTextFormat.VerticalCenter,
                        colorSelectedText );
                } 
                else
                {
                    fontItem.DrawText( null, items[i].ToString(), itemRect,
                        DrawTextFormat.VerticalCenter,
                        colorText );
                }
                itemRect.Y += lineHeight;
                // Stops when the next row would cross the bottom of the box. Example: height 88
                // gives rows at Y 4, 24, 44 and 64, then 84 + 20 > 88 ends the loop.
                if ( itemRect.Y + lineHeight > outlineVerts[3].Y )
                    break;
            }

            // Visibility is set before base.Render draws the children, including the bar.
            scrollBar.Visible = scrollingOn;

            base.Render( drawArgs );
        }

        private void OnScrollBarValueChanged( object sender, EventArgs e )
        {
            // Scrolling moves only the top row; the selection is unchanged.
            firstLine = scrollBar.Value;
        }

        /// <summary>
        /// True only when there are more items than rows.
        /// </summary>
        protected bool VScrollingOn { get { return maxLines < items.Count; } }

        private void SetupScrollBar()
        {
            // The largest firstLine that still fills the box is Count − maxLines, and never below
            // 0. Example: 10 items and 4 rows → Maximum 6, showing items 6–9.
            int maxLine = items.Count - maxLines + 1;
            if ( maxLine < 1 )
                maxLine = 1;

            scrollBar.Minimum = 0;
            scrollBar.Maximum = maxLine - 1;
            // The scroll position is set to the selected index on every call.
            scrollBar.Value = selectedIndex;
        }

        private void OnItemsAdded( object sender, EventArgs e )
        {
            ListBoxCollection.ListBoxCollectionEventArgs args =
                e as ListBoxCollection.ListBoxCollectionEventArgs;

            // adjust selected item
            if ( selectedIndex >= 0 && args.Index <= selectedIndex )
            {
                // An insertion at or before the selection shifts it so the same item stays
                // selected; only SelectedIndexChanged fires. Example: selected 3, two inserted at
                // 1 → 5.
                selectedIndex += args.Count;

                if ( SelectedIndexChangedHandler != null )
                    SelectedIndexChangedHandler( this, new EventArgs() );
            }

            // In check mode any insertion drops all checks instead of shifting them.
            if ( checkMode )
                checkedItems.Clear();

            SetupScrollBar();

            if ( autoSize )
                makeAutoSize = true;
        }

        private void OnItemsRemoved( object sender, EventArgs e )
        {
            ListBoxCollection.ListBoxCollectionEventArgs args =
                e as ListBoxCollection.ListBoxCollectionEventArgs;

            if ( selectedIndex >= 0 && args.Index <= selectedIndex )
            {
                if ( selectedIndex < args.Index + args.Count )
                {
                    // The selected item was removed, so the selection is cleared through the
                    // property, which raises both events.
                    SelectedIndex = -1;
                }
                else
                {
                    // The selection lies after the removed range, so it moves up by the count.
                    // Example: selected 7, two removed at 3 → 5.
                    selectedIndex -= args.Count;

                    if ( SelectedIndexChangedHandler != null )
                        SelectedIndexChangedHandler( this, new EventArgs() );
                }
            }

            if ( checkMode )
            {
                // Drops checks inside the removed range and shifts later ones up. Example: checks
                // {1, 4, 6}, two removed at 3 → {1, 4}.
                checkedItems.RemoveAll( i => i >= args.Index && i < args.Index + args.Count );
                for ( int i = 0; i < checkedItems.Count; i++ )
                    if ( checkedItems[i] >= args.Index )
                        checkedItems[i] -= args.Count;
            }

            SetupScrollBar();

            if ( autoSize )
                makeAutoSize = true;
        }

        #region Events

        /// <summary>
        /// Private delegates behind the custom event accessors below; null until something
        /// subscribes.
        /// </summary>
        private EventHandler SelectedIndexChangedHandler;
        private EventHandler SelectedItemChangedHandler;
        private EventHandler ItemClickedHandler;

        public event EventHandler SelectedIndexChanged
        {
            add { SelectedIndexChangedHandler += value; }
            remove { SelectedIndexChangedHandler -= value; }
        }

        public event EventHandler SelectedItemChanged
        {
            add { SelectedItemChangedHandler += value; }
            remove { SelectedItemChangedHandler -= value; }
        }

        public event EventHandler ItemClicked
        {
            add { ItemClickedHandler += value; }
            remove { ItemClickedHandler -= value; }
        }

        #endregion

        public override bool OnMouseUp( System.Windows.Forms.MouseEventArgs e )
        {
            // A disabled list consumes the event so it does not reach widgets behind it; a hidden
            // list lets it pass.
            if ( !Enabled )
                return true;

            if ( !Visible )
                return false;

            if ( e.Button == MouseButtons.Left
                && IsPointInClientArea( e.X, e.Y ) )
            {
                // This basically makes up for the problems the ListBox was having with mouse input.
                Point p = AbsoluteLocation;
                // Clicks in the bottom padding band, within top pixels of the lower edge, fall
                // through to the base class.
                if ( ( p.Y + ClientSize.Height - e.Y ) > top )
                {
                    // Mouse click was on a list item.
                    int yVal = e.Y - AbsoluteLocation.Y - top;

                    // A click in the top padding is not consumed.
                    if ( yVal < 0 )
                        return false;

                    // Send message to scrollbar
                    if ( VScrollingOn )
                        if ( scrollBar.OnMouseUp( e ) )
                            return true;

                    // Row from the y offset plus the scroll position. Example: yVal 47 with
                    // firstLine 3 → 2 + 3 = 5. When scrolling is on, the scroll bar gets the event
                    // first, and if it handles it nothing is selected.
                    int index = (int)Math.Floor( (double)yVal / lineHeight ) + firstLine;
                    // A click below the last item selects nothing but is still consumed.
                    if ( index < items.Count )
                    {
                        // With AutoCheck, a click toggles the check; checking selects the item and
                        // unchecking clears the selection.
                        if ( checkMode && autoCheck )
                        {
                            // toggle check
                            if ( checkedItems.Contains( index ) )
                            {
                                checkedItems.Remove( index );
                                SelectedIndex = -1;
                            }
                            else
                            {
                                checkedItems.Add( index );
                                SelectedIndex = index;
                            }
                        }
                        else
                            SelectedIndex = index;

                        // Raised after the selection update, even when the same item is clicked
                        // again.
                        if ( ItemClickedHandler != null )
                            ItemClickedHandler( this, new EventArgs() );
                    }

                    return true;
                }
            }
            return base.OnMouseUp( e );
        }

        public override bool OnMouseDown( System.Windows.Forms.MouseEventArgs e )
        {
            if ( !Enabled )
                return true;

            if ( !Visible )
                return false;

            if ( e.Button == MouseButtons.Left
                && IsPointInClientArea( e.X, e.Y ) )
            {
                // This basically makes up for the problems the ListBox was having with mouse input.
                Point p = AbsoluteLocation;
                if ( ( p.Y + ClientSize.Height - e.Y ) > top )
                {
                    // Mouse click was on a list item.
                    int yVal = e.Y - AbsoluteLocation.Y - top;

                    if ( yVal < 0 )
                        return false;

                    // Send message to scrollbar
                    if ( VScrollingOn )
                        if ( scrollBar.OnMouseDown( e ) )
                            return true;

                    // Presses over the rows are consumed; the selection itself happens on
                    // mouse-up.
                    return true;
                }
            }
            return base.OnMouseDown( e );
        }

        public override bool OnDoubleClick( MouseEventArgs e )
        {
            // Disabled lists consume double-clicks as they do other mouse events.
            if ( !Enabled )
                return true;

            if ( !Visible )
                return false;

            // show if the point is within the clientarea so it will return
            // false if you click outside (so the dbl-click goes someplace else)
            //
            if ( this.IsPointInClientArea( e.X, e.Y ) ) return true;

            return base.OnDoubleClick( e );
        }

        /// <summary>
        /// Gives the height that the ClientSize setter keeps unchanged. Example: 4 lines → 88,
        /// which yields maxLines 4 again.
        /// </summary>
        public int GetControlHeight( int numberOfLines )
        {
            return numberOfLines * lineHeight + top + bottom;
        }

        public enum AutoSizeAlign { Left, Right }

        #region ListBoxCollection

        /// <summary>
        /// ArrayList whose overridden Add, AddRange, Clear, Insert, InsertRange, Remove, RemoveAt
        /// and RemoveRange each call the base first and then report the affected start index and
        /// count to the owning ListBox. Other ArrayList members raise nothing.
        /// </summary>
        public class ListBoxCollection : System.Collections.ArrayList
        {
            private EventHandler ItemsAdded;
            private EventHandler ItemsRemoved;

            internal ListBoxCollection( ListBox listBox )
            {
                // The handlers are bound here, so the events are never null in the overrides, and
                // only code in this assembly can create the collection.
                ItemsAdded += new EventHandler( listBox.OnItemsAdded );
                ItemsRemoved += new EventHandler( listBox.OnItemsRemoved );
            }

            public override int Add( object value )
            {
                int index = base.Add( value );
                ItemsAdded( this, new ListBoxCollectionEventArgs( index, 1 ) );
                return index;
            }

            public override void AddRange( System.Collections.ICollection c )
            {
                // The start index is taken before appending, because Count changes afterwards.
                int index = Count;
                base.AddRange( c );
                ItemsAdded( this, new ListBoxCollectionEventArgs( index, c.Count ) );
            }

            public override void Clear()
            {
                // The old count is reported as a removal from 0, which clears the selection and
                // every check.
                int count = Count;
                base.Clear();
                ItemsRemoved( this, new ListBoxCollectionEventArgs( 0, count ) );
            }

            public override void Insert( int index, object value )
            {
                base.Insert( index, value );
                ItemsAdded( this, new ListBoxCollectionEventArgs( index, 1 ) );
            }

            public override void InsertRange( int index, System.Collections.ICollection c )
            {
                base.InsertRange( index, c );
                ItemsAdded( this, new ListBoxCollectionEventArgs( index, c.Count ) );
            }

            public override void Remove( object obj )
            {
                int index = IndexOf( obj );
                base.Remove( obj );
                // The index is found before removal. For an object not in the list, Count is
                // reported, so a selection below Count is left alone.
                ItemsRemoved( this, new ListBoxCollectionEventArgs( index >= 0 ? index : Count, 1 ) );
            }

            public override void RemoveAt( int index )
            {
                base.RemoveAt( index );
                ItemsRemoved( this, new ListBoxCollectionEventArgs( index, 1 ) );
            }

            public override void RemoveRange( int index, int count )
            {
                base.RemoveRange( index, count );
                ItemsRemoved( this, new ListBoxCollectionEventArgs( index, count ) );
            }

            #region ListBoxCollectionEventArgs

            /// <summary>
            /// Index is the first affected position and Count the number of items added or removed
            /// there.
            /// </summary>
            internal class ListBoxCollectionEventArgs : EventArgs
            {
                private int index;
                private int count;

                public ListBoxCollectionEventArgs( int index, int count )
                {
                    this.index = index;
                    this.count = count;
                }

                public int Index
                {
                    get { return index; }
                }

                public int Count
                {
                    get { return count; }
                }
            }

            #endregion
        }

        #endregion
    }
}
