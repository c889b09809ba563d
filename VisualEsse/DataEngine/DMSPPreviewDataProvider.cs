/*
 * Builds a flat grey preview of a whole DMSP satellite pass for the globe view. The constructor
 * reads the satellite latitude, longitude, altitude, heading and scanner offset arrays over the
 * full orbital range, always passing 10 as the third argument. It then splits the normalized image
 * space into seven root tiles, each built with this image as its source. GetMapping turns the
 * stored arrays into a grid of ground positions, while GetImagery returns only a constant grey.
 * The provider creates and owns the image and releases it on Dispose.
 */
using System;
using VisualEsse.DataEngine.Types;
using WorldWind;
using WorldWind.Renderable;
using GeoPoint = VisualEsse.DataEngine.Types.GeoPoint;

namespace VisualEsse.DataEngine
{
    /// <summary>
    /// Grey preview image of the entire visited area
    /// </summary>
    public sealed class DMSPPreviewGeoMappedImage : RenderableGeoImage, IDMSPImageContainer
    {
        DMSPImage dmspImage;
        DMSPPreviewDataProvider provider;
        GeoMappedTile[] rootTiles;
        float[] satLat;
        float[] satLong;
        float[] alt;
        float[] head;
        float[] offs;
        public DMSPPreviewGeoMappedImage(DMSPPreviewDataProvider provider, DMSPImage dmspImage)
        {
            this.provider = provider;
            this.dmspImage = dmspImage;
            // These arrays must be filled before InitializeRootTiles runs, because the tiles and
            // GetMapping index into them.
            dmspImage.GetSatelliteCoords(0, dmspImage.OrbitalPointsCount - 1, 10, out satLat, out satLong);
            alt = dmspImage.GetSatelliteAltitudes(0, dmspImage.OrbitalPointsCount - 1, 10);
            head = dmspImage.GetSatelliteHeading(0, dmspImage.OrbitalPointsCount - 1, 10);
            offs = dmspImage.GetScannerOffset(0, dmspImage.OrbitalPointsCount - 1, 10);
            InitializeRootTiles();
        }

        #region IDMSPImageContainer Members

        public DMSPImage DMSPImage
        {
            get { return dmspImage; }
        }
        public int OrbitalPointsCount
        {
            // Counts the entries read into the latitude array, not DMSPImage.OrbitalPointsCount,
            // so Height follows the arrays that GetMapping actually indexes.
            get { return satLat.Length; }
        }
        public int ScanSize
        {
            get { return dmspImage.ScanPointCount; }
        }


        private void InitializeRootTiles()
        {
            rootTiles = new GeoMappedTile[7];
            // Seven bands split y from 0 to 1 into equal sevenths, and x always spans 0 to 1. For
            // i = 0 the band runs from y 0 to about 0.143; carrying max.y into min.y makes each
            // band start where the last one ended, and the last band ends at 1.
            double2 min = new double2(0, 0), max;
            for (int i = 0; i < 7; i++)
            {
                max = new double2(1, (i + 1) * (1d / 7));
                rootTiles[i] = new GeoMappedTile(this, min, max, 0);
                rootTiles[i].MaxLevel = 0;
                min.y = max.y;
            }
        }

        #endregion

        /// <summary>
        /// If true, shows up transparent
        /// </summary>
        public override bool Transparent
        {
            // The getter reads only the first tile. The setter writes every tile, which keeps that
            // first tile representative.
            get { return rootTiles[0].Transparent; }
            set
            {
                foreach (GeoMappedTile tile in rootTiles)
                    tile.Transparent = value;
            }
        }

        public override void Render(DrawArgs drawArgs)
        {
            foreach (GeoMappedTile tile in rootTiles)
                tile.Render(drawArgs);
        }

        /// <summary>
        /// Should initialize any required variables.
        /// </summary>
        public override void Initialize(DrawArgs drawArgs)
        {
            foreach (GeoMappedTile tile in rootTiles)
                tile.Initialize(drawArgs);
        }

        public override int Width
        {
            get { return ScanSize; }
        }
        public override int Height
        {
            get { return OrbitalPointsCount; }
        }

        public override byte[,] GetImagery(double2 min, double2 max, int width, int height)
        {
            // Every cell gets the value 180 whatever the region; min and max are not used.
            byte[,] data = new byte[height, width];
            for (int iy = 0; iy < height; iy++)
                for (int ix = 0; ix < width; ix++)
                    data[iy, ix] = 180;

            return data;
        }


        public override GeoPoint[,] GetMapping(double2 min, double2 max, int width, int height)
        {
            GeoPoint[,] data = new GeoPoint[height, width];
            double dx = (max.x - min.x) / (width - 1);
            double dy = (max.y - min.y) / (height - 1);
            for (int iy = 0; iy < height; iy++)
            {
                // The normalized row position is scaled onto the array index and truncated. With
                // 101 entries, min.y = 0, max.y = 0.5 and height = 3, dy is 0.25, so row 2 gives
                // 0.5 × 100 = index 50.
                int iiy = (int)(((iy * dy) + min.y) * (satLat.Length - 1));
                double[] lat;
                double[] lon;
                // Geolocating once per row yields that scan's latitude and longitude arrays, which
                // the columns then sample the same way.
                EsseClientToolkit.GeolocateOLS.Geolocate(satLat[iiy], satLong[iiy], alt[iiy], head[iiy], offs[iiy],
                    out lat, out lon, false, false);

                for (int ix = 0; ix < width; ix++)
                {
                    int iix = (int)(((ix * dx) + min.x) * (lat.Length - 1));
                    data[iy, ix] = new GeoPoint((float)(lat[iix]), (float)(lon[iix]), GeoPoint.Range.Int12b);
                }
            }
            return data;
        }

        public override void Dispose()
        {
            // Only the tiles are disposed; the DMSPImage is not.
            foreach (GeoMappedTile tile in rootTiles)
                tile.Dispose();
        }


    }


    /// <summary>
    /// Provides the grey preview image of the entire visited area
    /// </summary>
    public class DMSPPreviewDataProvider : OrbitalDataProvider
    {
        private DMSPPreviewGeoMappedImage dmsp;
        public DMSPPreviewDataProvider(string source)
        {
            dmsp = new DMSPPreviewGeoMappedImage(this, new DMSPImage(source));
        }
        public override IGeoMappedImage<byte> GetGeoMappedImage()
        {
            return dmsp;
        }

        public override void Dispose()
        {
            if (dmsp != null)
            {
                dmsp.Dispose();
                // Setting the field to null makes a second Dispose call do nothing.
                dmsp = null;
            }
        }
    }
}
