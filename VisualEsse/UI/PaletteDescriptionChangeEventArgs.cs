/*
 * Declares the handler type and event data for a palette description change; the event data
 * carries only the palette given at construction, exposed read-only.
 */
using System;
using System.Windows.Forms;
using Microsoft.DirectX.Direct3D;
using VisualEsse.DataEngine;

namespace VisualEsse.UI
{
    public delegate void PaletteDescriptionChangeHandler( object sender, PaletteDescriptionChangeEventArgs e );

    public class PaletteDescriptionChangeEventArgs : EventArgs
    {
        private PaletteDescription pd;

        public PaletteDescriptionChangeEventArgs( PaletteDescription palette )
        {
            pd = palette;
        }

        public PaletteDescription PaletteDescription
        {
            get { return pd; }
        }
    }
}
