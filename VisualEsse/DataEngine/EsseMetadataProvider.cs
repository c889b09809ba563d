/*
 * Builds an in-memory catalogue of a data archive's parameters, vertical coordinates, levels, time
 * grid and spatial grid from an XML metadata document. The constructor fetches the document from
 * the data service and refreshes a local copy of its Regime element at most once a day. When the
 * service fails, it falls back to local files instead. Load then fills the parameter dictionaries
 * and grids, and only after that can GetVirtualParameters add composite vector parameters built
 * from the loaded ones. The static factories cache providers, and the IComplexSelector members
 * walk the same dictionaries so a caller can choose parameter, vertical coordinate, level and
 * finally a description.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using VisualEsse.DataEngine.Types;
using System.Xml;
using DAI.ClientToolkit;
using System.Globalization;
using System.IO;
using System.Diagnostics;

namespace VisualEsse.DataEngine
{
	public class EsseMetadataProvider :  MetadataProvider, IComplexSelector
	{
		/// <summary>
		/// Built from application settings by the one-argument factory and kept apart from
		/// metadataProviders, so a provider made by the other factory for the same address and
		/// source is a different instance.
		/// </summary>
		static private EsseMetadataProvider defaultInstance = null;

		/// <summary>
		/// Resolves the palette for a parameter level from its Visualization node. A Level child
		/// whose level1 attribute equals the level overrides palette and range, and whatever that
		/// child leaves out is taken from the node-wide palette.
		/// </summary>
		class XmlVisualizationElement
		{
            XmlNode rootNode;
			PaletteDescription rootPalette;
			
			public XmlVisualizationElement( XmlNode visualizationNode )
			{
			    rootNode = visualizationNode;
				// The node-wide palette falls back to PaletteDescription.Default with an empty
				// range, which later selects per-moment min/max.
				rootPalette = CreatePaletteDescription(visualizationNode, PaletteDescription.Default, Range.Empty);
			}
			
			public PaletteDescription this[int level]
			{
				get {
				    // A parameter without a Visualization node gets the same default palette for
				    // every level.
				    if (rootNode == null) {
				        return rootPalette;
				    } else {
				        // The match is on the decimal text of the level, so level 500 matches
				        // level1="500" but not "500.0".
				        XmlNode levelNode = rootNode.SelectSingleNode("Levels/Level[@level1=\""+level.ToString()+"\"]");
				        if (levelNode == null)
				            return rootPalette;
				        else 
				            return CreatePaletteDescription(levelNode, rootPalette, rootPalette.range);
				        
				    }
				}
			}
			
			/// <summary>
			/// Creates PaletteDescription instance from visual element.
			/// </summary>
			/// <param name="defaultRange">
			/// Value of range is used if it is not defined for specified node.
			/// </param>
			/// <returns>
			/// Creates PaletteDescription with default values for all unspecified properties.
			/// If node is unspecified (null) return a copy of default palette object.
			/// </returns>
			private PaletteDescription CreatePaletteDescription(XmlNode node, PaletteDescription defaultPD, Range defaultRange)
			{
			    // With no node the min/max type of defaultPD is kept as it is; only the range is
			    // replaced.
			    if (node == null) {
			       PaletteDescription pd = defaultPD;
			       pd.range = defaultRange;
			       return pd;
			    } else {
    				XmlNode paletteNode = node["Palette"];
    				XmlNode rangeNode = node["Range"];
    				
    				PaletteDescription pd;
    				if (paletteNode == null)  // no palette is defined
    					pd = defaultPD;          // use default
    				else
    					pd = ParsePalette(paletteNode);
    				
    				Range range;
    				if (rangeNode == null)
						range = defaultRange;
					else
						range = ParseRange(rangeNode);
					
					pd.range = range;
					// An empty range means no bounds were given, so min/max is taken per moment
					// from the data; explicit bounds make the metadata range the source.
					if (range.IsEmpty) {
                        pd.minmaxType = PaletteDescription.MinMaxType.ByMoment;
                    } else {
                        pd.minmaxType = PaletteDescription.MinMaxType.Metadata; 
                    }
    				
    				return pd;
    			}
			}
			
			private PaletteDescription ParsePalette(XmlNode paletteNode) 
			{
				// Opacity stays 255 when the attribute is missing or is not an integer.
				int opacity = 255;
				
				XmlAttribute opacityAtt = paletteNode.Attributes["opacity"];
				int someInt;
				if (opacityAtt != null)
					if (int.TryParse(opacityAtt.Value, out someInt))
						opacity = someInt;
				
				string paletteValue = paletteNode.InnerText;
				// The element text must name a PaletteType member exactly, or Enum.Parse throws.
				// In LoadRegime that exception leaves the constructor; in GetVirtualParameters
				// only that composite parameter is skipped.
				PaletteDescription.PaletteType palette =
					(PaletteDescription.PaletteType) Enum.Parse(typeof(PaletteDescription.PaletteType), paletteValue);
				
				
				// The range is left empty here; CreatePaletteDescription sets range and min/max
				// type afterwards.
				return new PaletteDescription(Range.Empty, palette, PaletteDescription.MinMaxType.ByMoment)
				{Opacity = opacity};
			}
			
			private Range ParseRange(XmlNode rangeNode)
			{
				string minStr = GetAttribute(rangeNode, "min");
				string maxStr = GetAttribute(rangeNode, "max");
				double min = 0, max = 0;
				bool isSpecified = false;
				
				// A range is built only when min parses, in invariant culture. For example,
				// min="0" max="100" gives Range(0, 100), while a missing or non-numeric min gives
				// Range.Empty whatever max holds.
				if (minStr != "")
					isSpecified = double.TryParse(minStr, NumberStyles.Float, CultureInfo.InvariantCulture, out min);

		        if (isSpecified && maxStr != "")
		            isSpecified = double.TryParse(maxStr, NumberStyles.Float, CultureInfo.InvariantCulture, out max);
				
				return isSpecified ?
					new Range(min, max)
					: Range.Empty;
			}
			
			/// <summary>
			/// Missing attributes come back as an empty string rather than null, which is what the
			/// callers test for.
			/// </summary>
			private string GetAttribute(XmlNode node, string name) 
			{
				XmlAttribute a = node.Attributes[name];
				if ( a==null )
					return "";
				return a.Value;				
			}


		}
		
	    /// <summary>
	    /// Represents ESSE parameter.
	    /// </summary>
	    public class Parameter
	    {
	        /// <summary>
	        /// Name is the key into parameters and hashNameDisplay; Display is what selection lists
	        /// show, through ToString.
	        /// </summary>
	        public string Name;
	        public string Display;

	        public Parameter(string name, string display)
	        {
	            Name = name;
	            Display = display;
	        }

	        public override string ToString()
	        {
	            return Display;
	        }

	        public override int GetHashCode()
	        {
	            return base.GetHashCode();
	        }

	        /// <summary>
	        /// Two Parameter objects are equal when their Name matches, whatever Display holds. So
	        /// the value Find builds from a description matches the one ValuesAtLevel yields for
	        /// the same name.
	        /// </summary>
	        public override bool Equals(object obj)
	        {
	            if (obj == null)
	                return false;

	            if (obj is Parameter)
	                return (Parameter) obj == this;
	            else
	                return false;
	        }

	        public static bool operator ==(Parameter p1, Parameter p2)
	        {
	            // A null on either side makes == false, even when both sides are null.
	            if ((object) p1 == null || (object) p2 == null)
	                return false;

	            return p1.Name == p2.Name;
	        }

	        public static bool operator !=(Parameter p1, Parameter p2)
	        {
	            if (p1 == null || p2 == null)
	                return true;

	            return !(p1 == p2);
	        }
	    }
		/// <summary>
		/// Providers keyed by "url:dataSource", filled by the three-argument factory and never
		/// cleared.
		/// </summary>
		private static Dictionary<string, EsseMetadataProvider> metadataProviders = new Dictionary< string, EsseMetadataProvider>();
		/// <summary>
		/// Folder holding the cached copy, the fallback metadata files and esse.virtual.xml.
		/// </summary>
		private string homeDir;
		private string display;
		private string href;
		private string dataSource;
		private string version;
		TemporalGrid timeSeries;
		GeoUniformGrid2d spatial;

		/// <summary>
		/// Maps a parameter name to one entry per vertical coordinate it appears under, each
		/// holding a description for every level. Composite parameters are added here too.
		/// </summary>
		Dictionary<string, List<EsseParameterVerticalCoord>> parameters = new Dictionary<string, List<EsseParameterVerticalCoord>>(16);
		/// <summary>
		/// Maps parameter hashkey into displayable name
		/// </summary>
		Dictionary< string, string > hashNameDisplay = new Dictionary<string,string>(16);
		/// <summary>
		/// Maps a local key to the first vertical-coordinate entry seen with that key. Only regime
		/// parameters are registered, so composite parameters are reached by name only.
		/// </summary>
		Dictionary<string, EsseParameterVerticalCoord> localKeyToParam = new Dictionary<string, EsseParameterVerticalCoord>(16);
		
		/// <summary>
		/// Uses the service address and data source from application settings.
		/// </summary>
		private EsseMetadataProvider( string homeDirectory ): this(homeDirectory, Properties.Settings.Default.DataServiceUrl, Properties.Settings.Default.DataSource)
		{
		}
		
		private EsseMetadataProvider(string homeDirectory, string url, string dataSource)
		{
			homeDir = homeDirectory;
			XmlElement root;
			try {
				root = GetMetadata(url, dataSource);
				// Only http addresses are cached. The copy holds just the Regime element, which
				// Load accepts directly because it checks for that root name.
				if (url.StartsWith("http://")) {	// cache file locally if Url is remote site
					try {
						string cacheCopyFile = Path.Combine(homeDirectory, GetMetadataFileName(url, dataSource));
						// The copy is rewritten when it is missing or its write time is more than
						// 24 hours old, so successful fetches refresh the file at most about once
						// a day.
						if (!File.Exists(cacheCopyFile) ||
						    DateTime.Now - File.GetLastWriteTime(cacheCopyFile) > new TimeSpan(24, 00, 00)) {
							XmlElement regime = GetRegimeElement(root);
							XmlWriter xw = XmlWriter.Create(cacheCopyFile);
							regime.WriteTo(xw);
							xw.Close();
							Debug.WriteLine(String.Format("Local copy of metadata has been refreshed ({0})", cacheCopyFile));
						}
					} catch(Exception ex1) {
						// A failure while writing the copy is only logged; the fetched document is
						// still loaded.
						Debug.WriteLine(String.Format("Error on metadata caching: {0}. Skipping...", ex1.Message));
					}
				}
			} catch(Exception ex) {
				// When the service cannot be reached, the per-source copy is tried first and then
				// metadata.xml, both in the home directory.
				root = LoadMetadataFromFile(GetMetadataFileName(url, dataSource));
				if (root == null)
					root = LoadMetadataFromFile("metadata.xml");
				Debug.WriteLine("Remote metadata is not accessible.\nLocal copy is loaded.\n"+ex.Message);
			}
	    	// Load must run before GetVirtualParameters, which looks up component parameters in
	    	// the dictionaries Load fills.
	    	Load(root);
	    	
	        GetVirtualParameters();
	    }
	    
	    /// <summary>
	    /// Loads the metadata from a document already at hand: a Regime element, or a service
	    /// response holding one (a saved response, see EsseResponseDataProvider).
	    /// </summary>
	    internal EsseMetadataProvider(string homeDirectory, XmlElement root)
	    {
	    	homeDir = homeDirectory;
	    	Load(root);
	    	GetVirtualParameters();
	    }

	    private string GetMetadataFileName(string url, string dataSource) {
	    	// Only the data source goes into the name, so two service addresses with the same data
	    	// source share one local file.
	    	return string.Format("metadata-{0}.xml", dataSource);
	    }
	    
	    private XmlElement LoadMetadataFromFile(string file) 
	    {
	    	try {
		    	XmlDocument doc = new XmlDocument();
		    	// With no resolver the loader fetches no external DTDs or entities.
		    	doc.XmlResolver = null;
		    	doc.Load(Path.Combine(homeDir, file));
		    	return doc.DocumentElement;
	    	} catch(Exception ex) {
	    		Debug.WriteLine(String.Format("Local metadata {0} not found [{1}]", file, ex.Message));
	    		// Returning null lets the constructor try the next fallback file.
	    		return null;
	    	}
	    }
	    
		public static EsseMetadataProvider CreateEsseMetadataProvider(string homeDirectory, string url, string dataSource)
		{
			// For a key already present, the existing provider is returned and the given home
			// directory is ignored.
			string key = string.Format("{0}:{1}", url, dataSource);
			EsseMetadataProvider provider;
			if (!metadataProviders.TryGetValue(key, out provider))
			{
				provider = new EsseMetadataProvider(homeDirectory, url, dataSource);
				metadataProviders.Add(key, provider);
			}
			return provider;
		}
		
		public static EsseMetadataProvider CreateEsseMetadataProvider(string homeDirectory)
		{
			// The first call fixes the home directory for every later call.
			if (defaultInstance != null) return defaultInstance;
			return defaultInstance = new EsseMetadataProvider(homeDirectory);
		} 

		public override TemporalGrid TemporalGrid
		{
			get { return timeSeries; }
		}

		public override GeoUniformGrid2d SpatialGrid
		{
			get { return spatial; }
		}

		public string DisplayString 
		{
			get { 
				return display;
			}
		}

		public string Href 
		{
			get { 
				return href;
			}
		}

		public string DataSource 
		{
			get { 
				return dataSource;
			}
		}

		public string Version 
		{
			get { 
				return version;
			}
		}


		public override EsseParameterDescription GetDescription(string localKey, int level)
		{
			// An unknown local key throws KeyNotFoundException; the level lookup is left to the
			// vertical-coordinate entry.
			return localKeyToParam[localKey][level];
		}

		public override EsseParameterDescription GetDescription(string name, string verticalCoordName, int level)
		{
		    // An unknown name throws KeyNotFoundException. A known name without the requested
		    // vertical coordinate gets the ArgumentException below instead.
		    List<EsseParameterVerticalCoord> verticalParameter = parameters[name];
		    EsseParameterVerticalCoord parameter = verticalParameter.Find(item => item.VerticalCoord.Name == verticalCoordName);
		    if (parameter == null)
		        throw new ArgumentException("Esse metadata doesn't containts requested parameter "+ name + " for "+verticalCoordName + " coordinates!");
		    return parameter[level];											
		}
		
		public override bool Exists(EsseParameter parameter)
		{
			// True only when the local key is registered and the requested level is one of that
			// entry's levels; composite local keys are never found here.
			if (!localKeyToParam.ContainsKey(parameter.Name)) return false;
			foreach(int level in localKeyToParam[parameter.Name].Levels()) {
				if (level == parameter.Level) return true;
			}
			return false;
		}

	    private void GetVirtualParameters()
	    {
	        try
	        {
	            XmlDocument vdoc = new XmlDocument();
	            vdoc.XmlResolver = null;
	            // Every failure in this method, a missing file included, is only logged and leaves
	            // the regime parameters as they are.
	            vdoc.Load(Path.Combine(homeDir, "esse.virtual.xml"));

	            XmlElement root = vdoc.DocumentElement;
	            if ( root.Name != "metadata" )
	                throw new ApplicationException("File esse.virtual.xml is not found");


	            XmlNodeList vparams = root.SelectNodes("compositeParameter");
	            foreach (XmlNode virtualParamNode in vparams)
	            {
	                try
	                {
	                    string display = GetAttribute(virtualParamNode, "display");
	                    string localKey = GetAttribute(virtualParamNode, "localKey");
	                    string name = GetAttribute(virtualParamNode, "name");
	                    string units = GetAttribute(virtualParamNode, "units");
	                    XmlVisualizationElement palettes = new XmlVisualizationElement(virtualParamNode["Visualization"]);

	                    // Each component names a regime parameter. An unknown name throws
	                    // KeyNotFoundException, which skips only this composite parameter.
	                    XmlNodeList components = virtualParamNode.SelectNodes("components/parameter");
	                    if (components.Count == 0)
	                    {
	                        throw new Exception(String.Format("Virtual parameter {0} has no components", name));
	                    }
	                    List<List<EsseParameterVerticalCoord>> componentVerticalParams = new List<List<EsseParameterVerticalCoord>>(components.Count);
	                    foreach (XmlNode componentNode in components)
	                    {
	                        string componentName = GetAttribute(componentNode, "name");
	                        List<EsseParameterVerticalCoord> esseParameters = parameters[componentName];
	                        componentVerticalParams.Add(esseParameters);
	                    }

	                    // Vertical coordinates and levels come from the first component, and the
	                    // other components are indexed at the same list position and level. They
	                    // must therefore list their vertical coordinates in the same order with
	                    // the same levels, or the lookup throws and the composite is skipped.
	                    List<EsseParameterVerticalCoord> firstComponentVParams = componentVerticalParams[0];
	                    List<EsseParameterVerticalCoord> vertParams = new List<EsseParameterVerticalCoord>(firstComponentVParams.Count);
	                    for (int vParamCounter = 0; vParamCounter < firstComponentVParams.Count; vParamCounter++)
	                    {
	                        EsseParameterVerticalCoord rootVParam = firstComponentVParams[vParamCounter];
	                        EsseParameterVerticalCoord virtualVParam = new EsseParameterVerticalCoord(rootVParam.VerticalCoord);

	                        foreach (int level in rootVParam.Levels())
	                        {
	                            // Example: for components A and B, vertical entry 1 and level 500,
	                            // Components becomes { A[1][500], B[1][500] }, in the order the
	                            // components are listed.
	                            EsseParameterDescription[] componentPDescriptions = new EsseParameterDescription[componentVerticalParams.Count];
	                            for (int componentCounter = 0; componentCounter < componentVerticalParams.Count; componentCounter++)
	                            {
	                                componentPDescriptions[componentCounter] =
	                                    componentVerticalParams[componentCounter][vParamCounter][level];
	                            }

	                            // Each composite description carries the composite's own local
	                            // key, name, units and per-level palette, plus the first
	                            // component's vertical coordinate, and is marked as a vector.
	                            virtualVParam.AddLevel(level,
	                                                   new EsseParameterDescription(new EsseParameter(localKey, level),
	                                                                                name,
	                                                                                display,
	                                                                                units,
	                                                                                palettes[level],
	                                                                                rootVParam.VerticalCoord,
	                                                    EsseParameterDescription.EsseParameterType.Vector)
	                                                   {
	                                                       Components = componentPDescriptions
	                                                   });
	                        }
	                        vertParams.Add(virtualVParam);
	                    }

	                    // Dictionary.Add throws if the name already exists, so a composite cannot
	                    // replace a regime parameter and is skipped instead.
	                    parameters.Add(name, vertParams);
	                    // A display name already mapped for this name is kept.
	                    if (!hashNameDisplay.ContainsKey(name))
	                        hashNameDisplay.Add(name, display);
	                }
	                catch (Exception ex)
	                {
	                    Debug.WriteLine("Virtual parameter skipped: " + ex.Message);
	                }
	            }
	        }
	        catch (Exception ex)
	        {
	            Debug.WriteLine("Metadata for virtual data is not available [" + ex.Message + "]");
	        }
	    }

	    /// <summary>
        /// Obsolete;
        /// </summary>
        /// <returns></returns>
        private static XmlElement GetMetadata()
		{
            return GetMetadata(Properties.Settings.Default.DataServiceUrl, Properties.Settings.Default.DataSource);
		}
		
		/// <summary>
		/// Sends one getMetaData activity for the given data source to the EsseResource of the
		/// OGSA-DAI service and returns the raw response element. Service errors propagate to the
		/// constructor, which then falls back to the local copies.
		/// </summary>
		private static XmlElement GetMetadata(string url, string source)
		{
			DataService service = new DataService(url);
			string resourceName = "EsseResource";
			DataServiceResource resource = service.DataServiceResource(resourceName);

			object[] request = new object[1];

			object[] input = new object[2];
			input[0] = new GetMetaDataActivityTypeOutput("getXmlDataOutput");
			input[1] = new GetMetaDataActivityTypeValue("source", source);

			request[0] = new GetMetaDataActivityType("getMetaDataActivity", input);

			DateTime sDate = DateTime.Now;
			
			XmlElement root = resource.Perform(new PerformType(null, null, request));
			
			DateTime eDate = DateTime.Now;

	       	return root;
		}

		private XmlElement GetRegimeElement(XmlElement root) 
		{
	        // OGSA-DAI response namespace, used to look up the request and result elements.
	        string content = @"http://ogsadai.org.uk/namespaces/2005/10/types";

	        XmlNamespaceManager nsManager = new XmlNamespaceManager(root.OwnerDocument.NameTable);
	        nsManager.AddNamespace("ns", content);

	        XmlNode requestStatus = root.SelectSingleNode("ns:request", nsManager);
	        XmlAttribute attrStatus = requestStatus.Attributes["status"];
	        string status = attrStatus == null ? null : attrStatus.Value;
	        // The whole request must report COMPLETED; any other or missing status throws.
	        if (status == null || status != "COMPLETED")
	            throw new ApplicationException("Esse Metadata Document: Request's status is not OK");

	        XmlNode resultStatus =
	            root.SelectSingleNode(
	                @"ns:result[@name=""getXmlDataOutput"" and @status=""COMPLETED""]", nsManager);
	        if (resultStatus == null || resultStatus.FirstChild == null)
	            throw new ApplicationException(
	                "Esse Metadata Document: getXmlDataOutput with CDATA section is not found or its status is not COMPLETED");

	        // The first child of the result holds the regime document as text (the CDATA section),
	        // which is parsed into a new document.
	        string dataRow = resultStatus.FirstChild.Value;

	        XmlDocument doc = new XmlDocument();
	        doc.XmlResolver = null;
	        doc.LoadXml(dataRow);

	        return doc.DocumentElement;

		}

		private void Load(XmlElement root) 
	    {
			// The name and display tables are emptied before loading, so entries from an earlier
			// load are not mixed in.
			parameters.Clear();
			hashNameDisplay.Clear();
			// A cached local copy already has Regime as its root, while a service response must be
			// unwrapped first.
			if (root.Name == "Regime") 
			{
				LoadRegime(root);
			} else LoadRegime(GetRegimeElement(root));			
	    }
	    
		private void LoadRegime(XmlElement regime) 
		{
	    	// XmlElement.GetAttribute gives empty strings for absent attributes.
	    	display = regime.GetAttribute("display");
	    	href = regime.GetAttribute("href");
	    	dataSource = regime.GetAttribute("name");
	    	version = regime.GetAttribute("version");
						
			XmlNodeList verticalParameterNodes = regime.SelectNodes("VerticalCoord");
			foreach (XmlNode vpn in verticalParameterNodes)
			{
				VerticalCoordDescription verticalCoordDescription = new VerticalCoordDescription(GetAttribute(vpn, "display"),
					GetAttribute(vpn, "localKey"), GetAttribute(vpn, "metadata"), GetAttribute(vpn, "name"));

				XmlNodeList levelNodes = vpn.SelectNodes("Level");
				// The array has at least one slot, so a vertical coordinate with no Level elements
				// still gets the single level 0.
				int[] levels = new int[Math.Max(1, levelNodes.Count)];
				for (int i=0; i<levelNodes.Count; i++) {
					string level1 = GetAttribute(levelNodes[i], "level1");
					try {
						// Levels must be integers in invariant format; a bad value aborts the
						// whole load.
						levels[i] = int.Parse(level1, CultureInfo.InvariantCulture);
					} catch(FormatException) {						
						throw new Exception( "Unable to parse metadata. Value of level1 attribute " + level1.ToString() + " cannot be parsed as integer");
					}			
				}
				// Set default level to 0 if none are defined in metadata 
				if (levelNodes.Count == 0) {
					levels[0] = 0;
				}
				
				XmlNodeList parameterNodes = vpn.SelectNodes("Parameter");
				
				// A parameter name may appear under several vertical coordinates. Each occurrence
				// adds one entry to the list under that name, while the first display name seen is
				// kept.
				foreach (XmlNode pn in parameterNodes) {
					string display = GetAttribute(pn, "display");
					string localKey = GetAttribute(pn, "localKey");
					string name = GetAttribute(pn, "name");
					string units = GetAttribute(pn, "units");
					XmlVisualizationElement palettes = new XmlVisualizationElement(pn["Visualization"]);
					if (!hashNameDisplay.ContainsKey(name))
						hashNameDisplay.Add( name, display ); // Map parameter hash key to displayable name

					List<EsseParameterVerticalCoord> verticalParameter;
					if (!parameters.TryGetValue(name, out verticalParameter)) {
						verticalParameter = new List<EsseParameterVerticalCoord>();
						parameters.Add(name, verticalParameter); // Associate hash key with parameter values (all levels)
					}

					EsseParameterVerticalCoord vertParam = new EsseParameterVerticalCoord(verticalCoordDescription);
					// One description is made per level, each with the palette resolved for that
					// level. For example, levels {850, 500} with a Level override for 500 only
					// give the node-wide palette at 850 and the override at 500.
					for (int i=0; i<levels.Length; i++) {					
						EsseParameter p = new EsseParameter(localKey, levels[i]);
						PaletteDescription pd = palettes[levels[i]];
						vertParam.AddLevel(levels[i], new EsseParameterDescription(p, name, display, units, pd, verticalCoordDescription));																	
					}
				    verticalParameter.Add(vertParam);
					if (!localKeyToParam.ContainsKey(localKey))
						localKeyToParam.Add(localKey, vertParam);
				}
			}
			
			// Load general temporal grid description
			XmlNode tsNode = regime["TimeSeries"];
			if (tsNode == null)
				throw new ApplicationException("TimeSeries element is not found in the metadata document");
			// timeStep counts seconds; a missing attribute gives an empty string and int.Parse
			// throws FormatException.
			int timeStep = int.Parse(GetAttribute(tsNode, "timeStep"));
			TimeSpan step = new TimeSpan(0, 0, timeStep);

			// The start is rounded up to the next step boundary counted from midnight, so 03:10
			// with a 21600-second step becomes 06:00.
			DateTime dtFrom = ParseDateTimeWithSuffix(GetAttribute(tsNode, "dateFrom"));
			dtFrom = Ceiling(dtFrom, step);
			DateTime dtTo = ParseDateTimeWithSuffix(GetAttribute(tsNode, "dateTo"));
			// An end in the future is moved back one day and down to midnight, so tomorrow 14:00
			// becomes today 00:00. A past end is rounded down to a step boundary.
			if (dtTo > DateTime.Now)
				dtTo = Floor(dtTo-new TimeSpan(1, 0, 0, 0), new TimeSpan(1, 0, 0, 0));
			else
				dtTo = Floor(dtTo, step);
			
			timeSeries = new TemporalGrid(dtFrom, dtTo, step);

			// Load compatible spatial grid description
			XmlNode sgNode = regime.SelectSingleNode("SpatialCoord/Grid");
			if (sgNode == null)
				throw new ApplicationException("SpatialCoord element is not found in the metadata document");
			GeoPoint seed, step2d;
			GeoRect rect;
			float lat=0, lon=0, upperLeftLat=0, upperLeftLon=0;
			
			// Values are parsed in invariant culture. A missing step, seed, lowerright or
			// upperleft element makes GetAttribute fail on the null node.
			XmlNode child = sgNode["step"];
			lat = float.Parse(GetAttribute(child, "lat"), CultureInfo.InvariantCulture);
			lon = float.Parse(GetAttribute(child, "lon"), CultureInfo.InvariantCulture);
			step2d = new GeoPoint(lat, lon);
			
			child = sgNode["seed"];
			lat = float.Parse(GetAttribute(child, "lat"), CultureInfo.InvariantCulture);
			lon = float.Parse(GetAttribute(child, "lon"), CultureInfo.InvariantCulture);
			seed = new GeoPoint(lat, lon);
			
			// lat and lon are reused for the lower-right corner.
			child = sgNode["lowerright"];
			lat = float.Parse(GetAttribute(child, "lat"), CultureInfo.InvariantCulture);
			lon = float.Parse(GetAttribute(child, "lon"), CultureInfo.InvariantCulture);
			
			child = sgNode["upperleft"];
			upperLeftLat = float.Parse(GetAttribute(child, "lat"), CultureInfo.InvariantCulture);
			upperLeftLon = float.Parse(GetAttribute(child, "lon"), CultureInfo.InvariantCulture);
			
			// Arguments in order: upper-left longitude, lower-right longitude, lower-right
			// latitude, upper-left latitude.
			rect = new GeoRect(upperLeftLon, lon, lat, upperLeftLat);
			
			spatial = new GeoUniformGrid2d(step2d, rect);
			
		}

		/// <summary>
		/// Rounds the time of day down to a multiple of the step counted from midnight and keeps
		/// the date, dropping sub-second parts of value. Example: 17:45:00 with a 3600-second step
		/// is 63900 seconds, floored to 61200, that is 17:00. A one-day step always gives midnight.
		/// </summary>
		private DateTime Floor(DateTime value, TimeSpan step)
		{
			if (step.Milliseconds != 0)
				throw new ArgumentException("Step value should have no milliseconds");
			int stepSec = (int) Math.Floor(step.TotalSeconds);
			int valueSec = value.Second + 60 * value.Minute + 3600 * value.Hour;
			int adjusted = ((int) Math.Floor(valueSec/((float) stepSec)))*stepSec;
			return new DateTime(value.Year, value.Month, value.Day)
			+ TimeSpan.FromSeconds(adjusted);
		}

		
		/// <summary>
		/// Works like Floor but rounds up, so a time past the day's last boundary moves to the next
		/// midnight. For example, 23:30 with a 3600-second step gives 86400 seconds, the following
		/// day 00:00. A time already on a boundary is unchanged.
		/// </summary>
		private DateTime Ceiling(DateTime value, TimeSpan step)
		{
			if (step.Milliseconds != 0)
				throw new ArgumentException("Step value should have no milliseconds");
			int stepSec = (int) Math.Floor(step.TotalSeconds);
			int valueSec = value.Second + 60 * value.Minute + 3600 * value.Hour;
			int adjusted = ((int) Math.Ceiling(valueSec/((float) stepSec)))*stepSec;
			return new DateTime(value.Year, value.Month, value.Day)
			+ TimeSpan.FromSeconds(adjusted);
		}

		public static DateTime ParseDateTimeWithSuffix(string dateString) 
		{
			// Only the first 19 characters, a date and time down to seconds, are parsed, so any
			// trailing suffix is ignored. A shorter string throws ArgumentOutOfRangeException, and
			// parsing follows the current culture.
			return DateTime.Parse(dateString.Substring(0, 19));
		}

		private string GetAttribute(XmlNode node, string name) 
		{
			XmlAttribute a = node.Attributes[name];
			if ( a==null )
				return "";
			return a.Value;				
		}

		int IComplexSelector.Levels 
		{
			get { 
				// Reported as 3, while ValuesAtLevel also answers level 3 with the chosen
				// description and Find returns four entries.
				return 3;
			}
		}
		
		object[] IComplexSelector.Find(object value)
		{
			// Builds the selection path for a description: the parameter (its description text as
			// display), the vertical-coordinate entry of the same name, the level and the
			// description itself. If the name's list has no matching vertical coordinate,
			// List.Find puts null at index 1.
			EsseParameterDescription parameter = value as EsseParameterDescription;
			object[] result = new object[4];
			result[0] = new Parameter(parameter.Name, parameter.Description);
			List<EsseParameterVerticalCoord> verticalParameters = parameters[parameter.Name];
			EsseParameterVerticalCoord vp = verticalParameters.Find(item => item.VerticalCoord.Name == parameter.VerticalCoord.Name);
			result[1] = vp;
			result[2] = parameter.Level;
			result[3] = parameter;
			
			return result;
		}
		
		int IComplexSelector.GetNumberOfValuesAtLevel(int level, object[] values)
		{
			// Counts follow the same path as ValuesAtLevel: distinct parameter names, then the
			// vertical coordinates of the chosen name, then the levels of the chosen entry. Any
			// deeper level counts one value.
			if ( level == 0 ) {
				return hashNameDisplay.Count;
			} else if ( level == 1 ) {
				if (values.Length < 1)
					throw new ArgumentException("Enumeration of esse parameters: wrong arguments");
				List<EsseParameterVerticalCoord> verticalParameters = parameters[((Parameter)values[0]).Name];
				return verticalParameters.Count;								
			} else if (level == 2) {
				if (values.Length < 2)
					throw new ArgumentException("Enumeration of esse parameters: wrong arguments");
				EsseParameterVerticalCoord verticalParameter = values[1] as EsseParameterVerticalCoord;
				if (verticalParameter == null)
					throw new ArgumentException("Enumeration of esse parameters: wrong arguments");
				return verticalParameter.LevelCount;
			}	else {
				return 1;
			}
		}
		
		/// <summary>
		/// Being an iterator, none of these checks or lookups run until the result is first
		/// enumerated. values[0] must be a Parameter, values[1] a vertical-coordinate entry and
		/// values[2] a boxed int, as the earlier levels yield them.
		/// </summary>
		IEnumerable IComplexSelector.ValuesAtLevel(int level, object[] values)
		{
			if ( level == 0 ) {
				List<string> keys = new List<string>(hashNameDisplay.Keys);
				// Names are ordered by their display text, not by the key.
				keys.Sort(CompareByDisplayName);

				foreach (string parameterKey in keys) {
					yield return new Parameter(parameterKey, hashNameDisplay[parameterKey]);
				}
			} else if ( level == 1 ) {
				
				// Get the list of parameters descriptions with specified name (parameter name)
				if (values.Length < 1)
					throw new ArgumentException("Enumeration of esse parameters: wrong arguments");
				List<EsseParameterVerticalCoord> verticalParameters = parameters[((Parameter)values[0]).Name];
				foreach (EsseParameterVerticalCoord esseVParameter in verticalParameters) {
					yield return esseVParameter;
				}
				
			} else if (level == 2) {
				
				// Get the list of levels
				if (values.Length < 2)
					throw new ArgumentException("Enumeration of esse parameters: wrong arguments");
				EsseParameterVerticalCoord verticalParameter = values[1] as EsseParameterVerticalCoord;
				if (verticalParameter == null)
					throw new ArgumentException("Enumeration of esse parameters: wrong arguments");
				foreach(int esseLevel in verticalParameter.Levels()) {
					yield return esseLevel;
				}
					
			} else if (level == 3) {
				
				// Get the parameter description at the selected level
				if (values.Length < 3)
					throw new ArgumentException("Enumeration of esse parameters: wrong arguments");
				EsseParameterVerticalCoord verticalParameter = values[1] as EsseParameterVerticalCoord;
									
				// Yields the description for the chosen level; levels above 3 yield nothing.
				yield return verticalParameter[(int) values[2]];					
			} 
		}
		
		
		/// <summary>
		/// Comparion of parameters by display name 
		/// </summary>
		private int CompareByDisplayName(string a, string b)
		{
			// This overload of string.Compare is culture-sensitive.
			return string.Compare(hashNameDisplay[a], hashNameDisplay[b]);
		}
	}
}
