/*
 * Builds a time-navigation widget with two labels for the current hour and date and nine image
 * buttons. The buttons seek to the ends of the available range, step by the data time step or by a
 * week, start and stop playback, and open a date selection form. All of them act on one WorldTime,
 * whose TimeChanged event refreshes the labels and which is ticked on every Render. The allowed
 * range comes from time contexts added by data sources and merged into a composite context.
 * ProposeTime lets a source ask, with the user's confirmation, to move the current time.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

using WorldWind;
using WorldWind.Widgets;

using VisualEsse.DataEngine;

namespace VisualEsse.UI
{
	public class TimeControl : CompositeWidget
	{
		protected ImagePushButton seekToStartBtn = new ImagePushButton();
		protected ImagePushButton seekToEndBtn	= new ImagePushButton();
		protected ImagePushButton startPlaybackBtn = new ImagePushButton( );
		protected ImagePushButton stopPlaybackBtn = new ImagePushButton( );
		protected ImagePushButton calendarBtn = new ImagePushButton( );
		protected ImagePushButton bigStepBackwardBtn = new ImagePushButton( );
		protected ImagePushButton bigStepForwardBtn = new ImagePushButton( );
		protected ImagePushButton smallStepBackwardBtn = new ImagePushButton( );
		protected ImagePushButton smallStepForwardBtn = new ImagePushButton( );

		/// <summary>
		/// Pixel sizes: the large size is for start playback, the small size for the calendar, and
		/// the regular size for the rest; buttonsGap also serves as a layout offset.
		/// </summary>
		private const int buttonLargeWidth	= 32;
		private const int buttonLargeHeight	= 32;
		private const int buttonWidth		= 24;
		private const int buttonHeight		= 24;
		private const int buttonSmallWidth	= 20;
		private const int buttonSmallHeight	= 20;
		private const int buttonsGap		= 7;
		
		protected WorldTime worldTime = new WorldTime();
		
		protected TextLabel timeLabel;
		protected TextLabel dateLabel;
		private   DateTimeSelectionForm dateForm = null;

		/// <summary>
		/// Button images are loaded from this folder, the plug-in home computed when
		/// PluginExtensions is first used.
		/// </summary>
		protected string pluginPath = PluginExtensions.HomeDirectory;

		/// <summary>
		/// The labels and every button are created before ClientSize is assigned at the end. That
		/// assignment runs UpdateLayout, which positions all of them, so they must exist first.
		/// </summary>
		public TimeControl()
		{
			timeLabel = new TextLabel();
			timeLabel.ClientLocation = new Point( 5, 0 );
			timeLabel.ClientSize = new Size( 100, 20 );
			timeLabel.ParentWidget = this;
			this.ChildWidgets.Add( timeLabel );
			dateLabel = new TextLabel();
			dateLabel.ClientLocation = new Point( 5, 16 );
			dateLabel.ClientSize = new Size( 100, 20 );
			dateLabel.ParentWidget = this;
			this.ChildWidgets.Add( dateLabel );
			UpdateTimeLabels();
			calendarBtn.ImagePath = pluginPath + @"\Calendar.png";
			calendarBtn.ClientSize = new Size( buttonSmallWidth, buttonSmallHeight );
			calendarBtn.Click += new EventHandler( ChangeDateTime );
			this.AddChildWidget( calendarBtn );
			seekToStartBtn.ImagePath = pluginPath + @"\SeekToStart.png";
			seekToStartBtn.ClientSize = new Size( buttonWidth, buttonHeight );
			seekToStartBtn.Click += new EventHandler( OnSeekToStart );
			this.AddChildWidget( seekToStartBtn );
			seekToEndBtn.ImagePath = pluginPath + @"\SeekToEnd.png";
			seekToEndBtn.ClientSize = new Size( buttonWidth, buttonHeight );
			seekToEndBtn.Click += new EventHandler( OnSeekToEnd );
			this.AddChildWidget( seekToEndBtn );
			startPlaybackBtn.ImagePath = pluginPath + @"\StartPlayback.png";
			startPlaybackBtn.ClientSize = new Size( buttonLargeWidth, buttonLargeHeight );
			startPlaybackBtn.Click += new EventHandler( OnAnimationStart );
			this.AddChildWidget( startPlaybackBtn );
			stopPlaybackBtn.ImagePath = pluginPath + @"\StopPlayback.png";
			stopPlaybackBtn.ClientSize = new Size( buttonWidth, buttonHeight );
			stopPlaybackBtn.Click += new EventHandler( OnAnimationStop );
			this.AddChildWidget( stopPlaybackBtn );
			bigStepForwardBtn.ImagePath = pluginPath + @"\BigStepForward.png";
			bigStepForwardBtn.ClientSize = new Size( buttonWidth, buttonHeight );
			bigStepForwardBtn.Click += new EventHandler( OnBigStepForward );
			this.AddChildWidget( bigStepForwardBtn );
			bigStepBackwardBtn.ImagePath = pluginPath + @"\BigStepBackward.png";
			bigStepBackwardBtn.ClientSize = new Size( buttonWidth, buttonHeight );
			bigStepBackwardBtn.Click += new EventHandler( OnBigStepBackward );
			this.AddChildWidget( bigStepBackwardBtn );
			smallStepForwardBtn.ImagePath = pluginPath + @"\SmallStepForward.png";
			smallStepForwardBtn.ClientSize = new Size( buttonWidth, buttonHeight );
			smallStepForwardBtn.Click += new EventHandler( OnSmallStepForward );
			this.AddChildWidget( smallStepForwardBtn );
			smallStepBackwardBtn.ImagePath = pluginPath + @"\SmallStepBackward.png";
			smallStepBackwardBtn.ClientSize = new Size( buttonWidth, buttonHeight );
			smallStepBackwardBtn.Click += new EventHandler( OnSmallStepBackward );
			this.AddChildWidget( smallStepBackwardBtn );
			// set default size
			ClientSize = new Size( 200, 120 );
			worldTime.TimeChanged += new WorldTimeChangedHandler( OnTimeChanged );
		}

		/// <summary>
		/// Jumps to the latest time of the current context and does nothing while no context has
		/// been added; OnSeekToStart does the same for the earliest time.
		/// </summary>
		private void OnSeekToEnd(object sender, EventArgs e)
		{
			if( worldTime.TimeContext != null ) 
			{
				worldTime.Time = worldTime.TimeContext.TimeMax;
			}
		}

		private void OnSeekToStart(object sender, EventArgs e)
		{
			if( worldTime.TimeContext != null )
			{
				worldTime.Time = worldTime.TimeContext.TimeMin;
			}
		}
		
		/// <summary>
		/// Keeps at most one selection form. The first click creates it, and a Disposed handler
		/// clears the field so a later click builds a new one; clicks on a live form activate it
		/// instead. Each click copies the current time and context into the form before showing it.
		/// </summary>
		private void ChangeDateTime(object sender, EventArgs e)
		{
			if (dateForm == null)
			{
				dateForm = new DateTimeSelectionForm();
				dateForm.Disposed += new EventHandler(dateForm_Disposed);
			}
			else
			{
				dateForm.Activate();
			}
 
			dateForm.Value = worldTime.Time;
			dateForm.TimeContext = worldTime.TimeContext;
			dateForm.DateTimeChanged += new EventHandler(DateTimeChanged);
			dateForm.Show();
		}
		
		private void dateForm_Disposed(object sender, EventArgs e)
		{
			dateForm = null;
		}		
		
		private void DateTimeChanged(object sender, EventArgs e)
		{
			DateTimeSelectionForm form = (DateTimeSelectionForm)(sender);
			worldTime.Time = form.Value;
 		}
		
		/// <summary>
		/// Returns false when there is no context, and also when the time lies before TimeMin or
		/// after TimeMax, in which case an information box names the source. Otherwise the time is
		/// passed through GetNearestTime. If the result equals the current time, true is returned
		/// without asking. In any other case the user answers Yes or No, and only Yes changes the
		/// time and returns true.
		/// </summary>
		public bool ProposeTime( DateTime dateTime, string source, string message )
		{
			// Without a time context no source has data to synchronise with.
			if( worldTime.TimeContext == null )
			{
				return false;
			}
			if( dateTime < worldTime.TimeContext.TimeMin )
			{
				MessageBox.Show(
						source + " has tried to update current time,\nbut there is no data for the proposed time since it is less than\na minimal supported time for the sources those are currently used.",
						"Current time changing for " + source + " is rejected",
						MessageBoxButtons.OK, MessageBoxIcon.Asterisk ) ;
				return false;
			}
			if( dateTime > worldTime.TimeContext.TimeMax )
			{
				MessageBox.Show(
						source + " has tried to update current time,\nbut there is no data for the proposed time since it is greater than\na maximal supported time for the sources those are currently used.",
						"Current time changing because of " + source + " is rejected",
						MessageBoxButtons.OK, MessageBoxIcon.Asterisk ) ;
				return false;
			}
			DateTime proposedTime = TimeContextUtils.GetNearestTime( worldTime.TimeContext, dateTime );
			if( proposedTime == worldTime.Time )
			{
				// no changes
				return true;
			}
			DialogResult response =  MessageBox.Show(
						message + "\nCurrent time: " + worldTime.Time + "\nProposed time: " + proposedTime,
						"Current time changing because of " + source,
						MessageBoxButtons.YesNo, MessageBoxIcon.Question ) ;
			if( response == DialogResult.No )
			{
				// no changes
				return false;
			}
			worldTime.Time = proposedTime;
			return true;
 		}

		/// <summary>
		/// Moves by the context's time step converted to hours, so a 3-hour step moves 3 hours;
		/// without a context nothing happens.
		/// </summary>
		protected virtual void OnSmallStepForward(object sender, EventArgs e)
		{
			if( worldTime.TimeContext != null )
				worldTime.AddHours( worldTime.TimeContext.TimeStep.TotalHours);
		}
		
		protected virtual void OnSmallStepBackward(object sender, EventArgs e)
		{
			if( worldTime.TimeContext != null )
				worldTime.AddHours( - worldTime.TimeContext.TimeStep.TotalHours);
		}
		
		/// <summary>
		/// A big step is a fixed 168 hours, one week, and unlike the small steps it does not need a
		/// context.
		/// </summary>
		protected virtual void OnBigStepForward(object sender, EventArgs e)
		{
			worldTime.AddHours( 168 );
		}
		
		protected virtual void OnBigStepBackward(object sender, EventArgs e)
		{
			worldTime.AddHours( -168 );
		}
		
		protected virtual void OnAnimationStart(object sender, EventArgs e)
		{
			worldTime.Start();
		}

		protected virtual void OnAnimationStop(object sender, EventArgs e)
		{
			worldTime.Stop();
		}

		/// <summary>
		/// Ticks the world time once per rendered frame, before the children are drawn.
		/// </summary>
		public override void Render(DrawArgs da)
		{
			worldTime.Tick();
			base.Render(da);
		}

		public ITimeContext TimeContext
		{
			get
			{
				return worldTime.TimeContext;
			}
		}

		/// <summary>
		/// Keeps the world time's context a CompositeTimeContext. The first context is wrapped in a
		/// new composite, and later ones are added to it. A non-composite context set on WorldTime
		/// elsewhere is wrapped first and then joined by the new one.
		/// </summary>
		public void AddTimeContext( ITimeContext context )
		{
			if( worldTime.TimeContext == null )
			{
				worldTime.TimeContext = new CompositeTimeContext( context );
				return;
			}
			if ( worldTime.TimeContext is CompositeTimeContext )
			{
				((CompositeTimeContext)worldTime.TimeContext).AddContext( context );
				return;
			}
			worldTime.TimeContext = new CompositeTimeContext( worldTime.TimeContext );
			((CompositeTimeContext)worldTime.TimeContext).AddContext( context );
		}
		
		/// <summary>
		/// With no context this does nothing. A composite has the given context removed; any other
		/// context is replaced by an empty composite, whatever argument is passed.
		/// </summary>
		public void RemoveTimeContext( ITimeContext context )
		{
			if( worldTime.TimeContext == null )
				return;
			
			if ( worldTime.TimeContext is CompositeTimeContext )
			{
				((CompositeTimeContext)worldTime.TimeContext).RemoveContext( context );
				return;
			}

			worldTime.TimeContext = new CompositeTimeContext();
		}

		public WorldTime WorldTime
		{
			get
			{
				return worldTime;
			}
		}
		
		protected virtual void OnTimeChanged( DateTime time )
		{
			UpdateTimeLabels();
		}

		/// <summary>
		/// Shows the time as 24-hour HH:mm and the date in the current culture's short date format.
		/// </summary>
		protected void UpdateTimeLabels()
		{
				timeLabel.Text = worldTime.Time.ToString( "HH:mm" );
				dateLabel.Text = worldTime.Time.ToShortDateString();
		}

		/// <summary>
		/// Every size change re-runs the layout, which reads the new width.
		/// </summary>
		public override Size ClientSize 
		{ 
			get 
			{ 
				return base.ClientSize;
			}
			set
			{
				base.ClientSize = value;
				this.UpdateLayout();
			}
		}

		/// <summary>
		/// Centers the rows by width: the left offset is half of the width minus 156, so a width
		/// under 156 makes it negative. For the default 200 by 120 size the offset is 22. The seek
		/// buttons sit at y 76 (x 22 and 154), and the step buttons at y 41 (x 22, 53, 123 and
		/// 154). Start playback is at (84, 37), the calendar at (84, 9), and both labels at y 13 (x
		/// 34 and 112).
		/// </summary>
		private void UpdateLayout()
		{
			int dateButtonsRow = size.Width - 96 - 32 - 14 - 14;
			int dateButtonsOffset = dateButtonsRow / 2;
			int topOffset = 6;
			int timeLabelOffsetY = 4;
			int dateLabelOffsetY = 4;
			int bottomOffset = topOffset + buttonsGap + buttonHeight + dateLabelOffsetY;
			int middleOffset = topOffset + buttonWidth + buttonLargeWidth + 14;
			seekToStartBtn.ClientLocation = new Point( dateButtonsOffset, middleOffset );
			seekToEndBtn.ClientLocation = new Point( dateButtonsOffset + buttonWidth*3 + buttonLargeWidth + 28, middleOffset );
			stopPlaybackBtn.ClientLocation = new Point( dateButtonsOffset + buttonWidth*2 + 14 + timeLabelOffsetY, middleOffset );
			startPlaybackBtn.ClientLocation = new Point( dateButtonsOffset + buttonWidth*2 + 14, topOffset + buttonsGap + buttonHeight );
			calendarBtn.ClientLocation = new Point( dateButtonsOffset + 14 + 2 * buttonWidth, topOffset + 3 );
			bigStepBackwardBtn.ClientLocation = new Point( dateButtonsOffset, bottomOffset );
			bigStepForwardBtn.ClientLocation = new Point( dateButtonsOffset + buttonWidth*3 + buttonLargeWidth + 28, bottomOffset );
			smallStepBackwardBtn.ClientLocation = new Point( dateButtonsOffset + buttonsGap + buttonWidth, bottomOffset );
			smallStepForwardBtn.ClientLocation = new Point( dateButtonsOffset + buttonWidth*2 + buttonLargeWidth + 21, bottomOffset );
			timeLabel.ClientLocation = new Point( dateButtonsOffset + buttonWidth - 12, topOffset + buttonsGap );
			dateLabel.ClientLocation = new Point( dateButtonsOffset + 14 + 2 * buttonWidth + timeLabelOffsetY + 20 + 4, topOffset + buttonsGap );
		}
	}
}
