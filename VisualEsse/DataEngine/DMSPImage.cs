/*
 * Reads one DMSP OLS swath from a DAP2 dataset: a local .dods/.dods.gzip file (a saved binary
 * response) or an OPeNDAP dataset URL. The dataset holds, per scan line along the orbit, the
 * satellite position and geometry and, per scan line and sample, the two 8-bit images:
 *   Byte    visible[scan = N][sample = 1465];   OLS visible (L) channel
 *   Byte    thermal[scan = N][sample = 1465];   OLS thermal (T) channel
 *   Float32 latitude[scan = N];                 nadir latitude, degrees
 *   Float32 longitude[scan = N];                nadir longitude, degrees
 *   Float32 altitude[scan = N];                 satellite altitude, km
 *   Float32 heading[scan = N];                  satellite heading, degrees from north
 *   Float32 scanner_offset[scan = N];           OLS scanner offset
 * A local file is read whole once (ThreddsRequest reads it whole on every request); a URL is asked
 * for the strided hyperslab [first:step:last] of the variable it needs.
 */
using System;
using VisualEsse.OrbitalCatalog;
using VisualEsse.THREDDS;

namespace VisualEsse.DataEngine
{
	/// <summary>
	/// DMSP OLS swath: orbit geometry and visible and thermal images, rows along the orbit.
	/// </summary>
	public class DMSPImage
	{
		string source;
		ThreddsResponseBinary file;
		int orbitalPointsCount, scanPointCount;

		/// <summary>
		/// Opens a local .dods/.dods.gzip file or an http:// or https:// OPeNDAP dataset URL.
		/// </summary>
		public DMSPImage(string source)
		{
			this.source = source;
			ThreddsVariable visible = null;
			if (source.StartsWith("http://") || source.StartsWith("https://"))
			{
				foreach (ThreddsVariable v in new ThreddsRequest(source).GetMetadata())
					if (v.Name == "visible") visible = v;
			}
			else
			{
				file = new ThreddsRequest(source).GetBinaryResponse();
				visible = file["visible"];
			}
			if (visible == null || !visible.IsTwoDimensional)
				throw new ApplicationException("Not a DMSP image: " + source);
			orbitalPointsCount = visible.GetMax(0) + 1;
			scanPointCount = visible.GetMax(1) + 1;
		}

		/// <summary>Number of scan lines along the orbit.</summary>
		public int OrbitalPointsCount
		{
			get { return orbitalPointsCount; }
		}

		/// <summary>Number of samples in a scan line.</summary>
		public int ScanPointCount
		{
			get { return scanPointCount; }
		}

		public void GetSatelliteCoords(int first, int last, int step, out float[] lat, out float[] lon)
		{
			lat = (float[])Read("latitude", typeof(float), first, last, step, 0, -1, 1);
			lon = (float[])Read("longitude", typeof(float), first, last, step, 0, -1, 1);
		}

		public float[] GetSatelliteAltitudes(int first, int last, int step)
		{
			return (float[])Read("altitude", typeof(float), first, last, step, 0, -1, 1);
		}

		public float[] GetSatelliteHeading(int first, int last, int step)
		{
			return (float[])Read("heading", typeof(float), first, last, step, 0, -1, 1);
		}

		public float[] GetScannerOffset(int first, int last, int step)
		{
			return (float[])Read("scanner_offset", typeof(float), first, last, step, 0, -1, 1);
		}

		/// <summary>
		/// Scan lines o0..o1 and samples s0..s1 of the visible image, resampled to nOrbit rows of
		/// nScan samples.
		/// </summary>
		public byte[,] GetVisibleImage(int o0, int o1, int s0, int s1, int nOrbit, int nScan)
		{
			return Resample(GetVisibleImageVar(o0, o1, 1, s0, s1, 1), nOrbit, nScan);
		}

		public byte[,] GetThermalImage(int o0, int o1, int s0, int s1, int nOrbit, int nScan)
		{
			return Resample(GetThermalImageVar(o0, o1, 1, s0, s1, 1), nOrbit, nScan);
		}

		/// <summary>The hyperslab [y0:sy:y1][x0:sx:x1] of the visible image.</summary>
		public byte[,] GetVisibleImageVar(int y0, int y1, int sy, int x0, int x1, int sx)
		{
			return (byte[,])Read("visible", typeof(byte), y0, y1, sy, x0, x1, sx);
		}

		public byte[,] GetThermalImageVar(int y0, int y1, int sy, int x0, int x1, int sx)
		{
			return (byte[,])Read("thermal", typeof(byte), y0, y1, sy, x0, x1, sx);
		}

		/// <summary>
		/// Satellite and start time, from a name such as F14200602210205.OIS.dods.
		/// </summary>
		public static void GetProperties(DMSPImage image, out string satellite, out DateTime start)
		{
			DMSPImageDescription d = new DMSPImageDescription(image.source);
			satellite = d.Satellite;
			start = d.StartDate;
		}

		/// <summary>
		/// Rows [y0:sy:y1] and, for images, columns [x0:sx:x1] of a variable; x1 &lt; 0 marks a
		/// vector.
		/// </summary>
		Array Read(string name, Type type, int y0, int y1, int sy, int x0, int x1, int sx)
		{
			if (file != null)
				return Hyperslab(file[name].Data, y0, y1, sy, x0, x1, sx);
			ThreddsRequest request = new ThreddsRequest(source);
			if (x1 < 0)
				request.AddVariable(name, type, y0, y1, sy);
			else
				request.AddVariable(name, type, y0, y1, sy, x0, x1, sx);
			return request.GetBinaryResponse()[name].Data;
		}

		/// <summary>
		/// Cuts [y0:sy:y1] from a vector, or [y0:sy:y1][x0:sx:x1] from an image, as DAP does.
		/// </summary>
		internal static Array Hyperslab(Array data, int y0, int y1, int sy, int x0, int x1, int sx)
		{
			int ny = (y1 - y0) / sy + 1;
			if (data.Rank == 1)
			{
				Array vector = Array.CreateInstance(data.GetType().GetElementType(), ny);
				for (int i = 0; i < ny; i++)
					vector.SetValue(data.GetValue(y0 + i * sy), i);
				return vector;
			}
			byte[,] image = (byte[,])data;
			int nx = (x1 - x0) / sx + 1;
			byte[,] slab = new byte[ny, nx];
			for (int i = 0; i < ny; i++)
				for (int j = 0; j < nx; j++)
					slab[i, j] = image[y0 + i * sy, x0 + j * sx];
			return slab;
		}

		static byte[,] Resample(byte[,] image, int rows, int columns)
		{
			int h = image.GetLength(0), w = image.GetLength(1);
			if (h == rows && w == columns)
				return image;
			byte[,] result = new byte[rows, columns];
			for (int i = 0; i < rows; i++)
				for (int j = 0; j < columns; j++)
					result[i, j] = image[(int)((long)i * h / rows), (int)((long)j * w / columns)];
			return result;
		}
	}
}
