using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using VisualEsse.DataEngine;
using VisualEsse.DataEngine.Types;
using Xunit;

namespace Tests.DataEngine
{
    /// <summary>
    /// The data service answered by a listener on this machine: metadata from metadata.xml, and
    /// fields of value 1000 * lon index + lat index as gzip + base64 netCDF markup.
    /// </summary>
    public class ServiceTests : IDisposable
    {
        HttpListener listener = new HttpListener();
        string url;
        int fieldRequests;

        public ServiceTests()
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            url = "http://127.0.0.1:" + port + "/dai";
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            listener.Close();
        }

        void Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext c;
                try { c = listener.GetContext(); } catch { return; }
                string body = new StreamReader(c.Request.InputStream).ReadToEnd(), action = c.Request.Headers["SOAPAction"];
                string ns = "http://ogsadai.org.uk/namespaces/2005/10/service/types", reply;
                if (action.Contains("#getVersion"))
                    reply = "<getVersionResponse xmlns='" + ns + "'><version>4</version></getVersionResponse>";
                else if (action.Contains("#listResources"))
                    reply = "<listResourcesResponse xmlns='" + ns + "'><resource>EsseResource</resource></listResourcesResponse>";
                else
                    reply = "<performResponse xmlns='http://ogsadai.org.uk/namespaces/2005/10/service/perform/types'><result><t:response xmlns:t='http://ogsadai.org.uk/namespaces/2005/10/types'>"
                        + "<t:request status='COMPLETED'/>" + Perform(body) + "</t:response></result></performResponse>";
                byte[] bytes = Encoding.UTF8.GetBytes("<?xml version='1.0' encoding='utf-8'?><soap:Envelope xmlns:soap='http://schemas.xmlsoap.org/soap/envelope/'><soap:Body>"
                    + reply + "</soap:Body></soap:Envelope>");
                c.Response.ContentType = "text/xml; charset=utf-8";
                c.Response.OutputStream.Write(bytes, 0, bytes.Length);
                c.Response.Close();
            }
        }

        string Perform(string body)
        {
            string result = "<t:result status='COMPLETED' name=";
            if (body.Contains("getMetaData"))
                return result + "'getXmlDataOutput'><![CDATA[" + File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Plugins", "VisualEsse", "metadata.xml")) + "]]></t:result>";
            Interlocked.Increment(ref fieldRequests);
            Func<string, double[]> range = name =>
            {
                Match m = Regex.Match(body, "name=\"" + name + "\" from=\"([^\"]*)\" to=\"([^\"]*)\"");
                return new[] { double.Parse(m.Groups[1].Value), double.Parse(m.Groups[2].Value) };
            };
            double[] lat = range("lat"), lon = range("lon");
            int nLat = (int)((lat[1] - lat[0]) / 2.5) + 1, nLon = (int)((lon[1] - lon[0]) / 2.5) + 1, nTime = 4;
            StringBuilder values = new StringBuilder();
            for (int i = 0; i < nLon; i++)
                for (int j = 0; j < nLat; j++)
                    for (int t = 0; t < nTime; t++)
                        values.Append(values.Length == 0 ? "" : ",").Append(1000 * ((lon[0] + 180) / 2.5 + i) + (lat[0] + 90) / 2.5 + j + 100000 * t);
            Func<int, double, string> axis = (n, o) => string.Join(",", Enumerable.Range(0, n).Select(k => (o + 2.5 * k).ToString()));
            string doc = "<netcdf><dimension name='time' length='" + nTime + "'/><dimension name='lon' length='" + nLon + "'/><dimension name='lat' length='" + nLat + "'/>"
                + "<variable name='lat'><values>" + axis(nLat, lat[0]) + "</values></variable><variable name='lon'><values>" + axis(nLon, lon[0]) + "</values></variable>"
                + "<variable name='time'><values>0,6,12,18</values></variable><variable name='data'><values>" + values + "</values></variable></netcdf>";
            MemoryStream m2 = new MemoryStream();
            using (GZipStream z = new GZipStream(m2, CompressionMode.Compress))
            {
                byte[] b = Encoding.UTF8.GetBytes(doc);
                z.Write(b, 0, b.Length);
            }
            return result + "'XmlDataCompressed'>" + Convert.ToBase64String(m2.ToArray()) + "</t:result>";
        }

        [Fact]
        public void FieldIsFetchedFromTheServiceThenServedFromTheCache()
        {
            string home = CacheTests.TempDir();
            EsseWebServiceDataProvider p = new EsseWebServiceDataProvider(home, url, "EsseResource", "svc" + Guid.NewGuid().ToString("N"));
            Assert.True(File.Exists(Path.Combine(home, "metadata-" + p.DataSourceString + ".xml")));
            EsseParameterDescription d = p.MetadataProvider.GetDescription("uwnd", "pressure_level", 850);
            DateTime noon = new DateTime(2005, 3, 1, 12, 0, 0);
            GeoUniformScalarField2d f = (GeoUniformScalarField2d)p.CreateDataSource(d, noon).GetData(new GeoRect(-10, 10, -5, 5));
            Assert.Equal(200000 + 68 * 1000 + 34, f.Data[0, 0]);
            Assert.Equal(200000 + 76 * 1000 + 38, f.Data[8, 4]);
            int fetched = fieldRequests;
            f = (GeoUniformScalarField2d)p.CreateDataSource(d, noon.AddHours(6)).GetData(new GeoRect(-10, 10, -5, 5));
            Assert.Equal(300000 + 69 * 1000 + 34, f.Data[1, 0]);
            Assert.Equal(fetched, fieldRequests);
            p.Dispose();
        }
    }
}
