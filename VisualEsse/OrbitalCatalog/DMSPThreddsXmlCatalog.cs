/*
 * Reads a THREDDS XML catalog from a URL and turns its datasets into DMSP image descriptions. The
 * list is built on the first call to GetCompleteList and kept afterwards. Each entry's URI joins
 * the catalog's OPENDAP service base with a dataset's urlPath, and a relative service base is
 * first prefixed with the catalog URL's scheme and host.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.IO;
using VisualEsse.DataEngine;
using VisualEsse.DataEngine.Types;

namespace VisualEsse.OrbitalCatalog
{
	public class DMSPThreddsXmlCatalog : IOrbitalCatalog
	{
		private string catalogUrl;
		/// <summary>
		/// Null until the first GetCompleteList call fills it.
		/// </summary>
		List<IGeoMappedImageDescription> catalog;
		
		public DMSPThreddsXmlCatalog(string catalogUrl)
		{
			this.catalogUrl = catalogUrl;
		}

		protected void GetCatalogList()
		{
			catalog = new List<IGeoMappedImageDescription>();
			XmlReader reader = XmlReader.Create(catalogUrl);

			if(!reader.ReadToFollowing("catalog"))
				throw new ApplicationException("THREDDDS catalog has incorrect schema");
			if(!reader.ReadToDescendant("service"))
				throw new ApplicationException("THREDDDS catalog has incorrect schema");
			string serviceType = reader.GetAttribute("serviceType");
			string serviceBase = reader.GetAttribute("base");
			if(serviceType.ToUpper() != "OPENDAP")
				throw new ApplicationException("Only OPENDAP service is supported");
			/// "http/" schema is not supported by NetCDF library
			if((catalogUrl.StartsWith("http://") || catalogUrl.StartsWith("https://"))
				&& !serviceBase.StartsWith("http://") && !serviceBase.StartsWith("https://"))
			{
				int index = catalogUrl.IndexOf('/', catalogUrl.IndexOf("://") + 3);
				if(index >= 0)
				{
					serviceBase = catalogUrl.Substring(0, index) + serviceBase;
				}
				else
				{
					serviceBase = catalogUrl + serviceBase;
				}
			}
			// Expects a dataset sibling after service, with the image entries nested inside it; if
			// either is missing, the list stays empty.
			if(!reader.ReadToNextSibling("dataset"))
				return;
			if(!reader.ReadToDescendant("dataset"))
				return;
			do
			{
				string name = reader.GetAttribute("name");
				string path = reader.GetAttribute("urlPath");
				DMSPImageDescription description = new DMSPImageDescription(serviceBase + path);
				catalog.Add(description);
			} while (reader.ReadToNextSibling("dataset"));
			reader.Close();
		}

		#region IOrbitalCatalog Members

		public IList<IGeoMappedImageDescription> GetCompleteList()
		{
			if(catalog == null) GetCatalogList();
			return catalog;
		}

		public IList<IGeoMappedImageDescription>
			Select(GeoPoint location, TimeInterval interval)
		{
			throw new Exception("The method or operation is not implemented.");
		}

		#endregion
	}
}
