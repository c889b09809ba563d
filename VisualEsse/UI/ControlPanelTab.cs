/*
 * A collapsible panel container that draws its caption, an open frame and a close mark, and
 * switches between a normal and a minimized state. Clicking the caption flips the state.
 * Minimizing hides every child and shrinks the height, while restoring shows the children again
 * and re-runs the layout. Render recomputes the caption and close-mark rectangles each frame, and
 * OnMouseDown hit-tests against those rectangles. Clicking the close mark raises Closing; Closed
 * is raised only from Dispose.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

using WorldWind;
using WorldWind.Widgets;


namespace VisualEsse.UI
{
	public class ControlPanelTab : ControlPanelContainer
	{
		public event EventHandler Closing = null;
		public event EventHandler Closed = null;

		const int offset_small = 3;
		const int offset_large = 7;
		private string caption = " ";
		public  enum ControlPanelTabStatus
		{
			Normal = 0,Minimized = 1,
		};

		Vector2[] outlineVerts = new Vector2[6];
		Vector2[] outlineVerts2 = new Vector2[2];
		Rectangle rectCloseActual = Rectangle.Empty;

		protected int MinimizedHeight = 25;

		protected Color foreMinimizedColor = Color.FromArgb(255, 255, 200, 255);
		protected Color foreNormalColor = Color.FromArgb(255, 200, 200, 255);
		protected Color backColor = Color.FromArgb(30, 235, 235, 235);

		private Rectangle rectCaption;
		private Rectangle rectClose;

		private ControlPanelTabStatus status = ControlPanelTabStatus.Normal;
		public ControlPanelTab()
		{
			rectClose = new Rectangle(0, 0, 15, 15);
			// These widen the base margins to make room for the frame: the top gains 7 + 10 = 17
			// pixels to clear the caption, the bottom gains 3 and each side gains 5.
			TopMargin = offset_large + TopMargin + 10;
			BottomMargin = offset_small + BottomMargin;
			SideMargin = offset_large - 2 + SideMargin;
		}

		public string Caption
		{
			get { return caption; }
			set
			{
				caption = value;
				// Empty input is stored as a single space, matching the initial value, so Render
				// always measures some text.
				if (caption == "")
					caption = " ";
			}
		}

		public ControlPanelTabStatus Status
		{
			get{ return status;}
			set{ ChangeStatus(value);}
		}

		public override bool OnMouseDown(MouseEventArgs e)
		{
			if(!Visible)
				return false;
			// The caption is tested before the close mark, and both come before the children. Both
			// rectangles are set only by Render, so they stay empty until the first frame is
			// drawn.
			if(rectCaption.Contains(e.X,e.Y))
			{
				ChangeStatus((status == ControlPanelTabStatus.Minimized ? 
					ControlPanelTabStatus.Normal : ControlPanelTabStatus.Minimized));
				return true;
			}
			// This only notifies listeners; the tab neither hides nor disposes itself here.
			if(rectCloseActual.Contains(e.X, e.Y))
			{
				if(Closing != null)
					Closing(this, new EventArgs());
				return true;
			}
			return base.OnMouseDown(e);
		}

		private void ChangeStatus(ControlPanelTabStatus newStatus)
		{
			// Assigning the current state again does nothing, so repeated assignments do not
			// re-run the layout.
			if(newStatus == status) return;
			if(newStatus == ControlPanelTabStatus.Normal)
			{
				this.status = ControlPanelTabStatus.Normal;
				SetVisibleChildren(true);

				// rearrange everything
				RearrangeControls();

			}
			else
			{
				// The height is forced to MinimizedHeight and the width is kept.
				SetVisibleChildren(false);
				this.status = ControlPanelTabStatus.Minimized;
				ClientSize = new Size(ClientSize.Width,MinimizedHeight);
			}
		}

		private void SetVisibleChildren(bool visible)
		{
			for(int i = 0;i < ChildWidgets.Count ;i++)
				ChildWidgets[i].Visible = visible;
		}


		public override IWidget AddControl(string key, Type controlType)
		{
			IWidget control = base.AddControl(key, controlType);
			// The height is reset after each addition, so the tab stays collapsed while it is
			// minimized.
			if (status == ControlPanelTabStatus.Minimized)
				ClientSize = new Size(ClientSize.Width,MinimizedHeight);
			return control;
		}

		public override Point ClientLocation
		{
			get { return base.ClientLocation; }
			set { base.ClientLocation = value; } 
		}

		public override void Render(DrawArgs da)
		{
			if (!Visible) return;

			rectCaption = da.defaultDrawingFont.MeasureString(null, caption, DrawTextFormat.SingleLine, foreColor);

			// The caption starts 13 pixels right of and 1 pixel below the tab's corner.
			rectCaption.Offset(AbsoluteLocation.X + 12 + 1, 
				AbsoluteLocation.Y + 1);
			
			if(status == ControlPanelTabStatus.Minimized)
			{
				da.defaultDrawingFont.DrawText(null, caption, rectCaption.Left, rectCaption.Top, foreMinimizedColor);

				// The frame starts just left of the caption at x + 10 and runs left to x + 3,
				// down, across the bottom, up the right side and a short way back along the top.
				// With offsets 7 and 3, the top line sits at y + 11.
				outlineVerts[0].X = AbsoluteLocation.X + 12 - 2;
				outlineVerts[0].Y = AbsoluteLocation.Y + offset_large + 4;
				
				outlineVerts[1].X = AbsoluteLocation.X + offset_small;
				outlineVerts[1].Y = outlineVerts[0].Y;
				
				outlineVerts[2].X = outlineVerts[1].X;
				// With MinimizedHeight 25, the bottom line lies 25 - 13 = 12 pixels below the top
				// line, at y + 23.
				outlineVerts[2].Y = outlineVerts[1].Y + MinimizedHeight - offset_small - offset_large - offset_small ;
				
				// Subtracting offset_small twice insets the right edge by 3 pixels, mirroring the
				// left edge.
				outlineVerts[3].X = outlineVerts[2].X + ClientSize.Width - offset_small - offset_small;
				outlineVerts[3].Y = outlineVerts[2].Y;

				outlineVerts[4].X = outlineVerts[3].X;
				outlineVerts[4].Y = outlineVerts[0].Y;

				outlineVerts[5].X = outlineVerts[4].X - offset_large + 2;
				outlineVerts[5].Y = outlineVerts[0].Y;


				// This segment fills the top edge between the caption's end (x + 10 + caption
				// width + 5) and 20 pixels left of the right edge, leaving gaps where the caption
				// and the close mark sit.
				outlineVerts2[0].X = outlineVerts[5].X - rectClose.Width;
				outlineVerts2[0].Y = outlineVerts[5].Y;
				outlineVerts2[1].X = outlineVerts[0].X + rectCaption.Width + offset_large - 2;
				outlineVerts2[1].Y = outlineVerts[5].Y;

				// The 15 by 15 box is moved to 1 pixel past the gap's start and 2 pixels below the
				// tab's top, and OnMouseDown uses it as the close hit area.
				rectCloseActual = rectClose;
				rectCloseActual.Offset(((int)outlineVerts2[0].X) + 1, 
					AbsoluteLocation.Y + 2);
				
				da.defaultDrawingFont.DrawText(null, "x", rectCloseActual, DrawTextFormat.VerticalCenter |
					DrawTextFormat.Center, foreMinimizedColor);

				WorldWind.Widgets.Utilities.DrawLine(outlineVerts, foreColor.ToArgb(), da.device);
				WorldWind.Widgets.Utilities.DrawLine(outlineVerts2, foreColor.ToArgb(), da.device);
			}
			else if(status == ControlPanelTabStatus.Normal)
			{
				da.defaultDrawingFont.DrawText(null, caption, rectCaption.Left, rectCaption.Top, foreNormalColor);

				outlineVerts[0].X = AbsoluteLocation.X + 12 - 2;
				outlineVerts[0].Y = AbsoluteLocation.Y + offset_large + 4;
				
				outlineVerts[1].X = AbsoluteLocation.X + offset_small;
				outlineVerts[1].Y = outlineVerts[0].Y;
				
				outlineVerts[2].X = outlineVerts[1].X;
				// In the normal state the bottom follows the full height: 11 + Height - 10 puts it
				// at y + Height + 1.
				outlineVerts[2].Y = outlineVerts[1].Y + ClientSize.Height - offset_large - offset_small ;
				
				outlineVerts[3].X = outlineVerts[2].X + ClientSize.Width - offset_small - offset_small;
				outlineVerts[3].Y = outlineVerts[2].Y;

				outlineVerts[4].X = outlineVerts[3].X;
				outlineVerts[4].Y = outlineVerts[0].Y;

				outlineVerts[5].X = outlineVerts[4].X - offset_large + 2;
				outlineVerts[5].Y = outlineVerts[0].Y;

				outlineVerts2[0].X = outlineVerts[5].X - rectClose.Width;
				outlineVerts2[0].Y = outlineVerts[5].Y;
				outlineVerts2[1].X = outlineVerts[0].X + rectCaption.Width + offset_large - 2;
				outlineVerts2[1].Y = outlineVerts[5].Y;

				rectCloseActual = rectClose;
				rectCloseActual.Offset(((int)outlineVerts2[0].X) + 1, 
					AbsoluteLocation.Y + 2);

				da.defaultDrawingFont.DrawText(null, "x", rectCloseActual, DrawTextFormat.VerticalCenter |
					DrawTextFormat.Center, foreNormalColor);

				WorldWind.Widgets.Utilities.DrawLine(outlineVerts, foreColor.ToArgb(), da.device);
				WorldWind.Widgets.Utilities.DrawLine(outlineVerts2, foreColor.ToArgb(), da.device);

				// Children are drawn only in the normal state; a minimized tab draws just its
				// frame, caption and close mark.
				base.Render(da);
			}
		}

		public override void Dispose()
		{
			base.Dispose();

			// Closed is raised after base disposal has run.
			if (Closed != null)
				Closed(this, new EventArgs());
		}
	}
}
