/*
 * Computes the latitude and longitude of every pixel on one OLS scan line from the satellite's
 * nadir position, altitude, heading and scanner offset. The first Geolocate builds per-pixel scan
 * angles and, for each pixel, estimates the ground point, recomputes the Earth radius at that
 * latitude and refines the point once. The second overload runs the first and remaps its results
 * onto a shorter browse-resolution array. Everything is static and no state is shared between
 * calls.
 */
using System;

namespace EsseClientToolkit
{
	public class GeolocateOLS
	{
		//--------------------------------------------------------------------------------
		// Geolocation

		// Formulae from my documentation in DDL form ...

		#region DDL

		// Earth
		const double DTOR = 0.017453292519943295;
		/// <summary>
		/// DTOR and RADEG convert degrees to radians and back; all trigonometry below works in
		/// radians.
		/// </summary>
		const double RADEG = 57.29577951308232;
		private static double Parametric(double phi) { return(phi); }
		private static double Geodetic(double phig)  { return(phig); }

		private static double EllipsoidRadiusKm(double phig)
		{
			double sin = Math.Sin(phig); 
			double cos = Math.Cos(phig);   
			double numer = 1.6438339714413318e+15/(40680606.078225*sin*sin + 40408295.989504*cos*cos);
			return(Math.Sqrt(numer));
		}

		// Scan angle calculator, fine or coarse sampled
		private static double[] OLSScanAngle(double scannerOffset, bool fine, bool thermal)
		{
			// Fine data yields 7324 angles and coarse data 1465; the thermal flag changes the
			// phase only for coarse data.
			int number = fine ? 7324 : 1465;
			double angle0 = fine ? 0.2366399 : thermal ? 0.2359074 : 0.2368551;
			double nn = fine ? 7322.179 : 1464.436;
			double[] angles = new double[number];

			for (int p=0; p<number; p++)
			{
				// Index p is counted from the array end: for the last pixel (number-p-1) is 0,
				// giving 1.009673*cos(angle0); for the first fine pixel it is 7323/7322.179, just
				// over one full 2.6687426 sweep.
				angles[p] = 1.009673 * Math.Cos(2.6687426*((number-p-1)/nn) + angle0)
					- 0.0009855 * scannerOffset;
			}
			return angles;
		}

		private static double[] Sin(double[] angles)
		{
			double[] sine = new double[angles.Length];
			for (int i=0; i<sine.Length; i++) sine[i] = Math.Sin(angles[i]);
			return sine;
		}

		// Main geolocator, produces lat/lon arrays for fine or coarse sampled data
		public static void Geolocate(double nadirSatLatitude,
			double nadirSatLongitude, double satAltitude,
			double nadirSatHeading,   double scannerOffset,
			out double[] pixelLatitude, out double[] pixelLongitude,
			bool fineData, bool thermal)
		{
			double[] angles = OLSScanAngle(scannerOffset, fineData, thermal);
			double[] sine = Sin(angles);
			int pixels = angles.Length;
			double n = Parametric(nadirSatLatitude * DTOR);
			double m = nadirSatLongitude * DTOR;
			double rn = EllipsoidRadiusKm(n);
			double h = satAltitude + rn; 
			double sn = Math.Sin(n); 
			double cn = Math.Cos(n); 
			pixelLatitude = new double[pixels];
			pixelLongitude = new double[pixels];
			double mp = nadirSatHeading * DTOR;
			double sm = Math.Sin(mp);
			// For headings above 90 degrees, the heading sine here and each projection angle
			// inside the loop both change sign.
			if (nadirSatHeading > 90) sm = -sm;

			for (int p=0; p<pixels; p++)
			{
				// initial estimate of sample off nadir
				double projectionAngle = Math.Asin(h/rn * sine[p]) - angles[p];
				if (nadirSatHeading > 90) projectionAngle = -projectionAngle;
				double s = Math.Sin(projectionAngle);
				double c = Math.Cos(projectionAngle);
				// initial estimate of sample latitude
				double ap = Math.Asin(sn*c + cn*s*sm);
				double rap = EllipsoidRadiusKm(ap);
				// refine scan angle
				projectionAngle = Math.Asin(h/rap * sine[p]) - angles[p];
				if (nadirSatHeading > 90) projectionAngle = -projectionAngle;
				s = Math.Sin(projectionAngle);
				c = Math.Cos(projectionAngle);
				ap = Math.Asin(sn*c + cn*s*sm);
				// refine sample latitude
				double temp = ( c - sn*Math.Sin(ap)) / (cn*Math.Cos(ap));
				// Clamping stops rounding from pushing the cosine just above 1, which would make
				// Math.Acos return NaN.
				if (temp > 1) temp = 1;
				double dm = Math.Acos(temp);
				// Acos only returns 0 to pi, so the longitude offset takes its sign from the
				// projection angle.
				if (projectionAngle < 0) dm = -dm;
				double mu = m + dm;
				// convert to degrees
				pixelLatitude[p]  = Geodetic(ap) * RADEG;
				pixelLongitude[p] = mu * RADEG;
				// tidy longitude ...
				if (pixelLongitude[p] < -180) pixelLongitude[p] += 360;
				else if (pixelLongitude[p] > 180) pixelLongitude[p] -= 360;
			}
		}

		// Main geolocator, interpolates to specified number of pixel (for browse data)
		public static void Geolocate(double nadirSatLatitude,
			double nadirSatLongitude, double satAltitude,
			double nadirSatHeading,   double scannerOffset,
			int pixelsNumber, out double[] pixelLatitude, 
			out double[] pixelLongitude,
			bool fineData, bool thermal)
		{
			Geolocate(nadirSatLatitude, nadirSatLongitude, satAltitude,
				nadirSatHeading, scannerOffset, out pixelLatitude,
				out pixelLongitude, fineData, thermal);

			// interpolate to browse data resolution
			double[] lat = new double[pixelsNumber];
			double[] lon = new double[pixelsNumber];
			// Source index n goes to round(n*scale); e.g. 7324 fine pixels onto 1465 gives scale
			// 1464/7323, so source 7323 lands on 1464. Several sources share each target, and the
			// last one written wins.
			double scale = (double)(pixelsNumber-1) / (double)(pixelLongitude.Length-1);
			for (int n=0; n < pixelLongitude.Length; n++)
			{
				int p = (int)Math.Round(scale*n); // down-sampled index
				lon[p] = pixelLongitude[n];
				lat[p] = pixelLatitude[n];
			}
			pixelLatitude = lat;
			pixelLongitude = lon;
		}

		#endregion


	}
}
