/*
 * Identifies an atmospheric parameter by name and level. Its text form is "name-level", which the
 * string constructor parses back. A level of 0 means the surface, and any other level means a
 * pressure level.
 */
using System;

namespace VisualEsse
{
	public struct EsseParameter
	{
		public EsseParameter(string name, int level)
		{
			this.name = name;
			this.level = level;
		}
		
		public EsseParameter(string s)
		{
			// Splits at the first '-', so "T-500" gives name T and level 500; if there is no '-',
			// Substring throws.
			int pivot = s.IndexOf('-');
			name = s.Substring(0, pivot);
			level = int.Parse(s.Substring(pivot + 1));
		}
		
		string name;
		public string Name
		{
			get { return name; }
		}
		
		public string FullName
		{
			get
			{
				if (level == 0) return name + ".surface";
				else return name + ".pressure_level";
			}
		}
		
		int level;
		public int Level
		{
			get { return level; }
		}
		
		public override string ToString()
		{
			return string.Format("{0}-{1}", name, level);
		}
		
		/// <summary>
		/// Equality and the hash both use only name and level.
		/// </summary>
		public override bool Equals (object obj)
		{
			if (obj is EsseParameter)
			{
				EsseParameter p = (EsseParameter) obj;
				return this == p;
			}
			return false;
		}
		
		public override int GetHashCode ()
		{
			return name.GetHashCode() ^ level.GetHashCode();
		}
		
		public static bool operator == (EsseParameter p1, EsseParameter p2)
		{
			return p1.name == p2.name && p1.level == p2.level;
		}
		
		public static bool operator != (EsseParameter p1, EsseParameter p2)
		{
			return p1.name != p2.name  || !(p1.level == p2.level);
		}
	}
}
