/*
 * Keeps one cache entry's metadata in an XML stream and its data in three backing storage files:
 * visible and thermal imagery as orbitSize by scanSize byte grids, and five float slices of
 * orbital track values along the orbit. The constructor parses the XML to recover the file names
 * and the lists of already fetched request strings, falling back to fresh random names when
 * parsing fails, and then opens or rebuilds each storage. Get methods return data only when the
 * exact request string was recorded by an earlier matching Set, and Set writes the data and
 * inserts that string in sorted order. Dispose rewrites the XML and closes all storages, after
 * which every accessor returns null or does nothing.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Xml;
using VisualEsse.DataEngine.Types;

namespace VisualEsse.DataEngine
{
	/// <summary>
	/// It is used for serialization of all necessary information for occassional data regarding
	/// a data cache file. In addition, it servers as an access point to the further data stored
	/// in a file.
	/// </summary>
	public class DMSPDataCacheItem :IDisposable
	{
		// It refers to a stream opened to the data file to read or write information
		private Stream stream = null;
        // It contains the directory of the data files
        private string homeDirectory;
		// It indicates the full size of the data array of the orbit the data relates to.
		private int orbitSize;
		// It indicates the full size of the scanner slice of the orbit the data relates to.
		private int scanSize;
        /// <summary>
        /// Grids orbitSize wide and scanSize high; a stored file whose dimensions differ is rebuilt
        /// empty on open.
        /// </summary>
        private FilteredArrayStorage<byte> storageVisible = null;
        private FilteredArrayStorage<byte> storageThermal = null;
        // contains 5 slices: lat, lon, alt, hdg, scn-offset
        private FilteredArrayStorage<float> storageOrbital = null;
        /// <summary>
        /// Hold strings built by GetRequestString, kept sorted ascending so the BinarySearch calls
        /// in the Get and Set methods are valid; they are saved as request elements under a
        /// requests element.
        /// </summary>
        private List<string> requestsVisible = new List<string>(32);
        private List<string> requestsThermal = new List<string>(32);
        /// <summary>
        /// File names relative to homeDirectory, not full paths, because GetRandomPath returns only
        /// the name part.
        /// </summary>
        private string pathVisible;
        private string pathThermal;
        private string pathOrbital;
        /// <summary>
        /// Decides whether SaveXML writes an orbitalData element and whether GetOrbitalData returns
        /// anything.
        /// </summary>
        private bool orbitalDataPresented = false;
        /// <summary>
        /// Set once by Dispose; after that no storage or stream field may be touched.
        /// </summary>
        private bool disposed = false;
		
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="stream">A stream pointed to the DCI file</param>
        /// <param name="orbitSize">Orbit size</param>
        /// <param name="scanSize">Scanner slice size</param>
        public DMSPDataCacheItem(string homeDirectory, Stream stream, int orbitSize, int scanSize)
        {
            this.homeDirectory = homeDirectory;
            this.stream = stream;
			this.orbitSize = orbitSize;
			this.scanSize = scanSize;
            // False means the stream had no dmspDataCacheItem root or threw while being read, so
            // any partially read requests are cleared and all three files get new names.
            if (!ParseXML())
            {
                orbitalDataPresented = false;
                requestsVisible.Clear();
                requestsThermal.Clear();
                pathThermal = GetRandomPath();
                pathVisible = GetRandomPath();
                pathOrbital = GetRandomPath();
            }
            // Must run after the paths are settled, since each storage opens the file named by its
            // path field.
            storageVisible = CreateVisibleStorage();
            storageThermal = CreateThermalStorage();
            storageOrbital = CreateOrbitalStorage();
		}

        /// <summary>
        /// Each value is cast to int as the slice index in storageOrbital, so Latitudes is slice 0
        /// and ScannerOffset is slice 4.
        /// </summary>
        public enum OrbitalData { Latitudes, Longitudes, Altitudes, Heading, ScannerOffset };
        FilteredArrayStorage<byte> CreateVisibleStorage()
        {
            // OpenOrCreate keeps an existing file so its contents can be reused; the same stream
            // is passed to the fallback constructor.
            FileStream fs = new FileStream(Path.Combine(homeDirectory, pathVisible), FileMode.OpenOrCreate, FileAccess.ReadWrite);
            FilteredArrayStorage<byte> res = null;

            #region dodgy error trapping code.
            // Reading an empty or unreadable file throws, and a dimension mismatch is turned into
            // an exception too, so both cases reach the same rebuild path.
            try
            {
                res = new FilteredArrayStorage<byte>(fs);
                if (orbitSize != res.Width || scanSize != res.Height)
                    throw new ApplicationException("Trying to open the existing storage with different parameters.");
                return res;
            }
            catch
            {
                // The rebuilt grid is empty, so the recorded requests are dropped to stop
                // GetVisibleImagery from reporting hits on missing data.
                requestsVisible.Clear();
                // Builds a new orbitSize by scanSize grid on the stream already opened above, from
                // its start whatever a failed or mismatched read left its position at.
                fs.Position = 0;
                return new FilteredArrayStorage<byte>(orbitSize, scanSize, fs);
            }
            #endregion
        }

        FilteredArrayStorage<byte> CreateThermalStorage()
        {
            FileStream fs = new FileStream(Path.Combine(homeDirectory, pathThermal), FileMode.OpenOrCreate, FileAccess.ReadWrite);
            FilteredArrayStorage<byte> res = null;

            #region dodgy error trapping code.
            try
            {
                res = new FilteredArrayStorage<byte>(fs);
                if (orbitSize != res.Width || scanSize != res.Height)
                    throw new ApplicationException("Trying to open the existing storage with different parameters.");
                return res;
            }
            catch
            {
                requestsThermal.Clear();
                fs.Position = 0;
                return new FilteredArrayStorage<byte>(orbitSize, scanSize, fs);
            }
            #endregion
        }

        FilteredArrayStorage<float> CreateOrbitalStorage()
        {
            FileStream fs = new FileStream(Path.Combine(homeDirectory, pathOrbital), FileMode.OpenOrCreate, FileAccess.ReadWrite);
            FilteredArrayStorage<float> res = null;

            #region dodgy error trapping code.
            try
            {
                res = new FilteredArrayStorage<float>(fs);
                // Orbital storage is 5 slices wide, one per OrbitalData value, and orbitSize high.
                if (5 != res.Width || orbitSize != res.Height)
                    throw new ApplicationException("Trying to open the existing storage with different parameters.");	
                return res;
            }
            catch
            {
                orbitalDataPresented = false;
                fs.Position = 0;
                return new FilteredArrayStorage<float>(5, orbitSize, fs);
            }
            #endregion
        }

        // SERIALIZATION

        private void SaveXML()
        {
            // Rewinds and empties the stream so the document replaces the one parsed at
            // construction, with no bytes of a longer one left after it.
            stream.Seek(0, SeekOrigin.Begin);
            stream.SetLength(0);
            XmlTextWriter writer = new XmlTextWriter(stream, Encoding.UTF8);
            writer.Formatting = Formatting.Indented;
            writer.WriteStartDocument();
            writer.WriteStartElement("dmspDataCacheItem");
            writer.WriteStartElement("visibleImagery");
            writer.WriteString(pathVisible);
            writer.WriteEndElement();
            writer.WriteStartElement("thermalImagery");
            writer.WriteString(pathThermal);
            writer.WriteEndElement();
            // When the flag is off the element is omitted, so ParseXML later finds no orbital path
            // and picks a new random one.
            if (orbitalDataPresented)
            {
                writer.WriteStartElement("orbitalData");

                writer.WriteString(pathOrbital);
                writer.WriteEndElement();
            }

            //visibleImagery requests
            writer.WriteStartElement("requests");
            // The param attribute tells ParseXML which list the nested request elements belong to.
            writer.WriteAttributeString("param", "visibleImagery");
            WriteRequests(requestsVisible, writer);
            writer.WriteEndElement();

            // thermalImagery requests
            writer.WriteStartElement("requests");
            writer.WriteAttributeString("param", "thermalImagery");
            WriteRequests(requestsThermal, writer);
            writer.WriteEndElement();

            writer.WriteEndElement(); //Root element
            writer.Close();
        }

        private void WriteRequests(List<string> requests, XmlWriter writer)
        {
            foreach (string r in requests)
            {
                writer.WriteStartElement("request");
                writer.WriteString(r);
                writer.WriteEndElement();
            }
        }

        private bool ParseXML()
        {
            // A null XmlResolver stops the reader from fetching external DTDs or entities.
            XmlTextReader reader = new XmlTextReader(stream);
            reader.XmlResolver = null;
            try
            {
                // Cleared so the null checks after parsing can tell which elements were missing
                // from the document.
                pathVisible = null;
                pathOrbital = null;
                if (!reader.ReadToFollowing("dmspDataCacheItem"))
                    return false;

				while (reader.Read() && reader.NodeType != XmlNodeType.Element) {};
				
				bool dataPresent = false;
				 			
				// Accepts visibleImagery and thermalImagery in either order; the first other
				// element ends the loop with the reader left on it.
				do
				{
                    if (reader.NodeType == XmlNodeType.Element && reader.Name == "visibleImagery")
                    {
                        // Moves onto the text node inside the element, so Value is the stored file
                        // name.
                        reader.Read();
                        this.pathVisible = reader.Value;
						dataPresent = true;
					}
                    else if (reader.NodeType == XmlNodeType.Element && reader.Name == "thermalImagery")
                    {
                        reader.Read();
                        this.pathThermal = reader.Value;
						dataPresent = true;
					}
					else
						dataPresent = false;

					while (reader.NodeType != XmlNodeType.Element && reader.Read()) {};
				}												
				while (dataPresent == true);
                									
				while (reader.NodeType != XmlNodeType.Element && reader.Read()) {};
                
				// orbitalData is optional and is only looked for directly after the imagery
				// elements.
				if (reader.NodeType == XmlNodeType.Element && reader.Name == "orbitalData")
                {
                    reader.Read();
                    this.pathOrbital = reader.Value;
                    orbitalDataPresented = true;
				}	// end if
					
                // Each requests element is routed to a list by its param attribute; other param
                // values are ignored. With no orbitalData element the reader already stands on the
                // first one.
                bool onRequests = reader.NodeType == XmlNodeType.Element && reader.Name == "requests";
                while (onRequests || reader.ReadToFollowing("requests"))
                {
                    onRequests = false;
                    if (reader.MoveToAttribute("param"))
                    {
						if (reader.Value == "visibleImagery")
							ReadRequests(requestsVisible, reader);
						else if (reader.Value == "thermalImagery")
							ReadRequests(requestsThermal, reader);
                    }
				}
            }
            catch
            {
                // Any XML error makes the constructor discard what was read and start with fresh
                // files.
                return false; 
            }

            // A missing element gets a new name, so its storage starts as a new empty file.
            if (pathVisible == null)
                pathVisible = GetRandomPath();

            if (pathThermal == null)
                pathThermal = GetRandomPath();

            if (pathOrbital == null)
            {
                this.pathOrbital = GetRandomPath();
                orbitalDataPresented = false;
			}
			
            return true;
        }

        private void ReadRequests(List<string> requests, XmlReader reader)
        {
            // Only the request elements of this requests element belong to the list.
            reader.MoveToElement();
            reader = reader.ReadSubtree();
            while (reader.ReadToFollowing("request"))
            {
                reader.Read();
                string v = reader.Value;
                requests.Add(v);
            }
            // Restores the sorted order that the BinarySearch calls rely on.
            requests.Sort();
        }

        /// <summary>
        /// Draws random names until none collides with an existing file in homeDirectory, then
        /// returns only the name, which is the form the path fields and the XML store.
        /// </summary>
        private string GetRandomPath()
        {
            String res;
            String name;
            do
            {
                res = Path.Combine(homeDirectory, name = Path.GetRandomFileName());
            } while (System.IO.File.Exists(res));
            return name;
        }
		
		#region Orbital data
		/// <summary>
		/// Indicates whether this cache file has the orbital data stored.
		/// </summary>
		public bool OrbitalDataPresented
		{
			get { return orbitalDataPresented; }
			set 
			{	orbitalDataPresented = value;
			}
		}
		
		
		/// <summary>
		/// Returns null after Dispose or when no orbital data is flagged; otherwise loads one slice
		/// from row bottom with stride stepY, with a count of ceil((top - bottom + 1) / stepY),
		/// e.g. bottom 0, top 9, stepY 4 gives ceil(10 / 4) = 3 values.
		/// </summary>
		public float[] GetOrbitalData(OrbitalData what, int bottom, int top, int stepY)
        {
            if (disposed || !orbitalDataPresented)
			{
				return null;
			}
			else
                return storageOrbital.Load((int)what, bottom, stepY, (int)Math.Ceiling((double)(top - bottom + 1) / (double)stepY));
        }

        /// <summary>
        /// Writes the slice but neither records a request nor sets orbitalDataPresented, so the
        /// data is read back only once OrbitalDataPresented has been set.
        /// </summary>
        public void SetOrbitalData(float[] data, OrbitalData what, int bottom, int top, int stepY)
        {
            if (disposed)
                return;
            storageOrbital.Save((int)what, bottom, stepY, data);
        }
		
		#endregion

		#region Visible imagery
		
        /// <summary>
        /// A hit needs the exact six parameters of an earlier SetVisibleImagery, so overlapping or
        /// contained regions still return null. Columns are ceil((right - left + 1) / stepX), e.g.
        /// left 10, right 19, stepX 3 gives ceil(10 / 3) = 4.
        /// </summary>
        public byte[,] GetVisibleImagery(int bottom, int top, int stepY, int left, int right, int stepX)
        {
            if (disposed)
                return null;
            string r = GetRequestString(bottom, top, stepY, left, right, stepX);
            if (requestsVisible.BinarySearch(r) < 0)
                return null;
            return storageVisible.Load(bottom, stepY, (int)Math.Ceiling((double)(top - bottom + 1) / (double)stepY), left, stepX, (int)Math.Ceiling((double)(right - left + 1) / stepX));
        }

        public void SetVisibleImagery(byte[,] image, int bottom, int top, int stepY, int left, int right, int stepX)
        {
            if (disposed)
                return;
			// Data is saved before the request is recorded, so if Save throws no request is left
			// pointing at unsaved data.
			storageVisible.Save(bottom, stepY, left, stepX, image);
			string r = GetRequestString(bottom, top, stepY, left, right, stepX);
            int i = requestsVisible.BinarySearch(r);
            if (i < 0)
            {
                // For a missing item BinarySearch returns the complement of the insertion point,
                // so ~i keeps the list sorted; a request already present is not added twice.
                requestsVisible.Insert(~i, r);
            }
        }


        #endregion

		#region Thermal imagery
        /// <summary>
        /// Same rules as GetVisibleImagery, applied to the thermal storage and its request list.
        /// </summary>
        public byte[,] GetThermalImagery(int bottom, int top, int stepY, int left, int right, int stepX)
        {
            if (disposed)
                return null;
            string r = GetRequestString(bottom, top, stepY, left, right, stepX);
            if (requestsThermal.BinarySearch(r) < 0)
                return null;
            return storageThermal.Load(bottom, stepY, (int)Math.Ceiling((double)(top - bottom + 1) / (double)stepY), left, stepX, (int)Math.Ceiling((double)(right - left + 1) / stepX));
        }

        /// <summary>
        /// Same order as SetVisibleImagery: save first, then record the request in sorted position.
        /// </summary>
        public void SetThermalImagery(byte[,] image, int bottom, int top, int stepY, int left, int right, int stepX)
        {
            if (disposed)
                return;
            storageThermal.Save(bottom, stepY, left, stepX, image);
            string r = GetRequestString(bottom, top, stepY, left, right, stepX);
            int i = requestsThermal.BinarySearch(r);
            if (i < 0)
            {
                requestsThermal.Insert(~i, r);
            }
        }
		#endregion

        private string GetRequestString(int bottom, int top, int stepY, int left, int right, int stepX)
        {
            // Puts each step between its bounds, e.g. bottom 0, top 99, stepY 2, left 5, right 50,
            // stepX 1 gives "[0:2:99][5:1:50]", the exact key the request lists hold.
            return String.Format("[{0}:{1}:{2}][{3}:{4}:{5}]", bottom, stepY, top, left, stepX, right);
        }

		#region IDisposable Members
		/// <summary>
		/// Saves the XML before closing the storages so the request lists reach disk; a failed save
		/// is swallowed so the storages are still disposed, and a second call does nothing.
		/// </summary>
		public void Dispose()
		{
			if (disposed)
				return;
			if (stream != null)
			{
				try
				{
					SaveXML();
				}
				catch
				{
				}
				stream = null;
			}
            if (storageVisible != null)
            {
                storageVisible.Dispose();
                storageVisible = null;
            }
            if (storageThermal != null)
            {
                storageThermal.Dispose();
                storageThermal = null;
            }
            if (storageOrbital != null)
            {
                storageOrbital.Dispose();
                storageOrbital = null;
            }
			// Set last; from here every Get returns null and every Set returns at once.
			disposed = true;
		}
		#endregion
	}
}
