using System;
using System.Collections.Generic;
using System.Text;
using System.Net;
using System.IO;
using System.IO.Compression;

namespace VisualEsse.THREDDS
{
    public class ThreddsRequest
    {
        /// <summary>
        /// One requested variable: an inclusive index range with a stride, plus a second range for
        /// two-dimensional variables; a min2 of -1 marks a one-dimensional entry.
        /// </summary>
        internal struct ThreddsRequestVariable
        {
            public ThreddsRequestVariable(string name, Type type, int min, int max, int stride)
            {
                this.type = type;
                this.name = name;
                this.min = min;
                this.max = max;
                this.stride = stride;
                min2 = max2 = stride2 = -1;
            }
            public ThreddsRequestVariable(string name, Type type, int min, int max, int stride,
                                            int min2, int max2, int stride2)
            {
                this.type = type;
                this.name = name;
                this.min = min;
                this.max = max;
                this.stride = stride;
                this.min2 = min2;
                this.max2 = max2;
                this.stride2 = stride2;
            }

            public string name;
            public int min;
            public int max;
            public int stride;
            public Type type;

            public int min2;
            public int max2;
            public int stride2;

            public bool IsTwoDimensional
            {
                get
                {
                    return (min2 != -1);
                }
            }
        }

        /// <summary>
        /// This flag is consulted only for local files. GetResponseStream sets it when the path
        /// ends in .gz or .gzip, and setting it to true forces decompression of any other local
        /// file.
        /// </summary>
        bool gzipCompressionOn = false;

        string url;
        List<ThreddsRequestVariable> variables;

        public ThreddsRequest(string url)
        {
            this.url = url;
            variables = new List<ThreddsRequestVariable>(6);

        }
        public IList<ThreddsVariable> GetMetadata()
        {
            if (url.IndexOf("http://") != -1 || url.IndexOf("https://") != -1)
            {
                string mdataUrl = url + ".dds";
                HttpWebRequest req = (HttpWebRequest)WebRequest.Create(mdataUrl);
                HttpWebResponse resp = (HttpWebResponse)req.GetResponse();
                using (Stream stream = resp.GetResponseStream())
                {
                    return ThreddsResponse.ParseDDS(stream);
                }
            }
            else
            {
                using (FileStream stream = new FileStream(url, FileMode.Open, FileAccess.Read))
                {
                    if (url.EndsWith(".gzip") || url.EndsWith(".gz"))
                        return ThreddsResponse.ParseDDS(new GZipStream(stream, CompressionMode.Decompress));
                    else
                        return ThreddsResponse.ParseDDS(stream);
                }    
            }
            
        }
        public bool ContentGZipped
        {
            get
            {
                return gzipCompressionOn;
            }
            set
            {
                gzipCompressionOn = value;
            }
        }
        public void AddVariable(string name, Type type, int min, int max, int stride)
        {
            variables.Add(new ThreddsRequestVariable(name, type, min, max, stride));
        }
        public void AddVariable(string name, Type type, int min1, int max1, int stride1,
                               int min2, int max2, int stride2)
        {
            variables.Add(new ThreddsRequestVariable(name, type, min1, max1, stride1,
                                                    min2, max2, stride2));
        }

        private string GetRequestURL()
        {
            StringBuilder request = new StringBuilder(url);
            request = request.Append(".dods?");

            for (int i = 0; i < variables.Count; i++)
            {
                ThreddsRequestVariable var = variables[i];
                if (i > 0) request = request.Append(',');
                // Each range is written as min:stride:max; e.g. name temp with min 0, max 9 and
                // stride 2 appends temp[0:2:9], and a second range 0..4 with stride 1 adds
                // [0:1:4]. Variables are separated by commas after .dods?.
                request = request.AppendFormat("{0}[{1}:{2}:{3}]", var.name, var.min, var.stride, var.max);
                if (var.IsTwoDimensional)
                    request = request.AppendFormat("[{0}:{1}:{2}]", var.min2, var.stride2, var.max2);
            }

            return request.ToString();            
        }

        private HttpWebResponse GetWebResponse()
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(GetRequestURL());
            return (HttpWebResponse)request.GetResponse();
        }

        public void StoreText(string path)
        {
            // Copies the response line by line, so WriteLine rewrites the line endings.
            StreamWriter writer = new StreamWriter(path);

            StreamReader reader = new StreamReader(GetResponseStream());
            while (!reader.EndOfStream)
            {
                writer.WriteLine(reader.ReadLine());
            }

            reader.Close();
            writer.Close();
        }

        public Stream GetResponseStream()
        {
            // Unlike GetMetadata, a local path is read as the data itself, with no suffix added.
            if (url.IndexOf("http://") == -1 && url.IndexOf("https://") == -1)
            {
                if (!System.IO.File.Exists(url))
                    throw new System.Exception("THREDDS request: Couldn't find requested local file with data");
                string ext = System.IO.Path.GetExtension(url);
                if (ext == ".gzip" || ext == ".gz")
                    ContentGZipped = true;
                Stream s = new System.IO.FileStream(url, System.IO.FileMode.Open, System.IO.FileAccess.Read);
                if (ContentGZipped)
                    s = new GZipStream(s, System.IO.Compression.CompressionMode.Decompress);
                return s;
                
            }
            else
            {
                HttpWebResponse response = GetWebResponse();
                return response.GetResponseStream();
            }
        }

        public ThreddsResponse GetResponse()
        {
            // The stream is disposed once the constructor has parsed it, so everything the
            // response exposes is already in memory.
            using (Stream responseStream = GetResponseStream())
            {
                return new ThreddsResponseText(responseStream, variables);
            }
        }
        public ThreddsResponseBinary GetBinaryResponse()
        {
            using (Stream responseStream = GetResponseStream())
            {
                return new ThreddsResponseBinary(responseStream, variables);
            }
        }
    }
}
