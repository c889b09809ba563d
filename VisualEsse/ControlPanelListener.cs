/*
 * Declares two delegate types: one that reports a new world time as a DateTime, and one for clicks
 * on an image region.
 */
using System.Windows.Forms;
using WorldWind;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using WorldWind.Widgets;

using VisualEsse.DataEngine;
using System;
using VisualEsse.Plugins;


namespace VisualEsse
{
	public delegate void WorldTimeChangedHandler( DateTime newTime );
}

namespace VisualEsse.UI
{
	public delegate void ImageRegionClickHandler( object sender, EventArgs e );
}
