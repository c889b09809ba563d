/*
 * Tests the OPeNDAP client in EsseClientToolkit on local files in the DAP2 format. WriteDods
 * builds a binary reply by hand: the DDS text, a Data: line, then each array as its count written
 * twice and its values, all big-endian. ThreddsRequest reads these files for metadata and values,
 * also through gzip. Further tests cover truncated data, an error reply, malformed DDS text, the
 * tokenizer, an https address with no listener, and OLS scan-line geolocation.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using EsseClientToolkit;
using VisualEsse.DataEngine;
using VisualEsse.THREDDS;
using Xunit;

namespace Tests.DataEngine
{
    public class OpendapTests
    {
        /// <summary>
        /// Four arrays in this order: 3 floats, 2 doubles, 1 by 2 ints and 2 by 3 bytes. WriteDods
        /// writes their values in the same order.
        /// </summary>
        const string Dds = "Dataset {\n    Float32 lat[lat = 3];\n    Float64 time[time = 2];\n    Int32 orbit[pass = 1][orbit = 2];\n    Byte img[y = 2][x = 3];\n} dmsp;\n";

        /// <summary>
        /// BitConverter gives the host's byte order. Reversing it yields big-endian on a
        /// little-endian host.
        /// </summary>
        static void BigEndian(BinaryWriter w, byte[] bytes)
        {
            Array.Reverse(bytes);
            w.Write(bytes);
        }

        /// <summary>
        /// Each array starts with its element count written twice.
        /// </summary>
        static void Counts(BinaryWriter w, int n)
        {
            BigEndian(w, BitConverter.GetBytes(n));
            BigEndian(w, BitConverter.GetBytes(n));
        }

        /// <summary>Writes a DAP2 binary response: the DDS, "Data:" and XDR arrays.</summary>
        internal static string WriteDods(string path, int truncate = 0)
        {
            MemoryStream m = new MemoryStream();
            BinaryWriter w = new BinaryWriter(m);
            w.Write(Encoding.ASCII.GetBytes(Dds + "Data:\n"));
            Counts(w, 3);
            foreach (float f in new[] { -1.5f, 0f, 2.25f }) BigEndian(w, BitConverter.GetBytes(f));
            Counts(w, 2);
            foreach (double d in new[] { 1e9, -3.5 }) BigEndian(w, BitConverter.GetBytes(d));
            Counts(w, 2);
            foreach (int i in new[] { 258, -7 }) BigEndian(w, BitConverter.GetBytes(i));
            Counts(w, 6);
            // Six image bytes plus two zero bytes, padding the data to a multiple of 4.
            w.Write(new byte[] { 1, 2, 3, 4, 5, 6, 0, 0 });
            byte[] all = m.ToArray();
            // Drops truncate bytes from the end to make a short reply.
            Array.Resize(ref all, all.Length - truncate);
            File.WriteAllBytes(path, all);
            return path;
        }

        [Fact]
        public void MetadataComesFromTheDds()
        {
            var vars = new ThreddsRequest(WriteDods(Path.Combine(CacheTests.TempDir(), "f.dods"))).GetMetadata();
            Assert.Equal(new[] { "lat", "time", "orbit", "img" }, new[] { vars[0].Name, vars[1].Name, vars[2].Name, vars[3].Name });
            Assert.Equal(typeof(float), vars[0].Type);
            // Max is the last index, so Max + 1 gives the 2 time values. GetMax(1) = 2 is likewise
            // the last of the 3 x positions.
            Assert.Equal(2, vars[1].Max + 1);
            Assert.True(vars[3].IsTwoDimensional);
            Assert.Equal(2, vars[3].GetMax(1));
        }

        [Fact]
        public void BinaryResponseReadsEveryType()
        {
            ThreddsRequest req = new ThreddsRequest(WriteDods(Path.Combine(CacheTests.TempDir(), "f.dods")));
            req.AddVariable("lat", typeof(float), 0, 2, 1);
            req.AddVariable("img", typeof(byte), 0, 1, 1, 0, 2, 1);
            // The reply holds every array in the file, including time and orbit, which were not
            // added.
            ThreddsResponseBinary r = req.GetBinaryResponse();
            Assert.Equal(new[] { -1.5f, 0f, 2.25f }, r["lat"].Data);
            Assert.Equal(new[] { 1e9, -3.5 }, r["time"].Data);
            Assert.Equal(new[] { 258, -7 }, r["orbit"].Data);
            Assert.Equal(new byte[,] { { 1, 2, 3 }, { 4, 5, 6 } }, r["img"].Data);
        }

        [Fact]
        public void GzippedFileIsReadThrough()
        {
            string dir = CacheTests.TempDir(), plain = WriteDods(Path.Combine(dir, "f.dods")), gz = plain + ".gz";
            using (Stream o = new GZipStream(File.Create(gz), CompressionMode.Compress))
            {
                byte[] b = File.ReadAllBytes(plain);
                o.Write(b, 0, b.Length);
            }
            // The same checks pass on the gzipped copy, so the .gz file is read through
            // decompression.
            Assert.Equal(4, new ThreddsRequest(gz).GetMetadata().Count);
            Assert.Equal(new[] { 258, -7 }, new ThreddsRequest(gz).GetBinaryResponse()["orbit"].Data);
        }

        [Fact]
        public void TruncatedDataIsRejected()
        {
            // Cutting 10 bytes removes the image, its padding and part of its count. The reader
            // must report the data as shorter.
            string path = WriteDods(Path.Combine(CacheTests.TempDir(), "f.dods"), 10);
            Exception e = Assert.ThrowsAny<Exception>(() => new ThreddsRequest(path).GetBinaryResponse());
            Assert.Contains("shorter", e.Message);
        }

        [Fact]
        public void StoredTextLeavesTheSourceFree()
        {
            string dir = CacheTests.TempDir(), path = Path.Combine(dir, "f.asc"), copy = Path.Combine(dir, "copy.asc");
            File.WriteAllText(path, "lat[3]\n-1.5, 0, 2.25\n");
            new ThreddsRequest(path).StoreText(copy);
            Assert.Equal(File.ReadAllLines(path), File.ReadAllLines(copy));
            // Writing the source after StoreText must succeed, so the request no longer holds the
            // file open.
            File.WriteAllText(path, "");
        }

        [Fact]
        public void HttpsUrlIsFetchedNotOpenedAsAFile()
        {
            // FreePort gives a port with nothing listening. The https address must be fetched and
            // fail with WebException rather than be opened as a path.
            string url = "https://127.0.0.1:" + DMSP.DMSPTests.FreePort() + "/thredds/dodsC/f";
            Assert.Throws<WebException>(() => new ThreddsRequest(url).GetMetadata());
            Assert.Throws<WebException>(() => new ThreddsRequest(url).GetResponseStream());
        }

        [Fact]
        public void TextReplyWithoutDataEndsInAnError()
        {
            string path = Path.Combine(CacheTests.TempDir(), "f.asc");
            File.WriteAllText(path, "Error {\n    code = 404;\n    message = \"No such dataset\";\n};\n");
            ThreddsRequest req = new ThreddsRequest(path);
            req.AddVariable("lat", typeof(float), 0, 2, 1);
            // Run in a task with a 10-second wait. A reply that hangs then returns without
            // throwing and fails the assertion instead of blocking the run.
            Task<ThreddsResponse> reply = Task.Run(() => req.GetResponse());
            AggregateException e = Assert.Throws<AggregateException>(() => reply.Wait(TimeSpan.FromSeconds(10)));
            Assert.Contains("requested variables not found", e.InnerException.Message);
        }

        [Theory]
        [InlineData("Dataset { Float32 x; }", "scalar")]
        [InlineData("Dataset { Int16 x[n = 2]; }", "unknown type")]
        [InlineData("Set { Byte x[n = 2]; }", "no Dataset")]
        [InlineData("Dataset { Byte x[n 2]; }", "no equal sign")]
        public void MalformedDdsIsRejected(string dds, string message)
        {
            Exception e = Assert.ThrowsAny<Exception>(() => ThreddsResponse.ParseDDS(new MemoryStream(Encoding.ASCII.GetBytes(dds))));
            Assert.Contains(message, e.Message);
        }

        [Fact]
        public void TokenizerSkipsCommentsAndReadsSignedNumbers()
        {
            Parser p = new Parser(new StringReader("alpha_1 = -12 3.5e2 /* note */ x // rest\n ;"));
            Assert.Equal(TokenType.Ident, p.GetToken());
            Assert.Equal("alpha_1", p.TokenText);
            // The = sign comes back as a Char token, and -12 keeps its sign as one Integer token.
            Assert.Equal(TokenType.Char, p.GetToken());
            Assert.Equal(TokenType.Integer, p.GetToken());
            Assert.Equal(-12, p.IntegerValue);
            // 3.5e2 is read as 350. The block comment is skipped, and the line comment runs to the
            // newline, leaving the ;.
            Assert.Equal(350.0, p.GetDouble());
            Assert.Equal(TokenType.Ident, p.GetToken());
            Assert.Equal("x", p.TokenText);
            Assert.Equal(TokenType.Char, p.GetToken());
            Assert.Equal(";", p.TokenText);
            // An exponent sign with no digits after it throws ParserException.
            Assert.Throws<ParserException>(() => new Parser(new StringReader("1e+")).GetToken());
        }

        [Fact]
        public void TokenizerReportsTheEndOfInput()
        {
            // A block comment closed by an extra star still ends there. After the last token, Eof
            // repeats.
            Parser p = new Parser(new StringReader("x /* note **/ 12"));
            Assert.Equal(TokenType.Ident, p.GetToken());
            Assert.Equal(TokenType.Integer, p.GetToken());
            Assert.Equal(12, p.IntegerValue);
            Assert.Equal(TokenType.Eof, p.GetToken());
            Assert.Equal(TokenType.Eof, p.GetToken());
            // A lone . is a Char token, not the start of a number.
            p = new Parser(new StringReader("; ."));
            Assert.Equal(TokenType.Char, p.GetToken());
            Assert.Equal(TokenType.Char, p.GetToken());
            Assert.Equal(".", p.TokenText);
            Assert.Equal(TokenType.Eof, p.GetToken());
        }

        [Fact]
        public void ScanLineIsCentredOnNadirAndSymmetric()
        {
            double[] lat, lon;
            GeolocateOLS.Geolocate(0, 0, 850, 0, 0, out lat, out lon, false, false);
            // With the arguments shown, the scan line has 1465 samples. The middle one, (1465 - 1)
            // / 2 = 732, lies near longitude 0, and every latitude is near 0.
            Assert.Equal(1465, lon.Length);
            Assert.InRange(lon[732], -0.1, 0.1);
            Assert.All(lat, l => Assert.InRange(l, -1e-6, 1e-6));
            // The two ends mirror each other within 0.2 degrees and lie 10 to 25 degrees from the
            // middle.
            Assert.InRange(lon[0] + lon[1464], -0.2, 0.2);
            Assert.InRange(Math.Abs(lon[0]), 10, 25);
            // With 179 as the second argument, every longitude must still lie within -180..180.
            GeolocateOLS.Geolocate(0, 179, 850, 0, 0, out lat, out lon, false, false);
            Assert.All(lon, l => Assert.InRange(l, -180, 180));
        }
    }
}
