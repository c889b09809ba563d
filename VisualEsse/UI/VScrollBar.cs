/*
 * Builds a 15-pixel-wide vertical scroll bar from three image buttons over the inherited ScrollBar
 * logic: an up arrow at the top, a down arrow at the bottom and a slider between them. Arrow
 * clicks step the value, a click on the slider starts dragging, and a press on the free track
 * pages toward the press point. Each value change moves the slider. The track length used for
 * slider math is the height minus both arrows and one pixel.
 */
using System;
using System.IO;
using System.Drawing;
using System.Windows.Forms;

using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

using WorldWind;
using VisualEsse;


namespace VisualEsse.UI
{
	public class VScrollBar : ScrollBar
	{
		protected ImagePushButton scrollUp = new ImagePushButton();
		protected ImagePushButton scrollDn = new ImagePushButton();
		protected ImagePushButton slider = new ImagePushButton();

		private int width = 15;

		public VScrollBar( string pluginDirectory ) : base( pluginDirectory )
		{
			InitializeControls();
		}
		
		private void InitializeControls()
		{
			this.ClientSize = new Size( width, this.ClientSize.Height );
			scrollUp.ImagePath = Path.Combine( pluginDir, "scrollUp.png" );
			scrollUp.ClientSize = new Size( width, width );
			scrollUp.ClientLocation = new Point( 0, 0 );
			scrollUp.DrawBorders = false;
			this.AddChildWidget( scrollUp );
			scrollDn.ImagePath = Path.Combine( pluginDir, "scrollDn.png" );
			scrollDn.ClientSize = new Size( width, width );
			scrollDn.ClientLocation = new Point( 0, this.ClientSize.Height - width - 1 );
			scrollDn.DrawBorders = false;
			this.AddChildWidget( scrollDn );
			slider.ImagePath = Path.Combine( pluginDir, "scrollSlider.png" );
			slider.ClientSize = new Size( width, width );
			slider.ClientLocation = new Point( 0, width );
			slider.DrawBorders = false;
			this.AddChildWidget( slider );
			
			scrollUp.Click += new EventHandler( OnScrollUpClick );
			scrollDn.Click += new EventHandler( OnScrollDownClick );
			slider.Click += new EventHandler( OnSliderClick );
			this.ValueChanged += new EventHandler( OnValueChanged );
		}
		
		private void OnValueChanged( object sender, EventArgs e )
		{
			CalculateSliderLocation();
		}
		
		private void OnSliderClick( object sender, EventArgs e )
		{
			this.StartDragging();
		}
		
		private void OnScrollUpClick( object sender, EventArgs e )
		{
			this.StepUp();
		}
		
		private void OnScrollDownClick( object sender, EventArgs e )
		{
			this.StepDown();
		}
		
		/// <summary>
		/// The base computes the position within the track, and it is offset by one arrow height.
		/// For example, height 100 gives a 69-pixel track (100 - 30 - 1), and the slider sits at 15
		/// plus that position.
		/// </summary>
		private void CalculateSliderLocation()
		{
			int sliderPosition = CalculateSliderPosition( this.ClientSize.Height - 2*width - 1, width );
			this.slider.ClientLocation = new Point( 0, sliderPosition + width );
		}

		public override void Render(DrawArgs da)
		{
			base.Render (da);
		}

		/// <summary>
		/// The width is forced to 15 whatever is requested, and the down arrow is re-anchored one
		/// pixel above the new bottom, at y 84 for height 100.
		/// </summary>
		public override Size ClientSize
		{
			get
			{
				return base.ClientSize;
			}
			set
			{
				value.Width = width;
				base.ClientSize = value;
				scrollDn.ClientLocation = new Point( 0, this.ClientSize.Height - width - 1 );
			}
		}		

		/// <summary>
		/// While dragging, the shift is the mouse Y measured from the top of the track just below
		/// the up arrow, passed to the base with the track length.
		/// </summary>
		public override bool OnMouseMove (MouseEventArgs e)
		{
			if( IsSliderDragging )
			{
				int sliderVerticalShift = e.Y - ( this.AbsoluteLocation.Y + width );
				DragSlider( this.ClientSize.Height - 2*width - 1, sliderVerticalShift );
			}
			return base.OnMouseMove (e);
		}

		/// <summary>
		/// Any mouse-up ends dragging, and a release inside the bar is reported as handled.
		/// </summary>
		public override bool OnMouseUp (MouseEventArgs e)
		{
			if (  IsSliderDragging )
			{
				StopDragging();
			}
			if( this.IsPointInClientArea( e.X, e.Y ) )
			{
				return true;
			}
			return base.OnMouseUp (e);
		}

		/// <summary>
		/// Inside the bar, a press the base accepts that is not on the arrows or the slider pages
		/// up when above the slider's top and down when below it. Every press inside the bar is
		/// reported as handled.
		/// </summary>
		public override bool OnMouseDown (MouseEventArgs e)
		{
			if( this.IsPointInClientArea( e.X, e.Y ) )
			{
				if( base.OnMouseDown( e ) && !IsPointInChild( e.X, e.Y ) )
				{
					if( e.Y < slider.AbsoluteLocation.Y )
					{
						PageUp();
					}
					else
						if( e.Y > slider.AbsoluteLocation.Y )
					{
						PageDown();
					}
				}
				return true;
			}
			return base.OnMouseDown (e);
		}

	}
}
