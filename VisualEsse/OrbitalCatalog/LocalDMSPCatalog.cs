/*
 * Keeps a folder of DMSP image files ending in ".dods" or ".dods.gzip" and lets callers look up,
 * test for and delete them by name, or list them. Find is the core step that Contains and Delete
 * build on. It maps a bare or extended name to a full path inside the folder. GetCompleteList
 * scans the folder itself and wraps each large enough file in a DMSPImageDescription.
 */
using System;
using System.Collections.Generic;
using System.IO;
using VisualEsse.DataEngine;
using VisualEsse.DataEngine.Types;
using WorldWind;

namespace VisualEsse.OrbitalCatalog
{
    public class LocalDMSPCatalog : IOrbitalCatalog
    {
        /// <summary>
        /// Root folder for all lookups. The constructor creates it, but Find and GetCompleteList
        /// still throw if it has since been removed.
        /// </summary>
        private string folder;
        /// <summary>
        /// Recognized extensions in the order they are tried, so ".dods" wins over ".dods.gzip"
        /// when both files exist.
        /// </summary>
        private string[] patterns = { ".dods", ".dods.gzip" };

        public LocalDMSPCatalog(string folder)
        {
            this.folder = folder;
            if (!Directory.Exists(folder))
            {
                Directory.CreateDirectory(folder);
            }
        }

        public string Folder
        {
            get { return folder; }
        }

        /// <summary>
        /// Throws rather than returning false when Find resolves no file for the name.
        /// </summary>
        public void Delete(string name)
        {
            string FullPath = Find(name);
            if (FullPath == null)
            {
                throw new Exception("The DMSP with specified name is not found");
            }
            File.Delete(FullPath);
        }


        public bool Contains(string name)
        {
            return (Find(name) != null);
        }

        /// <summary>
        /// Returns the full path of the matching file, or null if none exists. Names containing a
        /// forward or back slash are rejected, which keeps every result directly inside the folder.
        /// </summary>
        public string Find(string name)
        {
            if (name.IndexOfAny(new char[] { '/', '\\' }) >= 0)
            {
                throw new Exception("Name of DMSP is incorrect");
            }

            DirectoryInfo f = new DirectoryInfo(folder);
            if (!f.Exists)
            {
                throw new Exception("Folder with DMSP images is not found");
            }

            string extname = System.IO.Path.GetExtension(name).ToLower();
            string path = "";
            if (extname != null)
            {
                // If the name already ends with a known extension, compared case-insensitively,
                // the file is taken as named. For example, "x.DODS" is matched against the ".dods"
                // entry.
                foreach(string ext in patterns)
                {
                    path = Path.Combine(folder,name);
                    if (name.ToLower().EndsWith(ext) && File.Exists(path))
                    {
                        return path;
                    }
                }
            }

            // Otherwise each extension is appended in turn. For example, "f13" tries "f13.dods"
            // and then "f13.dods.gzip", returning the first one that exists.
            foreach (string ext in patterns)
            {
                string new_name = name + ext;
                path = Path.Combine(folder, new_name);
                if (File.Exists(path))
                {
                    return path;
                }
            }

            return null;
        }

        /// <summary>
        /// Lists only the top level of the folder, one pattern after another, so results are
        /// grouped by extension rather than sorted.
        /// </summary>
        public IList<IGeoMappedImageDescription> GetCompleteList()
        {
            DirectoryInfo f = new DirectoryInfo(folder);
            if (!f.Exists)
            {
                throw new Exception("Folder with DMSP images is not found");
            }

            List<IGeoMappedImageDescription> retList = new List<IGeoMappedImageDescription>();
            
            foreach (string ext in patterns)
            {
                var files = f.GetFiles("*" + ext, SearchOption.TopDirectoryOnly);
                foreach (var file in files)
                {
                    // Files of 1 MiB or less (1 << 20 = 1,048,576 bytes) are left out of the list,
                    // though Find still resolves them.
                    if( file.Length > (1 << 20)){
                        DMSPImageDescription d = new DMSPImageDescription(file.FullName);
                        retList.Add(d);
                    }
                }
            }

            return retList;
        }

        public IList<IGeoMappedImageDescription> Select(GeoPoint location, TimeInterval interval)
        {
            throw new Exception("The method or operation is not implemented.");
        }       
    }
}
