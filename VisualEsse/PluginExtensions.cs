/*
 * Holds process-wide plug-in paths and debug helpers. The static constructor runs once, before the
 * first member is used. It takes the program folder from the application base directory and sets
 * the plug-in home to Plugins/VisualEsse under it. It initializes the data engine with that home
 * and adds a log-file listener and a console trace listener. Initialize is empty, so calling it
 * only makes that constructor run. MapPath resolves a relative path against the home folder.
 */
using System;
using System.Drawing;
using System.Diagnostics;
using System.Reflection;
using WorldWind;
using WorldWind.Camera;
using System.IO;

using VisualEsse.Plugins;
using VisualEsse.DataEngine;

namespace VisualEsse
{
	public static class PluginExtensions
	{
		private static string homeDirectory;
		private static string worldWindDirectory;

		static PluginExtensions()
		{
			// The folder of the program that loaded the plug-ins (also where a test runner loads them).
			worldWindDirectory = Path.GetDirectoryName(Path.GetFullPath(AppDomain.CurrentDomain.BaseDirectory + "/"));
			homeDirectory = Path.Combine(Path.Combine(worldWindDirectory, "Plugins"), "VisualEsse");
			DataEngineBase.Init( homeDirectory );
			Debug.Listeners.Add( new TextWriterTraceListener("visualEsse.log") );
			Debug.Listeners.Add( new ConsoleTraceListener() );
			Trace.AutoFlush = true;
			Debug.AutoFlush = true;
		}

		public static void Initialize()
		{}

		public static string HomeDirectory
		{
			get
			{
				return homeDirectory;
			}
		}

		public static string WorldWindDirectory
		{
			get
			{
				return worldWindDirectory;
			}
		}

		public static string MapPath( string path )
		{
			return Path.Combine( homeDirectory, path );
		}

		/// <summary>
		/// Calls to this method are dropped from builds without DEBUG; each message is drawn 20
		/// pixels below the previous one in translucent red.
		/// </summary>
		[Conditional("DEBUG")]
		public static void DrawMessages( Microsoft.DirectX.Direct3D.Font font, int x, int y )
		{
			string[] messages = WorldWindListener.Messages;
			for (int i = 0; i < messages.Length; ++i)
			{
				font.DrawText(null, messages[i], x, y, Color.FromArgb(200, 255, 16, 16).ToArgb());
				y += 20;
			}
		}
		
		/// <summary>
		/// Reads a public field named ReferenceCenter by reflection. A camera type without that
		/// field yields the origin; otherwise the double-precision point is narrowed to float
		/// components.
		/// </summary>
		public static Microsoft.DirectX.Vector3 GetReferenceCenter( CameraBase camera )
		{
			System.Type camType = camera.GetType();
			FieldInfo refField = camType.GetField("ReferenceCenter");
			
			if( refField == null )
			{
				return new Microsoft.DirectX.Vector3( 0,0,0 );
			}
			
			Point3d point = (Point3d)refField.GetValue( camera );
			
			return new Microsoft.DirectX.Vector3( (float)point.X, (float)point.Y, (float)point.Z );
		}
	}
}
