/*
 * Maps cache keys to randomly named files in one folder, tracking each file's size and access
 * time, and persists that index as cache.xml. GetSingleInstance shares one process-wide instance,
 * and the constructor reloads the index and evicts entries if the total already exceeds maxSize.
 * CreateFile, OpenFile and OpenOrCreateFile hand out CacheStream objects, while UpdateFile records
 * a new length and evicts the least recently accessed files once the total passes the limit. Every
 * index change happens under a lock on the files dictionary, and Dispose writes the index back.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using System.Diagnostics;

namespace VisualEsse.DataEngine
{
    public class XmlBasedCache : ICache, IDisposable
    {
        /// <summary>
        /// folder holds cache.xml and every cached file; currSize is the sum of CacheFile.Size over
        /// all entries, kept current by LoadXml, UpdateFile and CompressCache.
        /// </summary>
        protected string folder;
        protected long maxSize;
        protected long currSize;

        private static XmlBasedCache instance = null;

        /// <summary>
        /// Returns the first instance ever created; later calls ignore their folder and maxSize
        /// arguments.
        /// </summary>
        public static XmlBasedCache GetSingleInstance(string folder, int maxSize)
        {
            if (instance == null)
            {
                instance = new XmlBasedCache(folder, maxSize);
            }
            return instance;
        }

        public string Folder { get { return folder; } }
        protected Dictionary<CacheKey, CacheFile> files = new Dictionary<CacheKey, CacheFile>();
        private bool disposed = false;

        public XmlBasedCache(string folder, int maxSize)
        {
            this.folder = folder;
            this.maxSize = maxSize;
            if (!Directory.Exists(folder))
                Directory.CreateDirectory(folder);
            if (!File.Exists(folder + "\\cache.xml"))
                currSize = 0L;
            else
            {
                // On a load error the size restarts at zero, while entries read before the error
                // stay in files.
                try
                {
                    LoadXml(folder + "\\cache.xml");
                }
                catch
                {
                    currSize = 0;
                }
            }

        }

        public void StoreXml()
        {
            StoreXml(folder + "\\cache.xml");
        }

        /// <summary>
        /// Each file element holds a serialized CacheKey followed by a CacheFile; ReadToDescendant
        /// puts the reader on the key so the two serializers read in turn. A duplicate key makes
        /// Add throw, and the constructor catches that.
        /// </summary>
        protected void LoadXml(string path)
        {
            XmlSerializer keySerializer = new XmlSerializer(typeof(CacheKey));
            XmlSerializer fileSerializer = new XmlSerializer(typeof(CacheFile));
            XmlTextReader reader = new XmlTextReader(new StreamReader(path));
            reader.XmlResolver = null;
            while (reader.ReadToFollowing("file"))
            {
                reader.ReadToDescendant("CacheKey");
                CacheKey k = (CacheKey)keySerializer.Deserialize(reader);
                CacheFile v = (CacheFile)fileSerializer.Deserialize(reader);
                files.Add(k, v);
                currSize += v.Size;
            }
            if (currSize > maxSize)
                CompressCache();
            reader.Close();

        }

        /// <summary>
        /// Writes file elements in the shape LoadXml expects, replacing any existing index file.
        /// </summary>
        protected void StoreXml(string path)
        {
            XmlSerializer keySerializer = new XmlSerializer(typeof(CacheKey));
            XmlSerializer fileSerializer = new XmlSerializer(typeof(CacheFile));
            XmlTextWriter writer = new XmlTextWriter(path, Encoding.Default);
            writer.Formatting = Formatting.Indented;
            writer.WriteStartDocument();
            writer.WriteStartElement("cache");
            foreach (KeyValuePair<CacheKey, CacheFile> pair in files)
            {
                writer.WriteStartElement("file");
                keySerializer.Serialize(writer, pair.Key);
                fileSerializer.Serialize(writer, pair.Value);
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
            writer.Close();

        }

        #region ICache Members
        /// <summary>
        /// An existing key keeps its file name and reopens that file truncated; a new key gets a
        /// fresh random name and is registered before its stream is created.
        /// </summary>
        public Stream CreateFile(CacheKey key, FileAccess access)
        {
            String fileName;
            lock (files)
            {
                try
                {
                    if (files.ContainsKey(key))
                    {
                        return new CacheStream(this, key, FileMode.Truncate, access);
                    }
                }
                catch
                {
                }
                fileName = GetRandomFileName();
                files.Add(key, new CacheFile(fileName));
                return new CacheStream(this, key, FileMode.Create, access);
            }
        }

        /// <summary>
        /// Returns null for an unknown key, and also when the stream cannot be opened, in which
        /// case the entry is dropped from the index.
        /// </summary>
        public Stream OpenFile(CacheKey key, FileAccess access)
        {

            lock (files)
            {
                if (!files.ContainsKey(key))
                    return null;
                try
                {
                    return new CacheStream(this, key, FileMode.Open, access);
                }
                catch
                {
                    File.Delete(GetFullPath(files[key].Name));
                    files.Remove(key);
                }
                return null;
            }
        }

        /// <summary>
        /// Prefers existing content and falls back to a new empty file.
        /// </summary>
        public Stream OpenOrCreateFile(CacheKey key, FileAccess access)
        {
            Stream fs = OpenFile(key,access);
            if (fs != null)
                return fs;
            else
                return CreateFile(key, access);
        }


        /// <summary>
        /// Swaps the entry's old size for newLength in currSize and refreshes its access time, e.g.
        /// currSize 900, old size 100, new 300 gives 1100, which with maxSize 1000 starts eviction.
        /// An unknown key throws ArgumentException.
        /// </summary>
        public void UpdateFile(CacheKey key, long newLength)
        {
            CacheFile cacheFile;
            lock (files)
            {
                cacheFile = GetCacheFile(key, true);
                currSize -= cacheFile.Size;
                cacheFile.Size = newLength;
                currSize += newLength;
                if (currSize > maxSize)
                    CompressCache();
            }
        }

        /// <summary>
        /// Each pass scans every entry for the oldest AccessTime and deletes that file, stopping
        /// once currSize is within maxSize or after as many passes as there were entries; a failed
        /// delete leaves the entry and its size in place.
        /// </summary>
        public void CompressCache()
        {
            lock (files)
            {
                Trace("Compressing cache from {0} bytes to {1}...", currSize, maxSize);
                int count = files.Count;
                for (int i = 0; currSize > maxSize && i < count; i++)
                {
                    // The default pair has a null Value, which marks that no candidate has been
                    // chosen yet.
                    KeyValuePair<CacheKey, CacheFile> item = default(KeyValuePair<CacheKey, CacheFile>);
                    foreach (KeyValuePair<CacheKey, CacheFile> pair in files)
                        if (item.Value == null || item.Value.AccessTime > pair.Value.AccessTime)
                            item = pair;
                    if (item.Value == null)
                        break;
                    Trace("Removing entry {0}, access time = {1}, size = {2}", item.Value.Name, item.Value.AccessTime, item.Value.Size);
                    try
                    {
                        File.Delete(GetFullPath(item.Value.Name));
                        currSize -= item.Value.Size;
                        files.Remove(item.Key);
                    }
                    catch
                    {
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// Draws again until no file of that name exists in the folder.
        /// </summary>
        public String GetRandomFileName()
        {
            string fileName = Path.GetRandomFileName();
            while (File.Exists(folder + "\\" + fileName))
                fileName = Path.GetRandomFileName();
            return fileName;
        }

        public String GetFullPath(String name)
        {
            return folder + "\\" + name;
        }

        public String GetFileName(CacheKey key, bool updateTime)
        {
            return GetFullPath(GetCacheFile(key, true).Name);
        }

        /// <summary>
        /// Throws instead of returning null for an unknown key; the lock is re-entrant, so callers
        /// already holding it proceed.
        /// </summary>
        protected CacheFile GetCacheFile(CacheKey key, bool updateTime)
        {
            lock (files)
            {
                if (files.ContainsKey(key))
                {
                    CacheFile file = files[key];
                    if (updateTime)
                        file.UpdateAccessTime();
                    return file;
                }
                else
                    throw new ArgumentException("Cache doesn't contains the key");
            }
        }

        #region Trace
        protected void Trace(String fmt, params object[] args)
        {
            System.Diagnostics.Trace.WriteLine(String.Format(fmt, args), "Cache");
        }
        #endregion

        /// <summary>
        /// Writes the index once and leaves the cached files on disk; later calls do nothing.
        /// </summary>
        public void Dispose()
        {
            if (disposed)
                return;
            disposed = true;
            StoreXml();
        }

    }// end class XmlBasedCache
} // end namespace VisualEsse.DataEngine
