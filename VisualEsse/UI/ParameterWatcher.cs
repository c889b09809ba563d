/*
 * Shows a toggleable one-line readout of a data value and its units. Clicking inside the label
 * flips the on state, which rewrites the text, turns the globe crosshair on or off and raises the
 * started or stopped event. Setting Value or Units while on refreshes the text at once.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using VisualEsse.UI;
using WorldWind;

namespace VisualEsse.UI {
	public class ParameterWatcher: Label {
        private const string offLabel = "(click here to switch on)";
		public event EventHandler ParameterWatchingStarted;
		public event EventHandler ParameterWatchingStopped;
		private bool isOn;
		private object val;
		private string units = "";

		public ParameterWatcher() {
			Text = MakeString(offLabel);
			ClientSize = new Size(230, 20);
		}

		public object Value {
			get { return val; }
			set { val = value;
				UpdateText();
			}
		}

		public string Units {
			get { return units; }
			set { units = value;
				UpdateText();
			}
		}

		/// <summary>
		/// The setter does its work even when the value does not change, so assigning the same
		/// state again raises the event again. ShowCrosshairs is a global World setting, so every
		/// view shares it.
		/// </summary>
		public bool IsOn {
			get { return isOn; }
			set { isOn = value;
				UpdateText();
				World.Settings.ShowCrosshairs = value;
				if (isOn) {
					if (ParameterWatchingStarted != null)
						ParameterWatchingStarted(this, new EventArgs());
				} else {
					if (ParameterWatchingStopped != null)
						ParameterWatchingStopped(this, new EventArgs());
				}
			}
		}

		/// <summary>
		/// Returns true to mark the click as handled. Clicks outside the client area go to the base
		/// label.
		/// </summary>
		public override bool OnMouseUp(MouseEventArgs e) {
			if (IsPointInClientArea(e.X, e.Y)) {
				IsOn = !isOn;
				return true;
			}
			return base.OnMouseUp(e);
		}

		/// <summary>
		/// When on, a null value shows "&lt;no data&gt;". For example, value 12.5 with units "K"
		/// gives "Value: 12.5 K". When off, the text is the switch-on prompt.
		/// </summary>
		private void UpdateText() {
			if (IsOn) {
                string v = val != null ? val.ToString() : "<no data>";
                string u = units != null ? units : "";
                Text = MakeString(v, u);
			} else {
				Text = MakeString(offLabel);
			}
		}

		private string MakeString(object value) {
			return string.Format("Value: {0}", value);
		}

		private string MakeString(object value, string units) {
			return string.Format("Value: {0} {1}", value, units);
		}
	}
}
