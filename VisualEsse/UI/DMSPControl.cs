/*
 * Provides a small on-globe panel for DMSP imagery: a status label and four buttons for opening an
 * image, switching infrared/visible mode, toggling transparency and requesting data. The buttons
 * do no work themselves and only raise events for a subscriber to handle. The owner reflects
 * results back through the Display and ImageType setters. The request button also tracks a pending
 * request, switching to a cancel action once a request has been forwarded.
 */
using System;
using System.Drawing;
using WorldWind.Menu;
using WorldWind.Configuration;
using VisualEsse.Plugins;
using WorldWind.Widgets;
using VisualEsse.DataEngine;

namespace VisualEsse.UI
{
    public class DMSPControl : CompositeWidget
    {
        private TextButton buttonOpenDMSP;
        private TextButton buttonMode;
        private TextButton buttonTransparent;
        private TextButton buttonRequest;
        private Label display;

        private ImageType imageType;
        /// <summary>
        /// Request form kept between clicks so an open window is reused instead of duplicated.
        /// </summary>
        private DMSPRequestForm dmspRequest;
        /// <summary>
        /// URL of the request last forwarded. It is handed back in the cancel event, then cleared.
        /// </summary>
        private string RequestUrl;

        public DMSPControl()
        {
            // Height 92 + 32 leaves room for the fifth row, the request button at y = 100, below
            // the rows at 2, 22, 48 and 74.
            this.ClientSize = new Size(250, 92 + 32);

            display = new Label();
            display.ClientLocation = new Point(10, 2);
            display.ClientSize = new Size(170, 20);
            display.Text = "Image is not loaded";

            buttonOpenDMSP = new TextButton();
            buttonOpenDMSP.ClientLocation = new Point(10, 22);
            buttonOpenDMSP.ClientSize = new Size(170, 20);
            buttonOpenDMSP.Text = "Open DMSP Image";
            buttonOpenDMSP.Click += new EventHandler(buttonOpenDMSP_Click);

            buttonMode = new TextButton();
            buttonMode.ClientLocation = new Point(10, 48);
            buttonMode.ClientSize = new Size(170, 20);
            buttonMode.Text = "Show Infrared Data";
            buttonMode.Click += new EventHandler(buttonMode_Click);

            buttonTransparent = new TextButton();
            buttonTransparent.ClientLocation = new Point(10, 74);
            buttonTransparent.ClientSize = new Size(170, 20);
            buttonTransparent.Text = "Switch transparency";
            buttonTransparent.Click += new EventHandler(buttonTransparent_Click);

            buttonRequest = new TextButton();
            buttonRequest.ClientLocation = new Point(10, 100);
            buttonRequest.ClientSize = new Size(170, 20);
            buttonRequest.Text = "Request data...";
            buttonRequest.Click += new EventHandler(buttonRequestClick);

            this.ChildWidgets.Add(display);
            this.ChildWidgets.Add(buttonOpenDMSP);
            this.ChildWidgets.Add(buttonTransparent);
            this.ChildWidgets.Add(buttonMode);
            this.ChildWidgets.Add(buttonRequest);
        }

        /// <summary>
        /// Write-only status text. A null or empty value restores the default "not loaded" message.
        /// </summary>
        public string Display
        {
            set
            {
                if (String.IsNullOrEmpty(value))
                {
                    display.Text = "Image is not loaded";
                }
                else
                {
                    display.Text = value;
                }
            }
        }
        /// <summary>
        /// The mode button always offers the other mode: Visible shows "Show Infrared Data", and
        /// any other value shows "Show Visible Data".
        /// </summary>
        public ImageType ImageType
        {
            get 
            {
                return imageType;
            }
            set 
            { 
                imageType = value;
                if (imageType == ImageType.Visible)
                {
                    this.buttonMode.Text = "Show Infrared Data";
                }
                else
                {
                    this.buttonMode.Text = "Show Visible Data";
                }
            }
        }

        /// <summary>
        /// Only raises the event. The label changes when the handler assigns ImageType.
        /// </summary>
        private void buttonMode_Click(object sender, EventArgs e)
        {
            if (ImageryTypeChanged != null)
            {
                ImageryTypeChanged(this, EventArgs.Empty);
            }
        }

        const string cancelWaitingText = "Cancel waiting";
        /// <summary>
        /// The button's own text records whether a request is pending. When it reads the cancel
        /// text, the click cancels instead of opening the form.
        /// </summary>
        private void buttonRequestClick(object sender, EventArgs e)
        {
            if (buttonRequest.Text == cancelWaitingText)
            {
                if (CancelRequestForDMSP != null)
                {
                    CancelRequestForDMSP(this, new CancelRequestForDMSPEventArgs(RequestUrl));
                }
                RequestUrl = null;
                buttonRequest.Text = "Request data...";
                return;
            }
            // A form closed by the user is disposed, so a new one is built and hooked. Otherwise
            // the existing form is brought to the front.
            if (this.dmspRequest == null || this.dmspRequest.IsDisposed)
            {
                this.dmspRequest = new DMSPRequestForm();
                this.dmspRequest.RequestForDMSP += new RequestForDMSPEventHandler(OnRequestForDMSP);
                this.dmspRequest.Show();
            }
            else
            {
                this.dmspRequest.Show();
                this.dmspRequest.Activate();
            }
        }

        /// <summary>
        /// The button switches to cancel mode only when a RequestForDMSP subscriber exists. With no
        /// subscriber the request is dropped and the button stays unchanged.
        /// </summary>
        private void OnRequestForDMSP(object sender, RequestForDMSPEventArgs e)
        {
            if (RequestForDMSP != null)
            {
                RequestForDMSP(this, e);
                RequestUrl = e.URL;
                buttonRequest.Text = cancelWaitingText;
            }
        }

        private void buttonTransparent_Click(object sender, EventArgs e)
        {
            if (SwitchTransparency != null)
            {
                SwitchTransparency(this, new EventArgs());
            }
        }

        private void buttonOpenDMSP_Click(object sender, EventArgs e)
        {
            if (OpenDMSPClick != null)
            {
                OpenDMSPClick(this, new EventArgs());
            }
        }

        public event EventHandler OpenDMSPClick;
        public event EventHandler SwitchTransparency;
        public event RequestForDMSPEventHandler RequestForDMSP;
        public event CancelRequestForDMSPEventHandler CancelRequestForDMSP;
        public event EventHandler ImageryTypeChanged;
    }

    /// <summary>
    /// Carries the URL of a new data request from the request form through this control to its
    /// subscribers.
    /// </summary>
    public class RequestForDMSPEventArgs : EventArgs
    {
        string url;

        public RequestForDMSPEventArgs(string url)
        {
            this.url = url;
        }

        public string URL
        {
            get { return url;}
        }
    }

    /// <summary>
    /// Carries the URL that was stored when the request was forwarded, so the handler can tell
    /// which request to abandon.
    /// </summary>
    public class CancelRequestForDMSPEventArgs : EventArgs
    {
        string url;

        public CancelRequestForDMSPEventArgs(string url)
        {
            this.url = url;
        }

        public string URL
        {
            get { return url; }
        }
    }
}
