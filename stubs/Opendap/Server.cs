/*
 * Stand-in for a THREDDS Data Server with its OPeNDAP (DAP2) service, as the DMSP plug-in of
 * VisualEsse reaches it through THREDDS catalogs and ThreddsRequest. A small console program with an
 * HttpListener on 127.0.0.1 that serves the .dods files (saved DAP2 binary responses) of one folder:
 *   <any path>/catalog.xml              THREDDS catalog: one OPENDAP service, a dataset per file
 *   /thredds/dodsC/<name>.dds           the dataset description of <folder>/<name>.dods
 *   /thredds/dodsC/<name>.dods?<ce>     DAP2 binary response of the projected variables, each cut
 *                                       to its hyperslab v[start:stride:stop]... (or [start:stop],
 *                                       [index]); no constraint gives the whole file
 * A missing dataset answers 404, a bad constraint 400.
 *
 * Start: mono Opendap.exe <port> <folder>
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Security;
using System.Text;
using System.Text.RegularExpressions;

namespace Opendap
{
    /// <summary>
    /// The HTTP endpoint: an HttpListener on 127.0.0.1 serving one folder.
    /// </summary>
    public class Server : StandIns.LocalServer
    {
        private string folder;

        public Server(string folder)
        {
            this.folder = folder;
        }

        public static void Main(string[] args)
        {
            Run(args, "Opendap.exe <port> <folder>", folder => new Server(folder));
        }

        protected override void Respond(HttpListenerContext context)
        {
            HttpListenerResponse response = context.Response;
            string name = Path.GetFileName(context.Request.Url.AbsolutePath);
            string dataset = Path.Combine(folder, Path.GetFileNameWithoutExtension(name) + ".dods");
            byte[] body;
            try
            {
                // A .dds request always gets the description of the whole file, and its query is
                // never read, whereas a DAP2 server describes only the constrained variables; only
                // .dods requests are cut to the query.
                if (name == "catalog.xml")
                    body = Encoding.UTF8.GetBytes(Catalog());
                else if (name.EndsWith(".dds") && File.Exists(dataset))
                    body = Encoding.ASCII.GetBytes(new DodsFile(dataset).Dds(null));
                else if (name.EndsWith(".dods") && File.Exists(dataset))
                    body = new DodsFile(dataset).Cut(Uri.UnescapeDataString(context.Request.Url.Query.TrimStart('?')));
                else
                {
                    response.StatusCode = 404;
                    body = Encoding.ASCII.GetBytes("Not found: " + name);
                }
            }
            catch (Exception e)
            {
                response.StatusCode = 400;
                body = Encoding.ASCII.GetBytes("Error { message = \"" + e.Message + "\"; }");
            }
            try
            {
                response.ContentLength64 = body.Length;
                response.OutputStream.Write(body, 0, body.Length);
                response.Close();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>THREDDS catalog of the folder's .dods files, served by the OPeNDAP service.</summary>
        private string Catalog()
        {
            StringBuilder xml = new StringBuilder();
            xml.Append("<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n");
            xml.Append("<catalog xmlns=\"http://www.unidata.ucar.edu/namespaces/thredds/InvCatalog/v1.0\" name=\"DMSP\">\n");
            xml.Append("  <service name=\"dods\" serviceType=\"OPENDAP\" base=\"/thredds/dodsC/\"/>\n");
            xml.Append("  <dataset name=\"DMSP\">\n");
            string[] files = Directory.GetFiles(folder, "*.dods");
            Array.Sort(files, StringComparer.Ordinal);
            foreach (string file in files)
            {
                string name = SecurityElement.Escape(Path.GetFileNameWithoutExtension(file));
                xml.AppendFormat("    <dataset name=\"{0}\" urlPath=\"{0}\"/>\n", name);
            }
            xml.Append("  </dataset>\n</catalog>\n");
            return xml.ToString();
        }
    }

    /// <summary>
    /// A saved DAP2 binary response: the dataset description, "Data:" and XDR arrays of Byte,
    /// Int32, Float32 or Float64.
    /// </summary>
    public class DodsFile
    {
        private class Variable
        {
            public string Type, Name;
            public string[] DimensionNames;
            public int[] Dimensions;
            public int ElementSize;
            public long Offset;
        }

        private const string DataMark = "\nData:\n";
        private byte[] bytes;
        private string datasetName;
        private List<Variable> variables = new List<Variable>();

        public DodsFile(string path)
        {
            bytes = File.ReadAllBytes(path);
            // Only the first 64 KiB are searched for the description and the Data: mark, so a file
            // whose header is longer fails with InvalidDataException.
            string text = Encoding.ASCII.GetString(bytes, 0, Math.Min(bytes.Length, 65536));
            int mark = text.IndexOf(DataMark, StringComparison.Ordinal);
            if (mark < 0)
                throw new InvalidDataException("No Data: section in " + path);
            long offset = mark + DataMark.Length;
            // Only Byte, Int32, Float32 and Float64 arrays with bracketed dimensions are
            // recognised. DAP2 also has other base types, scalars, Structure, Grid and Sequence;
            // declarations of those are not taken as variables and get no data offset here.
            Regex declaration = new Regex(@"(Byte|Int32|Float32|Float64)\s+(\w+)\s*((?:\[\s*\w+\s*=\s*\d+\s*\])+)\s*;");
            foreach (Match m in declaration.Matches(text.Substring(0, mark)))
            {
                Variable v = new Variable();
                v.Type = m.Groups[1].Value;
                v.Name = m.Groups[2].Value;
                MatchCollection dims = Regex.Matches(m.Groups[3].Value, @"\[\s*(\w+)\s*=\s*(\d+)\s*\]");
                v.DimensionNames = new string[dims.Count];
                v.Dimensions = new int[dims.Count];
                for (int i = 0; i < dims.Count; i++)
                {
                    v.DimensionNames[i] = dims[i].Groups[1].Value;
                    v.Dimensions[i] = int.Parse(dims[i].Groups[2].Value, CultureInfo.InvariantCulture);
                }
                v.ElementSize = v.Type == "Byte" ? 1 : v.Type == "Float64" ? 8 : 4;
                long count = Count(v.Dimensions);
                v.Offset = offset + 8;
                offset = v.Offset + count * v.ElementSize + (v.ElementSize == 1 ? (4 - count % 4) % 4 : 0);
                variables.Add(v);
            }
            if (offset > bytes.Length)
                throw new InvalidDataException("Data is shorter than declared in " + path);
            Match name = Regex.Match(text.Substring(0, mark), @"\}\s*([^\s;]+)\s*;\s*$");
            datasetName = name.Success ? name.Groups[1].Value : "dataset";
        }

        /// <summary>
        /// The dataset description of the given hyperslabs (variable, then start, stride, stop per
        /// dimension), or of the whole file when null.
        /// </summary>
        public string Dds(List<KeyValuePair<string, int[][]>> slabs)
        {
            StringBuilder dds = new StringBuilder("Dataset {\n");
            foreach (KeyValuePair<string, int[][]> slab in slabs ?? Whole())
            {
                Variable v = Find(slab.Key);
                dds.AppendFormat("    {0} {1}", v.Type, v.Name);
                for (int i = 0; i < v.Dimensions.Length; i++)
                    dds.AppendFormat(CultureInfo.InvariantCulture, "[{0} = {1}]", v.DimensionNames[i], Length(slab.Value[i]));
                dds.Append(";\n");
            }
            return dds.Append("} ").Append(datasetName).Append(";\n").ToString();
        }

        /// <summary>The DAP2 binary response for a constraint such as a[0:2:9],b[1:3][0:5].</summary>
        public byte[] Cut(string constraint)
        {
            List<KeyValuePair<string, int[][]>> slabs = constraint.Length == 0 ? Whole() : Parse(constraint);
            MemoryStream response = new MemoryStream();
            byte[] header = Encoding.ASCII.GetBytes(Dds(slabs) + "Data:\n");
            response.Write(header, 0, header.Length);
            foreach (KeyValuePair<string, int[][]> slab in slabs)
            {
                Variable v = Find(slab.Key);
                int[][] r = slab.Value;
                // Only the first two ranges are used: width is the second dimension and rows and
                // columns come from r[0] and r[1]. A DAP2 server cuts arrays of any rank, but here
                // ranges past the second are not applied.
                int rows = Length(r[0]), columns = r.Length > 1 ? Length(r[1]) : 1;
                int width = v.Dimensions.Length > 1 ? v.Dimensions[1] : 1;
                byte[] count = BitConverter.GetBytes(rows * columns);
                Array.Reverse(count);
                response.Write(count, 0, 4);
                response.Write(count, 0, 4);
                for (int i = 0; i < rows; i++)
                    for (int j = 0; j < columns; j++)
                    {
                        long index = (long)(r[0][0] + i * r[0][1]) * width + (r.Length > 1 ? r[1][0] + j * r[1][1] : 0);
                        response.Write(bytes, (int)(v.Offset + index * v.ElementSize), v.ElementSize);
                    }
                if (v.ElementSize == 1)
                    response.Write(new byte[4], 0, (4 - rows * columns % 4) % 4);
            }
            return response.ToArray();
        }

        private List<KeyValuePair<string, int[][]>> Whole()
        {
            List<KeyValuePair<string, int[][]>> slabs = new List<KeyValuePair<string, int[][]>>();
            foreach (Variable v in variables)
            {
                int[][] ranges = new int[v.Dimensions.Length][];
                for (int i = 0; i < ranges.Length; i++)
                    ranges[i] = new int[] { 0, 1, v.Dimensions[i] - 1 };
                slabs.Add(new KeyValuePair<string, int[][]>(v.Name, ranges));
            }
            return slabs;
        }

        /// <summary>Projections name[start:stride:stop]..., checked against the dimensions.</summary>
        private List<KeyValuePair<string, int[][]>> Parse(string constraint)
        {
            List<KeyValuePair<string, int[][]>> slabs = new List<KeyValuePair<string, int[][]>>();
            foreach (string projection in constraint.Split(','))
            {
                // Only comma-separated projections with numeric brackets are accepted. DAP2
                // constraints may also carry selections after '&' and function calls; here any of
                // those fails this match and the request answers 400.
                Match m = Regex.Match(projection.Trim(), @"^(\w+)((?:\[[\d:]+\])*)$");
                if (!m.Success)
                    throw new ArgumentException("Bad constraint " + projection);
                Variable v = Find(m.Groups[1].Value);
                MatchCollection brackets = Regex.Matches(m.Groups[2].Value, @"\[([\d:]+)\]");
                if (brackets.Count != 0 && brackets.Count != v.Dimensions.Length)
                    throw new ArgumentException("Wrong number of dimensions for " + v.Name);
                int[][] ranges = new int[v.Dimensions.Length][];
                for (int i = 0; i < ranges.Length; i++)
                {
                    int[] p = brackets.Count == 0 ? new int[] { 0, v.Dimensions[i] - 1 }
                        : Array.ConvertAll(brackets[i].Groups[1].Value.Split(':'), s => int.Parse(s, CultureInfo.InvariantCulture));
                    ranges[i] = p.Length == 3 ? p : p.Length == 2 ? new int[] { p[0], 1, p[1] } : new int[] { p[0], 1, p[0] };
                    if (ranges[i][1] < 1 || ranges[i][0] > ranges[i][2] || ranges[i][2] >= v.Dimensions[i])
                        throw new ArgumentException("Hyperslab out of range for " + v.Name);
                }
                slabs.Add(new KeyValuePair<string, int[][]>(v.Name, ranges));
            }
            return slabs;
        }

        private Variable Find(string name)
        {
            foreach (Variable v in variables)
                if (v.Name == name)
                    return v;
            throw new ArgumentException("No variable " + name);
        }

        private static int Length(int[] range)
        {
            return (range[2] - range[0]) / range[1] + 1;
        }

        private static long Count(int[] dimensions)
        {
            long count = 1;
            foreach (int d in dimensions)
                count *= d;
            return count;
        }
    }
}
