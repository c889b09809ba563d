/*
 * Groups child widgets into one container that draws them in list order and passes input down to
 * them. Mouse down, up, move and wheel all go through one dispatch routine that offers the event
 * to each interactive child in turn until one claims it, while key events are offered from the
 * last child to the first. Mouse moves compare the previous and current pointer positions against
 * each child's area to produce enter and leave calls, so prevMousePos is state shared by the enter
 * and move handlers. Children get this widget as their parent, and disposing the container
 * disposes every child that supports it.
 */
using System;
using System.Drawing;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using WorldWind;
using WorldWind.Widgets;
using System.Windows.Forms;

namespace VisualEsse.UI
{
    public class CompositeWidget : InteractiveWidgetBase, IDisposable
    {
        /// <summary>
        /// Signature shared by the four static lambdas below, so HandleMouseEvent runs one dispatch
        /// loop and only varies which IInteractive method it calls.
        /// </summary>
        protected delegate bool MouseEventHandler(IInteractive handler, MouseEventArgs e);
        private static CompositeWidget.MouseEventHandler mouseDownHandler     = (handler, args) => handler.OnMouseDown(args);
        private static CompositeWidget.MouseEventHandler mouseUpHandler       = (handler, args) => handler.OnMouseUp(args);
        private static CompositeWidget.MouseEventHandler mouseMoveHandler     = (handler, args) => handler.OnMouseMove(args);
        private static CompositeWidget.MouseEventHandler mouseWheelHandler    = (handler, args) => handler.OnMouseWheel(args);
        
        /// <summary>
        /// Children in insertion order; this order decides both which child is drawn after which
        /// and the order in which mouse and key events are offered.
        /// </summary>
        protected IWidgetCollection m_ChildWidgets = new WidgetCollection();

        public override IWidgetCollection ChildWidgets
        {
            get { return m_ChildWidgets; }
            set { m_ChildWidgets = value; }
        }

        /// <summary>
        /// Searches from the end and removes only the first match found by Equals, so a widget
        /// added twice keeps one copy; no match leaves the list unchanged.
        /// </summary>
        public void RemoveChildWidget(IWidget widget)
        {
            for(int i=m_ChildWidgets.Count-1;i>=0;i--)
            {
				IWidget widget2 = m_ChildWidgets[i];
				if(widget2.Equals(widget))
				{
					m_ChildWidgets.RemoveAt(i);
					return;
				}
			}
        }

        /// <summary>
        /// No duplicate check is made, so adding the same widget twice puts it in the list twice.
        /// </summary>
        public void AddChildWidget(IWidget widget)
        {
            widget.ParentWidget = this;
            m_ChildWidgets.Add(widget);
        }

       
        public override void Render(DrawArgs da)
        {
            if (!Visible)
                return;

			for(int i=0;i<m_ChildWidgets.Count;i++)
			{
				IWidget widget = m_ChildWidgets[i];
				if(widget != null)
				{
					// Re-parents any child whose parent is unset or different, which covers
					// widgets placed into the collection through the ChildWidgets setter instead
					// of AddChildWidget.
					if(widget.ParentWidget == null || widget.ParentWidget != this)
						widget.ParentWidget = this;

					widget.Render(da);
				}
			}
            
        }

        /// <summary>
        /// Last pointer position seen by OnMouseEnter or OnMouseMove, (-1,-1) before the first
        /// event; OnMouseMove tests it against each child to know whether the pointer was inside
        /// before this move.
        /// </summary>
        protected Point prevMousePos = new Point(-1,-1);

        /// <summary>
        /// Offers the event to interactive children from first to last and stops at the first that
        /// returns true. The result is true if a child claimed it or if the point lies inside this
        /// container, so presses on the container's empty background are still reported as handled.
        /// </summary>
        protected virtual bool HandleMouseEvent(MouseEventArgs e, MouseEventHandler handler)
        {
            if (!Visible) return false;

            bool isCaptured = false;

            // Moves this container to the front of its parent's list on every mouse event it
            // receives, moves included; it expects ParentWidget to be set.
            ParentWidget.ChildWidgets.BringToFront(this);

            for (int i = 0; i < m_ChildWidgets.Count; i++)
            {
                if (m_ChildWidgets[i] is IInteractive)
                {
                    IInteractive hnd = m_ChildWidgets[i] as IInteractive;

                    isCaptured = handler(hnd, e);

                    if (isCaptured)
                        break;
                }
            }
            if ( this.IsPointInClientArea(e.X, e.Y))
            {
                return true;
            }

            return isCaptured;
        }


        /// <summary>
        /// Whether a window point lies on a visible child.
        /// </summary>
        protected bool IsPointInChild(int x, int y)
        {
            for (int i = 0; i < m_ChildWidgets.Count; i++)
                if (m_ChildWidgets[i].Visible && IsPointInClientArea(m_ChildWidgets[i], x, y))
                    return true;
            return false;
        }

        public override bool OnMouseDown(MouseEventArgs e)
        { 
            return HandleMouseEvent(e, mouseDownHandler);
        }


        public override bool OnMouseUp(MouseEventArgs e)
        {
            return HandleMouseEvent(e, mouseUpHandler);
        }

         /// <summary>
         /// Key events run from the last child to the first, the reverse of the mouse loop, and the
         /// first child returning true ends the search; OnKeyUp and OnKeyPress follow the same
         /// order.
         /// </summary>
         public override bool OnKeyDown(KeyEventArgs e)
         {
            
            for(int i=m_ChildWidgets.Count-1;i>=0;i--)
            {
				if(m_ChildWidgets[i] is IInteractive)
				{
					
					IInteractive interactiveWidget = m_ChildWidgets[i] as IInteractive;
					
					if (interactiveWidget.OnKeyDown(e))
						return true;

				}
			}

			return false;
		}

		public override bool OnKeyUp(KeyEventArgs e)
		{
			

			for(int i=m_ChildWidgets.Count-1;i>=0;i--)
			{
				if(m_ChildWidgets[i] is IInteractive)
				{
					
					IInteractive interactiveWidget = m_ChildWidgets[i] as IInteractive;

					if (interactiveWidget.OnKeyUp(e))
						return true;

				}
			}

			return false;
		}

		public override bool OnKeyPress(KeyPressEventArgs e)
		{
			

			for(int i=m_ChildWidgets.Count-1;i>=0;i--)
			{
				if(m_ChildWidgets[i] is IInteractive)
				{
					IInteractive interactiveWidget = m_ChildWidgets[i] as IInteractive;
					
					if (interactiveWidget.OnKeyPress(e))
						return true;
				}
			}

			return false;
		}


        /// <summary>
        /// Handles the screen mouse enter event
        /// </summary>
        public override bool OnMouseEnter(EventArgs e)
        {
            

            // Expects e to carry mouse coordinates; only children whose area contains the point
            // get OnMouseEnter, and the point is stored so the next move can detect leaving.
            MouseEventArgs mouseEventArgs = e as MouseEventArgs;

            for (int i = 0; i < m_ChildWidgets.Count; i++)
            {
                
            
                if (m_ChildWidgets[i] is IInteractive)
                {

                    IInteractive interactiveWidget = m_ChildWidgets[i] as IInteractive;


                    bool isInsideWidget = IsPointInClientArea(m_ChildWidgets[i], mouseEventArgs.X, mouseEventArgs.Y);

                    if (isInsideWidget)
                    {
                        interactiveWidget.OnMouseEnter(mouseEventArgs);

                    }

                    
                }
            }


            prevMousePos = new Point(mouseEventArgs.X, mouseEventArgs.Y);            

            return true;
        }

        /// <summary>
        /// Handles the screen mouse move event
        /// </summary>
        public override bool OnMouseMove(MouseEventArgs e)
        {

            // Enter and leave come from testing each child's area against prevMousePos and the new
            // position. Example: for a child spanning x 10 to 50, a move from x 40 to x 60 was
            // inside and now is not, giving OnMouseLeave; a move from 60 to 40 gives OnMouseEnter.
            for (int i = 0; i < m_ChildWidgets.Count; i++)
            {
                
                if (m_ChildWidgets[i] is IInteractive)
                {
                    IInteractive iwidget = m_ChildWidgets[i] as IInteractive;
                    bool wasInsideWidget = IsPointInClientArea(m_ChildWidgets[i], prevMousePos.X, prevMousePos.Y);
                    bool isInsideWidget = IsPointInClientArea(m_ChildWidgets[i], e.X, e.Y);
                    if (wasInsideWidget && !isInsideWidget)
                    {
                        iwidget.OnMouseLeave(e);
                    }

                    if (!wasInsideWidget)
                    {
                        if (isInsideWidget)
                        {
                            iwidget.OnMouseEnter(e);
                        }

                    }
                }
            }
            // Updated before the move is dispatched, so the next call compares against this
            // position.
            prevMousePos = new Point(e.X, e.Y);

            bool isCatched = HandleMouseEvent(e, mouseMoveHandler);

            if (!isCatched)
                isCatched = this.Visible == true && this.IsPointInClientArea(e.X, e.Y);

            return isCatched;
        }

        /// <summary>
        /// Handles the screen mouse leave event
        /// </summary>
        public override bool OnMouseLeave(EventArgs e)
        {
            // Every interactive child is told the pointer left, whatever its position, because the
            // pointer has left the whole container.
            for (int i = 0; i < m_ChildWidgets.Count; i++)
            {

                if (m_ChildWidgets[i] is IInteractive)
                {
                    IInteractive widget = m_ChildWidgets[i] as IInteractive;
                    widget.OnMouseLeave(e);
                }
            }
            return true;
        }


     
        /// <summary>
        /// Handles the screen mouse wheel event (mouse scrolling)
        /// </summary>
        public override bool OnMouseWheel(MouseEventArgs e)
        {
            return HandleMouseEvent(e, mouseWheelHandler);
        }


        /// <summary>
        /// Only children implementing IDisposable are disposed; the list itself keeps its entries.
        /// </summary>
        public virtual void Dispose()
        {
            for (int i = 0; i < m_ChildWidgets.Count; i++)
            {
                IDisposable disposableWidget = m_ChildWidgets[i] as IDisposable;

                if (disposableWidget != null)
                {
                    disposableWidget.Dispose();
                }
            }
        }


    }
}
