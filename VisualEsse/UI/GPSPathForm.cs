/*
 * The panel does no loading or exporting itself; it only raises events for its host. The file link
 * picks a path and raises LoadFromFile. The paste button and the drop target turn clipboard or
 * dropped data into GPSData and raise NewData. The copy button raises CopyToClipboard, and a
 * left-button drag on the output button raises StartDragData. Every action first checks its
 * handler field, so with no subscriber a click or drop does nothing.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using WorldWind;
using Configuration = WorldWind.Configuration;
using VisualEsse.DataEngine.Types;
using VisualEsse.Data;

namespace VisualEsse.UI {
    public partial class GPSPathForm : Form {
        public GPSPathForm() {
            InitializeComponent();
        }

        /// <summary>
        /// Only closes started by the user are cancelled, so closes for any other CloseReason still
        /// go through; with ControlBox off, the Minimize button is the user's way to put the panel
        /// aside.
        /// </summary>
        private void GPSPathForm_FormClosing(object sender, FormClosingEventArgs e) {
            if (e.CloseReason == CloseReason.UserClosing) {
                //cancel closing action
                e.Cancel = true;
            }
        }

        #region eventHandlers
        public class LoadFromFileEventArgs {
            string path;
            public LoadFromFileEventArgs(string path) {
                this.path = path;
            }
            public string Path {
                get {
                    return path;
                }
            }
        }
        public delegate void LoadFromFileEventHandler(object sender, LoadFromFileEventArgs e);
        /// <summary>
        /// This is the backing field for the custom accessors below; it stays null until a handler
        /// subscribes, and the UI handlers test it before doing any work.
        /// </summary>
        private LoadFromFileEventHandler LoadFromFileDelegate;
        public event LoadFromFileEventHandler LoadFromFile {
            add {
                LoadFromFileDelegate += value;
            }
            remove {
                LoadFromFileDelegate -= value;
            }
        }
        public class NewDataEventArgs {
            GPSData data;
            public NewDataEventArgs(GPSData gpsData) {
                data = gpsData;
            }
            public GPSData GPSData {
                get {
                    return data;
                }
            }
        }
        public delegate void NewDataEventHandler(object sender, NewDataEventArgs e);
        private NewDataEventHandler NewDataDelegate;
        public event NewDataEventHandler NewData {
            add {
                NewDataDelegate += value;
            }
            remove {
                NewDataDelegate -= value;
            }
        }
        /// <summary>
        /// Delegate.Combine and Delegate.Remove behave like the += and -= used above; removing the
        /// last handler gives null again, which the raise site checks.
        /// </summary>
        private EventHandler StartDragDataDelegate;
        public event EventHandler StartDragData {
            add {
                StartDragDataDelegate = (EventHandler)Delegate.Combine(StartDragDataDelegate, value);
            }
            remove {
                StartDragDataDelegate = (EventHandler)Delegate.Remove(StartDragDataDelegate, value);
            }
        }
        private EventHandler CopyToClipboardDelegate;
        public event EventHandler CopyToClipboard {
            add {
                CopyToClipboardDelegate = (EventHandler)Delegate.Combine(CopyToClipboardDelegate, value);
            }
            remove {
                CopyToClipboardDelegate = (EventHandler)Delegate.Remove(CopyToClipboardDelegate, value);
            }
        }
        #endregion

        #region UIevents
        /// <summary>
        /// The dialog only opens when a LoadFromFile handler exists, and a cancelled dialog raises
        /// nothing.
        /// </summary>
        private void loadFromFile_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e) {
            if (LoadFromFileDelegate != null) {
                OpenFileDialog dlg = new OpenFileDialog();
                dlg.Filter = "Text files (*.txt)|*.txt|All files (*.*)|*.*";
                dlg.InitialDirectory = Configuration.SettingsBase.DefaultLocation(Configuration.SettingsBase.LocationType.UserData);

                DialogResult result = dlg.ShowDialog();
                if (result == DialogResult.OK) {
                    LoadFromFileDelegate(this, new LoadFromFileEventArgs(dlg.FileName));
                }
            }
        }


        private void PasteData_Click(object sender, EventArgs e) {
            if (NewDataDelegate != null) {
                IDataObject dataObj = Clipboard.GetDataObject();
                // The same GeoPoint.Range.Points argument is used in the drop path, so pasted and
                // dropped data are parsed the same way; the result is passed on without further
                // checks.
                GPSData gpsData = DataTransferring.ParseGeoData(dataObj, GeoPoint.Range.Points);
                NewDataDelegate(this, new NewDataEventArgs(gpsData));
            }
        }

        private void CopyData_Click(object sender, EventArgs e) {
            if (CopyToClipboardDelegate != null) {
                CopyToClipboardDelegate(this, EventArgs.Empty);
            }
        }

        private void DragFromHere_MouseMove(object sender, MouseEventArgs e) {
            // MouseMove repeats while the button is held, so StartDragData can fire many times
            // during one press, not once per drag.
            if (e.Button == MouseButtons.Left) {
                if (this.StartDragDataDelegate != null) {
                    this.StartDragDataDelegate(this, new EventArgs());
                }
            }
        }

        #region drop
        private void DropHere_DragEnter(object sender, DragEventArgs e) {
            if (NewDataDelegate == null) {
                return;
            }
            // Only copying is offered; if the source does not allow Copy, the effect is None and
            // the cursor shows the drop as refused.
            if ((e.AllowedEffect & DragDropEffects.Copy) == DragDropEffects.Copy) {
                e.Effect = DragDropEffects.Copy;
            } else {
                e.Effect = DragDropEffects.None;
            }
        }

        private void DropHere_DragDrop(object sender, DragEventArgs e) {
            if (NewDataDelegate == null) {
                return;
            }
            // AllowedEffect is checked again at drop time, so data is parsed only for a drop that
            // can be a copy.
            if ((e.AllowedEffect & DragDropEffects.Copy) == DragDropEffects.Copy) {
                e.Effect = DragDropEffects.Copy;
                GPSData gpsData = DataTransferring.ParseGeoData(e.Data, GeoPoint.Range.Points);
                NewDataDelegate(this, new NewDataEventArgs(gpsData));
            } else {
                e.Effect = DragDropEffects.None;
            }
            // Invalidating erases the highlight border drawn in DragOver, after both accepted and
            // refused drops.
            DropHere.Invalidate();
        }

        private void DropHere_DragOver(object sender, DragEventArgs e) {
            if (NewDataDelegate == null) {
                return;
            }
            // Drawing through CreateGraphics is not kept, so the next repaint removes it. Two
            // nested outlines make a two-pixel border: a 170x26 client rectangle becomes
            // (1,1,168,24) and then (2,2,166,22).
            using (Graphics graphics = DropHere.CreateGraphics()) {
                Rectangle rect = DropHere.ClientRectangle;
                rect.Inflate(-1, -1);
                graphics.DrawRectangle(Pens.SkyBlue, rect);
                rect.Inflate(-1, -1);
                graphics.DrawRectangle(Pens.SkyBlue, rect);
            }
        }

        private void DropHere_DragLeave(object sender, EventArgs e) {
            // Unlike the other drop handlers this does not check NewDataDelegate; a repaint is
            // harmless even with no subscriber.
            DropHere.Invalidate();
        }
        #endregion

        private void minimizeButton_Click(object sender, EventArgs e) {
            // Minimizing keeps the form and its subscribers alive, unlike disposing it.
            this.WindowState = FormWindowState.Minimized;
            return;
        }
        #endregion
    }
}
