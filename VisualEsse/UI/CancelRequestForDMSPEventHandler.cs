/*
 * Declares the handler delegate that receives a sender and a CancelRequestForDMSPEventArgs.
 */
using VisualEsse.DataEngine;
using WorldWind.Camera;

namespace VisualEsse.UI
{
    public delegate void CancelRequestForDMSPEventHandler(object sender, CancelRequestForDMSPEventArgs e);
}
