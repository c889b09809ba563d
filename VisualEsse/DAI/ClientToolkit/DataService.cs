/*
 * Connects to a data service at a URL and asks it once, in the constructor, for its version and
 * its resource names. Each name starts with a null placeholder. DataServiceResource(name) builds
 * that resource's stub on first request and caches it in the same dictionary, so later calls for
 * that name return the same instance. Names the service did not list throw ArgumentException.
 */
using System;
using System.Collections.Generic;

namespace DAI.ClientToolkit
{
    public class DataService
    {
        private DataServiceStub _ds;
        private string _version;
        /// <summary>
        /// Keys are the names returned by listResources; a null value means that resource's stub
        /// has not been built yet.
        /// </summary>
        private Dictionary<string, DataServiceResource> _dsr;
        
        public DataService(string Url)
        {
            _ds = new DataServiceStub(Url);
            _ds.Url = Url;
            // get the version & resource list
            _version = _ds.getVersion();
            string[] resList = _ds.listResources(null);
            _dsr = new Dictionary<string, DataServiceResource>(resList.Length);
            // Dictionary.Add throws if listResources returns the same name twice.
            foreach (string r in resList)
                _dsr.Add(r, null); // to be set later, when the resource is first requested
        }

        public string Version
        {
            get { return _version; }
        }

        public string[] Resources
        {
            get {
                // Returns a copy of the names, so callers cannot change the cached set.
                string[] ret = new string[_dsr.Count];
                _dsr.Keys.CopyTo(ret,0);
                return ret;
            }
        }

        public bool HasResource(string r)
        {
            return _dsr.ContainsKey(r);
        }

        public DataServiceResource DataServiceResource(string name)
        {
            DataServiceResource ret;
            if (_dsr.TryGetValue(name, out ret))
            {
                if (ret == null)
                {
                    // The name is appended straight after "/DAI" with no separator, so the name
                    // "Temp" gives the service URL followed by "/DAITemp".
                    DataServiceStub ds = new DataServiceStub(_ds.Url + "/DAI" + name);
                    ret = new DataServiceResource(ds);
                    _dsr[name] = ret;
                }
            }
            else
            {
                throw new ArgumentException("No such DataServiceResource");
            }

            return ret;
        }

        public string Url { get { return _ds.Url; } }
    }
}
