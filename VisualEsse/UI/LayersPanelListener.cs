/*
 * Declares a handler type that reports an object together with its new visibility flag.
 */
using System.Windows.Forms;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using WorldWind;
using WorldWind.Widgets;
using WorldWind.Renderable;

using VisualEsse.DataEngine;


namespace VisualEsse.UI
{
	public delegate void VisibleChangedHandler( object o, bool state );
}
