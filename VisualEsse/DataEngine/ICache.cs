using System;
using System.IO;

namespace VisualEsse.DataEngine
{
	/// <summary>
	/// Files kept in a folder under keys, evicted least recently used first.
	/// </summary>
	public interface ICache : IDisposable
	{
		string Folder { get; }
		Stream CreateFile(CacheKey key, FileAccess access);
		Stream OpenFile(CacheKey key, FileAccess access);
		Stream OpenOrCreateFile(CacheKey key, FileAccess access);
		void UpdateFile(CacheKey key, long newLength);
		void CompressCache();
		string GetFileName(CacheKey key, bool updateTime);
	}
}
