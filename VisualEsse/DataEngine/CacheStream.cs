using System;
using System.IO;

namespace VisualEsse.DataEngine
{
	public class CacheKey
	{
		protected object[] keys;

		public CacheKey()
		{
		}

		public CacheKey(params object[] ks)
		{
			keys = (object[])ks.Clone();
		}

		[System.Xml.Serialization.XmlElement(ElementName = "key")]
		public object[] Keys
		{
			get { return keys; }
			set { keys = (object[])value.Clone(); }
		}

		public override int GetHashCode()
		{
			int hash = 0;
			
			if (keys != null)
				foreach (object key in keys)
					hash ^= key.GetHashCode();

			return hash;
		}

		public override bool Equals(object obj)
		{
			if (obj is CacheKey)
			{
				CacheKey ckey = (CacheKey)obj;

				// ak jeden kluc je null, oba musia byt null
				if (keys == null)
					return (ckey.keys == null);
				else if (ckey.keys == null)
					return false;

				// ak sa nerovna velkost, kluce sa nerovnaju
				if (keys.Length != ckey.keys.Length)
					return false;

				// porovaname pole kluecov
				for (int i = 0; i < keys.Length; i++)
					if (!keys[i].Equals(ckey.keys[i]))
						return false;

				return true;
			}
			else
				return false;
		}
	}

	public class CacheStream : FileStream
	{
		protected ICache cache;
		protected CacheKey key;

		public CacheStream(ICache cache, CacheKey key, FileMode mode, FileAccess access)
			: base(cache.GetFileName(key, true), mode, access)
		{
			this.cache = cache;
			this.key = key;
		}

		public override void Close()
		{
			// Closing a second time (an explicit Close, then Dispose) has nothing left to record.
			if (cache != null)
			{
				cache.UpdateFile(key, this.Length);
				cache = null;
			}

			base.Close();
		}
	}
}
