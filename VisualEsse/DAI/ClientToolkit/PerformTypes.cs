/*
 * Perform documents that DataServiceResource.Perform serialises and sends to the data service.
 * A document lists activities; each names its output, and a later activity reads that output
 * by name:
 *
 * <perform xmlns="http://ogsadai.org.uk/namespaces/2005/10/types">
 *   <getCdmData name="DataToXml">
 *     <output name="XmlData"/>
 *     <value name="source">ncep25g</value>
 *     <range name="lat" from="-90" to="87.5" step=""/> ...
 *   </getCdmData>
 *   <gzipCompression name="gzip">
 *     <input from="XmlData"/><output name="XmlDataCompressed"/><settings checksum="adler32"/>
 *   </gzipCompression>
 * </perform>
 *
 * getMetaData has the same shape as getCdmData, with output and value elements only.
 *
 * The SOAP perform reply carries, inside its result element, the response document that
 * Perform returns:
 *
 * <t:response xmlns:t="http://ogsadai.org.uk/namespaces/2005/10/types">
 *   <t:request status="COMPLETED"/>
 *   <t:result name="XmlDataCompressed" status="COMPLETED">base64 of the gzipped netcdf markup</t:result>
 * </t:response>
 *
 * For getMetaData the result named by its output holds the Regime document in a CDATA section.
 */
using System.Xml.Serialization;

namespace DAI.ClientToolkit
{
	[XmlRoot("perform", Namespace = Namespaces.Types)]
	public class PerformType
	{
		[XmlElement("documentation")]
		public string Documentation;

		[XmlElement("session")]
		public string Session;

		[XmlElement("getMetaData", typeof(GetMetaDataActivityType))]
		[XmlElement("getCdmData", typeof(GetCdmDataActivityType))]
		[XmlElement("gzipCompression", typeof(GZIPCompressionType))]
		public object[] Items;

		public PerformType()
		{
		}

		public PerformType(string documentation, string session, object[] items)
		{
			Documentation = documentation;
			Session = session;
			Items = items;
		}
	}

	public class ActivityType
	{
		[XmlAttribute("name")]
		public string Name;
	}

	public class ActivityInputType
	{
		[XmlAttribute("from")]
		public string From;
	}

	public class ActivityOutputType
	{
		[XmlAttribute("name")]
		public string Name;
	}

	/// <summary>
	/// Reads the metadata document of a data source.
	/// </summary>
	public class GetMetaDataActivityType : ActivityType
	{
		[XmlElement("output", typeof(GetMetaDataActivityTypeOutput))]
		[XmlElement("value", typeof(GetMetaDataActivityTypeValue))]
		public object[] Items;

		public GetMetaDataActivityType()
		{
		}

		public GetMetaDataActivityType(string name, object[] items)
		{
			Name = name;
			Items = items;
		}
	}

	public class GetMetaDataActivityTypeOutput : ActivityOutputType
	{
		public GetMetaDataActivityTypeOutput()
		{
		}

		public GetMetaDataActivityTypeOutput(string name)
		{
			Name = name;
		}
	}

	public class GetMetaDataActivityTypeValue
	{
		[XmlAttribute("name")]
		public string Name;

		[XmlText]
		public string Value;

		public GetMetaDataActivityTypeValue()
		{
		}

		public GetMetaDataActivityTypeValue(string name, string value)
		{
			Name = name;
			Value = value;
		}
	}

	/// <summary>
	/// Reads a subset of a parameter as a netCDF markup document.
	/// </summary>
	public class GetCdmDataActivityType : ActivityType
	{
		[XmlElement("output", typeof(GetCdmDataActivityTypeOutput))]
		[XmlElement("value", typeof(GetCdmDataActivityTypeValue))]
		[XmlElement("range", typeof(GetCdmDataActivityTypeRange))]
		public object[] Items;

		public GetCdmDataActivityType()
		{
		}

		public GetCdmDataActivityType(string name, object[] items)
		{
			Name = name;
			Items = items;
		}
	}

	public class GetCdmDataActivityTypeOutput : ActivityOutputType
	{
		public GetCdmDataActivityTypeOutput()
		{
		}

		public GetCdmDataActivityTypeOutput(string name)
		{
			Name = name;
		}
	}

	public class GetCdmDataActivityTypeValue : GetMetaDataActivityTypeValue
	{
		public GetCdmDataActivityTypeValue()
		{
		}

		public GetCdmDataActivityTypeValue(string name, string value) : base(name, value)
		{
		}
	}

	/// <summary>
	/// Range of a coordinate, both ends included; an empty step takes every value.
	/// </summary>
	public class GetCdmDataActivityTypeRange
	{
		[XmlAttribute("name")]
		public string Name;

		[XmlAttribute("from")]
		public string From;

		[XmlAttribute("to")]
		public string To;

		[XmlAttribute("step")]
		public string Step;

		public GetCdmDataActivityTypeRange()
		{
		}

		public GetCdmDataActivityTypeRange(string name, string from, string to, string step)
		{
			Name = name;
			From = from;
			To = to;
			Step = step;
		}
	}

	public enum GZIPCompressionTypeSettingsChecksum { adler32 }

	public class GZIPCompressionTypeSettings
	{
		[XmlAttribute("checksum")]
		public GZIPCompressionTypeSettingsChecksum Checksum;
	}

	/// <summary>
	/// Compresses the output of another activity with gzip; the result is sent as base64 text.
	/// </summary>
	public class GZIPCompressionType : ActivityType
	{
		[XmlElement("input")]
		public ActivityInputType Input;

		[XmlElement("output")]
		public ActivityOutputType Output;

		[XmlElement("settings")]
		public GZIPCompressionTypeSettings Settings;

		public GZIPCompressionType()
		{
		}

		public GZIPCompressionType(string name, string from, string output, GZIPCompressionTypeSettingsChecksum checksum)
		{
			Name = name;
			Input = new ActivityInputType { From = from };
			Output = new ActivityOutputType { Name = output };
			Settings = new GZIPCompressionTypeSettings { Checksum = checksum };
		}
	}

	// Activities that XSLTransformTypes.cs names and no request builds.
	public class BlockAggregatorType : ActivityType { }
	public class DataStoreType : ActivityType { }
	public class DeliverFromGDTType : ActivityType { }
	public class DeliverFromURLType : ActivityType { }
	public class DeliverToGDTType : ActivityType { }
	public class DeliverToSMTPType : ActivityType { }
	public class DeliverToStreamType : ActivityType { }
	public class DeliverToURLType : ActivityType { }
	public class DemoExternalInputType : ActivityType { }
	public class FuzzyActivityType : ActivityType { }
	public class GetNetCDFDataActivityType : ActivityType { }
	public class GetXmlDataActivityType : ActivityType { }
	public class InputStreamType : ActivityType { }
	public class NotificationType : ActivityType { }
	public class OutputStreamType : ActivityType { }
	public class StringTokenizerType : ActivityType { }
	public class XSLTransformType : ActivityType { }
	public class ZIPArchiveType : ActivityType { }
}
