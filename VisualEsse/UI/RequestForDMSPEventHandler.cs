/*
 * Declares the handler signature for events carrying RequestForDMSPEventArgs.
 */
namespace VisualEsse.UI
{
    public delegate void RequestForDMSPEventHandler(object sender, RequestForDMSPEventArgs e);
}
