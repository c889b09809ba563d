/*
 * Shows a GPS track on the globe as push pins joined by a white line. It can export each pin's
 * parameter values to the clipboard or through drag and drop. Pins are rebuilt from a CSV file
 * read by BloxReader or from GPSData sent by GPSPathForm, and each new pin gets the layer's
 * current parameter set. Changing Parameters pushes the new set to every pin and asks the
 * initializer to refresh the pins that are already loaded. All members share the base class's
 * pushPins list.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using VisualEsse.Data;
using VisualEsse.DataEngine;
using VisualEsse.UI;
using WorldWind;
using WorldWind.Renderable;

namespace VisualEsse
{
    /// <summary>
    /// Summary description for GPSPath 
    /// </summary>
    public class GPSLayer : PushPinLayer
    {
        /// <summary>
        /// Parameter set handed to every pin; it starts empty, so new pins show only position and
        /// time.
        /// </summary>
        protected EsseParameterDescription[] parameters = new EsseParameterDescription[0];
        public EsseParameterDescription[] Parameters
        {
            get { return parameters; }
            set 
            { 
                parameters = value;
                // Passes are repeated until a pass meets no pin that is Updating or Initializing.
                // A busy pin is skipped by continue and retried in the next pass, so the setter
                // blocks until every pin holds the new array.
                bool finished = false;
                while (!finished)
                {
                    finished = true;
                    foreach (GPSPushPin pin in pushPins)
                    {
                        // Pins are compared by array reference, so pins already given this exact
                        // array are skipped on later passes.
                        if (pin.Parameters != parameters)
                        {
                            bool update;
                            // The state check and the assignment happen under the pin's lock, so
                            // the pin cannot start an update between them.
                            lock (pin)
                            {
                                if (pin.State == ObjectState.Updating || pin.State == ObjectState.Initializing)
                                {
                                    finished = false;
                                    continue;
                                }
                                pin.Parameters = parameters;
                                // Only pins that finished loading are queued for refresh. Pins not
                                // yet loaded still get the array and will use it when they
                                // initialize.
                                update = pin.State == ObjectState.Initialized || pin.State == ObjectState.Updated;
                            }
                            // The update request is made outside the lock, so the lock is not held
                            // during the initializer call.
                            if (update)
                                initializer.Update(pin);
                        }
                    }
                }
            }
        }

 
        public GPSLayer(string name, string pluginDirectory, World world) : base(name, pluginDirectory, world)
        {
        }

        public override void Render(DrawArgs drawArgs)
        {
            // The track line is drawn before base.Render, so the pins and their labels are drawn
            // over it.
            if (!isInitialized) return;
            if (pushPins.Count > 0)
            {
                CustomVertex.PositionColored[] pickPoints = new CustomVertex.PositionColored[pushPins.Count];

                int i = 0;
                drawArgs.device.RenderState.Lighting = false;
                // With depth testing off, the line shows even where the globe surface would hide
                // it.
                drawArgs.device.RenderState.ZBufferEnable = false;
                drawArgs.device.RenderState.DiffuseMaterialSource = ColorSource.Color1;
                drawArgs.device.TextureState[0].ColorOperation = TextureOperation.Disable;
                drawArgs.device.VertexFormat = VertexFormats.Diffuse | VertexFormats.Position;
                foreach (PushPin pin in pushPins)
                {
                    PushPinLatLon ppll = pin as PushPinLatLon;
                    // Pins are cast with as, so every pin in the list must be a PushPinLatLon or
                    // this dereference fails.
                    Vector3 worldPos = ppll.GetWorldPosition(drawArgs);

                    // Vertices are stored relative to the camera's reference center, matching how
                    // the world is drawn. This keeps float values small near the viewer.
                    pickPoints[i].X = worldPos.X - (float)drawArgs.WorldCamera.ReferenceCenter.X;
                    pickPoints[i].Y = worldPos.Y - (float)drawArgs.WorldCamera.ReferenceCenter.Y;
                    pickPoints[i].Z = worldPos.Z - (float)drawArgs.WorldCamera.ReferenceCenter.Z;
                    pickPoints[i++].Color = System.Drawing.Color.White.ToArgb();
                }

                //Draw our points                
                drawArgs.device.DrawUserPrimitives(PrimitiveType.LineStrip, i - 1, pickPoints);
            }

            base.Render(drawArgs);
        }

        /// <summary>
        /// Builds a table with one row per pin and one column per parameter. Headers are formatted
        /// as "Description (Units)". Cells come from each pin's value indexer, so values not yet
        /// fetched are NaN.
        /// </summary>
        private IDataObject GetDataObject()
        {
            string[] columnNames = new string[parameters.Length];
            double[,] data = new double[pushPins.Count, columnNames.Length];
            for (int i = 0; i < columnNames.Length; i++)
                columnNames[i] = parameters[i].Description + " (" + parameters[i].Units + ")";
            for (int i = 0; i < data.GetLength(0); i++)
                for (int j = 0; j < data.GetLength(1); j++)
                    data[i,j] = ((GPSPushPin)pushPins[i])[j];
            return DataTransferring.PrepareData(columnNames, data);
        }

        public void OnCopyToClipboard(object sender, EventArgs e)
        {
            if (pushPins.Count > 0)
            {
                try
                {
                    Clipboard.SetDataObject(GetDataObject());
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message + "\n\nStack trace: " + ex.StackTrace, 
                                    "GPSPath", MessageBoxButtons.OK,
                                    MessageBoxIcon.Error);
                    // Returning here stops the success message from appearing after a failed copy.
                    return;
                }
                MessageBox.Show("Data is in the clipboard.", "GPSPath", MessageBoxButtons.OK,
                           MessageBoxIcon.Asterisk);
            }
        }

        public void OnStartDragging(object sender, EventArgs e)
        {
            if (pushPins.Count > 0)
                try
                {
                    // A sender that is not a Control gives null here, and the call below throws
                    // into the catch.
                    Control control = sender as Control;
                    IDataObject data = GetDataObject();
                    control.DoDragDrop(data, DragDropEffects.Copy);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message + "\n\nStack trace: " + ex.StackTrace,
                                    "GPSPath", MessageBoxButtons.OK,
                                    MessageBoxIcon.Error);
                }
        }
        public void OnNewData(object sender, GPSPathForm.NewDataEventArgs e)
        {
            try
            {
                // Old pins are removed first, so the layer shows only the new track.
                DisposePushpins();
                GPSData data = e.GPSData;
                Console.Write("New data: {0} points. ", data.Size);
                for (int i = 0; i < data.Size; i++)
                {
                    // GPSData holds parallel arrays, so point i pairs with time i.
                    GPSPushPin pp = new GPSPushPin(data.points[i].Latitude, data.points[i].Longitude, data.times[i]);
                    pp.Parameters = parameters;
                    Add(pp);
                }
                Console.Write("New data: {0} points. ", data.Size);
                Console.WriteLine("Done.");
                MessageBox.Show(string.Format("Done. {0} points added", pushPins.Count), "GPSPath",
                                MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message + "\n" + ex.StackTrace);
                MessageBox.Show(ex.Message);
            }
        }
        public void OnLoadFromFile(object sender, GPSPathForm.LoadFromFileEventArgs e)
        {
            try
            {
                // The file's track replaces the current pins. Any read or parse error from
                // BloxReader is logged and shown instead of propagating.
                DisposePushpins();
                LoadGpsPath(e.Path);
                Console.WriteLine("Load from file is done. Points: {0}", pushPins.Count);
                MessageBox.Show("Done.", "GPSPath", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message + "\n" + ex.StackTrace);
                MessageBox.Show(ex.Message);
            }
        }
        private void LoadGpsPath(string path)
        {
            System.IO.StreamReader streamReader = new System.IO.StreamReader(path);
            BloxReader reader = new BloxReader(streamReader);
            while (reader.Read())
            {
                GPSPushPin pp = new GPSPushPin(reader.Latitude, reader.Longitude, reader.Time);
                pp.Parameters = parameters;
                Add(pp);
            }
            // The reader is closed only after the last row has been read.
            streamReader.Close();
            Console.WriteLine("Done. " + pushPins.Count + " push pins added.");
        }
    }
}
