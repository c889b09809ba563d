/*
 * Stores palette descriptions keyed by a provider type, an algorithm type and a parameter,
 * flattening the three into one string key for a dictionary.
 */
using System;
using System.Collections.Generic;

namespace VisualEsse.DataEngine
{
    public class PaletteHash
    {
        // each key in the hash presents the provider, algorithm and parameter types
        // I know it's late to use structures with Equals in .Net, but I don't want to waste
        // time on this for now, so just convert everything to a string and user as unique key.

        protected Dictionary<string, PaletteDescription> hash;
        
        public PaletteHash()
        {
            hash = new Dictionary<string,PaletteDescription>();
        }

        public void Add(Type providerType, Type algorithmType, EsseParameterDescription parameter, PaletteDescription palette)
        {
            string hashStr = GetHashString(providerType, algorithmType, parameter);
            // Dictionary.Add throws ArgumentException when the key already exists, whereas the
            // indexer's setter replaces the entry.
            hash.Add(hashStr, palette);
        }

        public bool Contains(Type providerType, Type algorithmType, EsseParameterDescription parameter)
        {
            string hashStr = GetHashString(providerType, algorithmType, parameter);
            return hash.ContainsKey(hashStr);
        }

        public PaletteDescription this[Type providerType, Type algorithmType, EsseParameterDescription parameter]
        {
            get
            {
                string hashStr = GetHashString(providerType, algorithmType, parameter);
                // Getting a missing key throws KeyNotFoundException, so call Contains first when
                // the entry may be absent.
                return hash[hashStr];
            }
            set
            {
                string hashStr = GetHashString(providerType, algorithmType, parameter);
                hash[hashStr] = value;
            }
        }
        public bool Remove(Type providerType, Type algorithmType, EsseParameterDescription parameter)
        {
            string hashStr = GetHashString(providerType, algorithmType, parameter);
            return hash.Remove(hashStr);
        }

        public void Clear()
        {
            hash.Clear();
        }

        protected string GetHashString(Type providerType, Type algorithmType, EsseParameterDescription parameter)
        {
            return String.Format("\"{0}\",\"{1}\",\"{2}\"", providerType, algorithmType, parameter);
        }
    }
}
