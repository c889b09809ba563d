/*
 * Supplies grid data sources for a remote data service, together with a disk cache and a metadata
 * provider built for the same service URL and data source. CreateDataSource picks the source class
 * from the parameter's dimension and the resource name. Dispose releases the cache after the base
 * class.
 */
using System;

namespace VisualEsse.DataEngine
{
    public class EsseWebServiceDataProvider : DataProvider
    {

        private ICache cache;
        private string dataServiceUrl;
        private string resourceName;
        private string dataSource;

        /// <summary>
        /// Takes the service URL and data source from application settings and uses the resource
        /// name EsseResource.
        /// </summary>
        public EsseWebServiceDataProvider(string homeDirectory)
            : this(homeDirectory, Properties.Settings.Default.DataServiceUrl, "EsseResource",
                    Properties.Settings.Default.DataSource)
        {
        }
        public EsseWebServiceDataProvider(string homeDirectory, string dataServiceUrl, string resource, string dataSource)
            : base(homeDirectory, false)
        {
            this.metadataProvider = EsseMetadataProvider.CreateEsseMetadataProvider(homeDirectory, dataServiceUrl, dataSource);

            // With no home directory the cache folder is the relative path Cache, resolved against
            // the process's current directory.
            string cacheHome = homeDirectory == null ? "Cache" : System.IO.Path.Combine(homeDirectory, "Cache");
            cache = new EsseParametersCache(cacheHome, 1024 * 1024 * 200);

            this.dataServiceUrl = dataServiceUrl;
            this.resourceName = resource;
            this.dataSource = dataSource;
        }
        public string DataServiceUrl
        {
            get
            {
                return dataServiceUrl;
            }
        }
        public string ResourceName
        {
            get
            {
                return resourceName;
            }
        }
        public string DataSourceString
        {
            get
            {
                return dataSource;
            }
        }
        public ICache Cache
        {
            get
            {
                return cache;
            }
        }

        public override IGrid2dDataSource CreateDataSource(EsseParameterDescription parameter, DateTime when)
        {
            // Dimension 1 is a plain parameter, served by CDMDataSource only when the resource
            // name is exactly EsseCdmResource, and dimension 2 gets a vector source. Any other
            // dimension shows a message box and returns null, so callers must handle a null
            // source.
            if (parameter.Dimension == 1)
            {
                    if (ResourceName == "EsseCdmResource")
                        return new CDMDataSource(this, parameter, GridMin, GridMax, when);
                    else
                        return new EsseWebServiceDataSource(this, parameter, GridMin, GridMax, when);
            }

            else
                if (parameter.Dimension == 2)
                {
                    return new VirtualParameterVector2dDataSource(this, parameter, GridMin, GridMax, when);
                }
                else
                {
                    System.Windows.Forms.MessageBox.Show("Virtual parameter with dimension greater than 2 are not supported");
                    return null;
                }


        }

        public override void Dispose()
        {
            base.Dispose();
            if (cache != null)
                cache.Dispose();
        }

    }



}
