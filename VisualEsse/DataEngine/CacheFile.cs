/*
 * Records one cached file's name, size and last access time, and serialises them to XML under the
 * element names given on each property.
 */
using System;
using System.Xml.Serialization;

namespace VisualEsse.DataEngine
{
	public class CacheFile
	{
		protected string name;
		protected DateTime time;
		protected long size;

		public CacheFile ()
		{
		}

		/// <summary>
		/// Size starts at zero and the access time at creation; XmlSerializer needs the
		/// parameterless constructor.
		/// </summary>
		public CacheFile (string name)
		{
			this.name = name;
			this.size = 0;
			this.time = DateTime.Now;
		}
		
		[XmlElement(ElementName="name")]
		public string Name 
		{
			get { return name; }
			set { name = value; }
		}
		
		[XmlElement(ElementName="accessTime")]
		public DateTime AccessTime 
		{
			get { return time; }
			set { time = value; }
		}
		
		[XmlElement(ElementName="size")]
		public long Size
		{		
			get { return size; }
			set { size = value; }
		}
		
		public void UpdateAccessTime()
		{
			time = DateTime.Now;
		}
	}
}
