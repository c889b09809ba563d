/*
 * Stand-in for the OGSA-DAI ESSE data service that VisualEsse's data engine calls by SOAP through
 * DAI.ClientToolkit (DataServiceStub, DataService, DataServiceResource). That service can't be
 * had, so this small console program answers the same calls on 127.0.0.1 from one netCDF file:
 * getVersion, listResources and perform at "<url>/DAI<resource>". A perform document runs its
 * activities in order: the metadata activity gives the Regime document built from the file, the
 * grid data activity gives the netcdf XML document cut from the file, and gzipCompression packs
 * an earlier output as gzip+base64. Outputs that no later activity reads come back as results.
 *
 * Start: mono EsseDataService.exe <port> <data.nc>
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Security;
using System.Text;
using System.Xml;

namespace EsseDataService
{
    /// <summary>
    /// The SOAP endpoint: an HttpListener on 127.0.0.1 serving one data file.
    /// </summary>
    public class Server : StandIns.LocalServer
    {
        private const string ServiceTypes = "http://ogsadai.org.uk/namespaces/2005/10/service/types";
        private const string PerformTypes = "http://ogsadai.org.uk/namespaces/2005/10/service/perform/types";
        private const string Types = "http://ogsadai.org.uk/namespaces/2005/10/types";
        private const string Version = "EsseDataService 1.0";
        private static readonly string[] Resources = { "EsseResource", "EsseCdmResource" };

        private EsseDataFile data;

        public Server(string dataFile)
        {
            data = new EsseDataFile(dataFile);
        }

        public static void Main(string[] args)
        {
            Run(args, "EsseDataService.exe <port> <data.nc>", file => new Server(file));
        }

        protected override void Respond(HttpListenerContext context)
        {
            string body;
            int status = 200;
            try
            {
                XmlDocument request = new XmlDocument();
                request.XmlResolver = null;
                request.Load(context.Request.InputStream);
                body = Answer(context.Request.Url.AbsolutePath, request);
            }
            catch (Exception ex)
            {
                status = 500;
                body = "<soap:Fault><faultcode>soap:Server</faultcode><faultstring>"
                    + SecurityElement.Escape(ex.Message) + "</faultstring></soap:Fault>";
            }
            byte[] bytes = Encoding.UTF8.GetBytes(
                "<?xml version=\"1.0\" encoding=\"utf-8\"?><soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap:Body>"
                + body + "</soap:Body></soap:Envelope>");
            try
            {
                context.Response.StatusCode = status;
                context.Response.ContentType = "text/xml; charset=utf-8";
                context.Response.ContentLength64 = bytes.Length;
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>The SOAP body answering the operation named by the request's body element.</summary>
        private string Answer(string path, XmlDocument request)
        {
            XmlElement operation = null;
            foreach (XmlNode node in request.GetElementsByTagName("Body", "http://schemas.xmlsoap.org/soap/envelope/"))
                foreach (XmlNode child in node.ChildNodes)
                    if (operation == null && child is XmlElement)
                        operation = (XmlElement)child;
            if (operation == null)
                throw new ArgumentException("No SOAP body");

            StringBuilder sb = new StringBuilder();
            switch (operation.LocalName)
            {
                case "getVersion":
                    sb.AppendFormat("<getVersionResponse xmlns=\"{0}\"><version>{1}</version></getVersionResponse>", ServiceTypes, Version);
                    break;
                case "listResources":
                    sb.AppendFormat("<listResourcesResponse xmlns=\"{0}\">", ServiceTypes);
                    foreach (string r in Resources)
                        sb.AppendFormat("<resource>{0}</resource>", r);
                    sb.Append("</listResourcesResponse>");
                    break;
                case "perform":
                    int dai = path.LastIndexOf("/DAI", StringComparison.Ordinal);
                    if (dai < 0 || Array.IndexOf(Resources, path.Substring(dai + 4)) < 0)
                        throw new ArgumentException("No such resource: " + path);
                    sb.AppendFormat("<performResponse xmlns=\"{0}\"><result>", PerformTypes);
                    sb.Append(Perform(operation));
                    sb.Append("</result></performResponse>");
                    break;
                default:
                    throw new NotSupportedException("Operation " + operation.LocalName + " is not supported");
            }
            return sb.ToString();
        }

        /// <summary>
        /// Runs the activities of a perform document and returns the response document: the
        /// request status, then a result for each output that no later activity reads, or the
        /// failing activity with its message.
        /// </summary>
        private string Perform(XmlElement operation)
        {
            Dictionary<string, string> outputs = new Dictionary<string, string>();
            List<string> order = new List<string>();
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("<response xmlns=\"{0}\">", Types);
            Activity current = null;
            try
            {
                foreach (XmlElement element in FindActivities(operation))
                {
                    current = new Activity(element);
                    string kind = element.LocalName.ToLowerInvariant();
                    string result;
                    if (kind.Contains("metadata"))
                    {
                        CheckSource(current);
                        result = data.GetRegime();
                    }
                    else if (kind.Contains("gzip"))
                    {
                        string input = current.Inputs[0];
                        result = Compress(outputs[input]);
                        order.Remove(input);
                    }
                    else
                    {
                        CheckSource(current);
                        string[] time = current.Ranges["time"], lat = current.Ranges["lat"], lon = current.Ranges["lon"];
                        result = data.GetGrid(current.Values["name"], current.Values["verticalCoord"],
                            int.Parse(current.Values["level"], CultureInfo.InvariantCulture),
                            EsseDataFile.ParseTime(time[0]), EsseDataFile.ParseTime(time[1]),
                            time[2] == "" ? 0 : int.Parse(time[2], CultureInfo.InvariantCulture),
                            Parse(lat[0]), Parse(lat[1]), Parse(lon[0]), Parse(lon[1]));
                    }
                    outputs[current.Outputs[0]] = result;
                    order.Add(current.Outputs[0]);
                }
                sb.Append("<request status=\"COMPLETED\"/>");
                foreach (string name in order)
                {
                    string value = outputs[name];
                    sb.AppendFormat("<result name=\"{0}\" status=\"COMPLETED\">", SecurityElement.Escape(name));
                    sb.Append(value.StartsWith("<") ? "<![CDATA[" + value.Replace("]]>", "]]]]><![CDATA[>") + "]]>" : value);
                    sb.Append("</result>");
                }
            }
            catch (Exception ex)
            {
                sb.Length = 0;
                sb.AppendFormat("<response xmlns=\"{0}\"><request status=\"ERROR\"/>", Types);
                sb.AppendFormat("<result name=\"{0}\" status=\"ERROR\">{1}</result>",
                    SecurityElement.Escape(current == null ? "" : current.Name),
                    SecurityElement.Escape(ex.GetType().Name + ": " + ex.Message));
            }
            sb.Append("</response>");
            return sb.ToString();
        }

        private void CheckSource(Activity activity)
        {
            string source;
            if (activity.Values.TryGetValue("source", out source) && source != data.Name)
                throw new ArgumentException("Unknown data source " + source);
        }

        private static double Parse(string s)
        {
            return double.Parse(s, CultureInfo.InvariantCulture);
        }

        private static string Compress(string text)
        {
            MemoryStream ms = new MemoryStream();
            using (GZipStream gz = new GZipStream(ms, CompressionMode.Compress))
            {
                byte[] bytes = Encoding.UTF8.GetBytes(text);
                gz.Write(bytes, 0, bytes.Length);
            }
            return Convert.ToBase64String(ms.ToArray());
        }

        /// <summary>
        /// The activities: the named elements of the perform document whose parent is not named
        /// (the document root, or the performDocument wrapper around it).
        /// </summary>
        private static List<XmlElement> FindActivities(XmlElement operation)
        {
            List<XmlElement> result = new List<XmlElement>();
            foreach (XmlNode node in operation.SelectNodes(".//*[@name]"))
                if (((XmlElement)node.ParentNode).GetAttributeNode("name") == null)
                    result.Add((XmlElement)node);
            if (result.Count == 0)
                throw new ArgumentException("The perform document holds no activity");
            return result;
        }

        /// <summary>
        /// An activity element read by its children: each is an output or input (by its element
        /// name), a range (it has from and to) or a named value. A field is an attribute or a child
        /// element of that name; a value may also be the element's text.
        /// </summary>
        private class Activity
        {
            public string Name;
            public List<string> Inputs = new List<string>();
            public List<string> Outputs = new List<string>();
            public Dictionary<string, string> Values = new Dictionary<string, string>();
            public Dictionary<string, string[]> Ranges = new Dictionary<string, string[]>();

            public Activity(XmlElement element)
            {
                Name = element.GetAttribute("name");
                foreach (XmlNode node in element.ChildNodes)
                {
                    XmlElement c = node as XmlElement;
                    if (c == null)
                        continue;
                    string kind = c.LocalName.ToLowerInvariant();
                    string name = Field(c, "name");
                    string from = Field(c, "from"), to = Field(c, "to");
                    if (kind.Contains("output"))
                        Outputs.Add(name ?? c.InnerText);
                    else if (kind.Contains("input"))
                        Inputs.Add(from ?? name ?? c.InnerText);
                    else if (from != null && to != null)
                        Ranges[name] = new string[] { from, to, Field(c, "step") ?? "" };
                    else if (name != null)
                        Values[name] = Field(c, "value") ?? c.InnerText;
                }
            }

            private static string Field(XmlElement e, string key)
            {
                foreach (XmlAttribute a in e.Attributes)
                    if (a.LocalName == key)
                        return a.Value;
                foreach (XmlNode n in e.ChildNodes)
                    if (n is XmlElement && n.LocalName == key)
                        return n.InnerText;
                return null;
            }
        }
    }
}
