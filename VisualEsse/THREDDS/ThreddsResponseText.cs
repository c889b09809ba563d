/*
 * Turns OPeNDAP-style responses into ThreddsVariable objects. ParseDDS reads a flat dataset
 * description into variables that span whole dimensions. The text response matches each
 * declaration block against the requested variables and parses comma-separated values. The binary
 * response buffers the stream in a temporary file, parses the description at its start and reads
 * big-endian arrays after the Data: line. Both subclasses fill the base class's variables array in
 * their constructors, and the name indexer searches that array.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using VisualEsse.DataEngine;

namespace VisualEsse.THREDDS
{
    public abstract class ThreddsResponse
    {
        /// <summary>
        /// Filled by the subclass constructors. Its length is set from the request, but the binary
        /// response replaces it with the variables its description declares.
        /// </summary>
        protected ThreddsVariable[] variables;

        internal ThreddsResponse(int count)
        {
            variables = new ThreddsVariable[count];
        }

        public ThreddsVariable[] Variables
        {
            get
            {
                return variables;
            }
        }

        public ThreddsVariable this[string variableName]
        {
            get
            {
                // Linear search: with duplicate names the first match wins, and an unknown name
                // throws instead of returning null.
                foreach (ThreddsVariable v in variables)
                    if (v.Name == variableName)
                        return v;
                throw new System.Exception("Variable not found");
            }
        }

        /// <summary>
        /// Accepts only Dataset { Type name[dim = N]...; ... } with at least one dimension per
        /// declaration; scalars and any other construct throw. Each dimension of size N becomes min
        /// 0, max N-1, stride 1, so Float32 sst[lat = 180][lon = 360]; gives maxs {179, 359}. Data
        /// is left null.
        /// </summary>
        public static List<ThreddsVariable> ParseDDS(Stream stream)
        {
            List<ThreddsVariable> vars = new List<ThreddsVariable>();

            Parser p = new Parser(stream);
            // First token should be Dataset
            if (p.GetToken() != TokenType.Ident || p.TokenText != "Dataset")
                throw new System.Exception("Wrong DDS declaration - no Dataset token");

            // Our grammar is: Dataset {Decl_1 ... Decl_N}
            // We will not parse a .DDS language in general, so we can hardcode this grammar
            // First let's have a left brace
            if (p.GetToken() != TokenType.Char || p.TokenText != "{")
                throw new System.Exception("Wrong DDS declaration - syntax error!");

            // Each declaration starts with a type name; the first token that is not an identifier
            // ends the list and must be the closing brace.
            while (p.GetToken() == TokenType.Ident) 
            {
                Type type = GetTypeFromString(p.TokenText);
                if (p.GetToken() != TokenType.Ident)
                    throw new System.Exception("Wrong DDS declaration - name expected");
                string name = p.TokenText;

                List<int> dimensions = new List<int>();
                // The loop exits on the first token that is not an opening bracket, and the check
                // below requires that token to be the terminating semicolon.
                while (p.GetToken() == TokenType.Char && p.TokenText == "[")
                {
                    if (p.GetToken() != TokenType.Ident)
                        throw new System.Exception("Wrong DDS declaration - no dimension name");
                    if (p.GetToken() != TokenType.Char || p.TokenText != "=")
                        throw new System.Exception("Wrong DDS declaration - no equal sign");
                    if (p.GetToken() != TokenType.Integer)
                        throw new System.Exception("Wrong DDS declaration - no dimension size");
                    dimensions.Add(p.IntegerValue);
                    if (p.GetToken() != TokenType.Char || p.TokenText != "]")
                        throw new System.Exception("Wrong DDS declaration - no closing bracket");
                }
                if (p.TokenType != TokenType.Char || p.TokenText != ";")
                    throw new System.Exception("Wrong DDS declaration - syntax error!");

                if (dimensions.Count == 0)
                    throw new System.Exception("Wrong DDS declaration - scalar values are not supported");

                int[] mins = new int[dimensions.Count];
                int[] maxs = new int[dimensions.Count];
                int[] strides = new int[dimensions.Count];

                int i = 0;
                foreach (int d in dimensions)
                {
                    mins[i] = 0;
                    maxs[i] = d - 1;
                    strides[i++] = 1;
                }

                vars.Add(new ThreddsVariable(name, type, mins, maxs, strides, null));
   
            }

            // Decl_N found, closing brace expected
            if (p.TokenType != TokenType.Char || p.TokenText != "}")
                throw new System.Exception("Wrong DDS declaration - syntax error!");

            return vars;

        }

        /// <summary>
        /// Maps the four supported names. Int32 gives typeof(Int32), which is the same type the
        /// readers test as typeof(int).
        /// </summary>
        private static Type GetTypeFromString(string text)
        {
            switch (text)
            {
                case "Int32": return typeof(Int32);
                case "Float32": return typeof(float);
                case "Float64": return typeof(double);
                case "Byte": return typeof(byte);
                default: throw new System.Exception("Wrong DDS declaration - unknown type " + text);
            }
        }
    }

    /// <summary>
    /// Parses the text form of a response, one declaration block per variable, into typed arrays
    /// sized from the counts in each block's header line.
    /// </summary>
    class ThreddsResponseText : ThreddsResponse
    {
        internal ThreddsResponseText(Stream responseStream, List<ThreddsRequest.ThreddsRequestVariable> variables)
            : base(variables.Count)
        {
            ParseStream(responseStream, variables);
        }

        private void ParseStream(Stream responseStream, List<ThreddsRequest.ThreddsRequestVariable> variables)
        {
            using (StreamReader reader = new StreamReader(responseStream, Encoding.UTF8))
            {
                // Dataset { decl };
                // header1: decl2, decl3;
                // 
                // decl2: var1 d1=n1, d2=n2<CR>
                // header: size_1, size_2<CR>
                // data: size_1, size_2<CR>
                // decl3: var2 d7=n7<CR>
                // header: size_3<CR>
                // dat: size_3<CR>
                // var3 d5=n5, d6=n6<CR>
                // header: size_4, size_5<CR>
                // data: size_4, size_5<CR>

                // skip dataset and headers
                while (!reader.EndOfStream && reader.ReadLine() != "---------------------------------------------");

                // for all requested variables
                for (int i = 0; i < variables.Count; i++)
                {
                    // requestedVar can be any entry of the request list, not entry i, so slot i
                    // receives whichever requested variable's block comes next and the array
                    // follows response order.
                    ThreddsRequest.ThreddsRequestVariable requestedVar;

                    string varDecl;
                    int lindex;

                    // read a non-blank line with variable descprion
                    while (true)
                    {
                        // Blank or whitespace-only lines are skipped; running out of lines before
                        // every requested variable is found throws.
                        do 
                        {
                            if (reader.EndOfStream)
                                throw new System.Exception("THREDDS Response: some of requested variables not found");
                            varDecl = reader.ReadLine();
                        } while (varDecl.Trim() == String.Empty);
                        
                        // find left bracket
                        lindex = varDecl.IndexOf('[');
                        // The name is the text before the first bracket, e.g. sst from sst[5], so
                        // the line must contain a bracket for Substring to succeed.
                        string thename = varDecl.Substring(0, lindex);
                        // FindRequestedVariable throws for a name that was not requested, and the
                        // catch turns that into skipping the block up to the next exactly empty
                        // line.
                        try
                        {
                            requestedVar = FindRequestedVariable(variables, thename);
                            break;
                        }
                        catch
                        {
                            // if the variable hasn't been found, read until the next blank line
                            do
                            {
                                if (reader.EndOfStream)
                                    throw new System.Exception("THREDDS Response: some of requested variables not found");
                                varDecl = reader.ReadLine();
                            } while (varDecl != String.Empty);
                        }
                    }

                    

                    // The requested variable's shape, not the header text, decides how the header
                    // is read.
                    if (requestedVar.IsTwoDimensional)
                    {
                        int rindex = varDecl.IndexOf(']'); // 'rindex' is right bracket position
                        int dim1 = int.Parse(varDecl.Substring(lindex + 1, rindex - lindex - 1));
                        int rindex2 = varDecl.IndexOf(']', rindex + 1);
                        // For img[3][4], lindex 3 and rindex 5 give dim1 3; rindex2 is 8, and
                        // starting at rindex+2 skips the '][' so dim2 is 4.
                        int dim2 = int.Parse(varDecl.Substring(rindex + 2, rindex2 - rindex - 2));
                        this.variables[i] = ReadVariable(reader, requestedVar, dim1, dim2);
                    }
                    else
                    {
                        int rindex = varDecl.IndexOf(']'); // 'rindex' is right bracket position
                        // For sst[5], lindex is 3 and rindex is 5, and the single character
                        // between them parses to 5.
                        int dim1 = int.Parse(varDecl.Substring(lindex + 1, rindex - lindex - 1));
                        this.variables[i] = ReadVariable(reader, requestedVar, dim1);
                    }
                }
            }
        }

        /// <summary>
        /// Exact, case-sensitive match on the requested name; ParseStream uses the exception as its
        /// not-found signal.
        /// </summary>
        private static ThreddsRequest.ThreddsRequestVariable 
                                FindRequestedVariable(List<ThreddsRequest.ThreddsRequestVariable> list, string name)
        {
            foreach (ThreddsRequest.ThreddsRequestVariable v in list)
            {
                if (v.name == name) return v;
            }
            throw new System.Exception("Not requested variable found");
        }


        /// <summary>
        /// Dispatches on the requested type; each reader consumes exactly one line of
        /// comma-separated values.
        /// </summary>
        private ThreddsVariable ReadVariable(StreamReader r, ThreddsRequest.ThreddsRequestVariable inVar, int count)
        {
            if (inVar.type == typeof(int))
                return ReadInt32Variable(r, inVar, count);
            else
                if (inVar.type == typeof(double))
                    return ReadReal64Variable(r, inVar, count);
                else
                    if (inVar.type == typeof(float))
                        return ReadReal32Variable(r, inVar, count);
                    else if (inVar.type == typeof(byte))
                        return ReadInt8Variable(r, inVar, count);
                    else throw new System.Exception("THREDDS Response: used variable type is not supported (" +
                                                    inVar.type.ToString() + ")");
        }
        /// <summary>
        /// Two-dimensional text data is supported only for bytes; every other type throws.
        /// </summary>
        private ThreddsVariable ReadVariable(StreamReader r, ThreddsRequest.ThreddsRequestVariable inVar, int count1, int count2)
        {
            if (inVar.type == typeof(byte))
                return ReadInt8Variable2(r, inVar, count1, count2);
            throw new System.Exception("THREDDS Response: used variable type is not supported (" +
                                                    inVar.type.ToString() + ")");
        }

        private ThreddsVariable ReadInt8Variable(StreamReader r, ThreddsRequest.ThreddsRequestVariable inVar, int count)
        {
            // The default parse style accepts the space after each comma, and byte.Parse throws
            // for text outside 0..255.
            string s = r.ReadLine();
            string[] strings = s.Split(',');
            CheckValueCount(strings, count);
            byte[] values = new byte[count];
            for (int i = 0; i < count; i++)
            {
                values[i] = byte.Parse(strings[i]);
            }
            // The stored index range is the requested one; only the value count comes from the
            // response header.
            return new ThreddsVariable(inVar.name, inVar.type, inVar.min, inVar.max, inVar.stride, values);
        }

        private ThreddsVariable ReadInt8Variable2(StreamReader r, ThreddsRequest.ThreddsRequestVariable inVar, int count1, int count2)
        {
            // All count1 row lines are read first. Each row needs count2+1 fields because its
            // first field is skipped, so a row such as [0], 7, 8, 9 with count2 3 yields 7, 8, 9.
            if (count1 < 0 || count2 < 0)
                throw new System.Exception("THREDDS Response: wrong variable dimensions");
            List<string[]> rows = new List<string[]>();
            for (int i = 0; i < count1; i++)
            {
                string s = r.ReadLine();
                if (s == null)
                    throw new System.Exception("THREDDS Response: unexpected end of data");
                string[] strings = s.Split(',');
                CheckValueCount(strings, count2 + 1);
                rows.Add(strings);
            }
            byte[,] values = new byte[count1, count2];
            for (int i = 0; i < count1; i++)
            {
                string[] strings = rows[i];
                for (int j = 0; j < count2; j++)
                {
                    values[i, j] = byte.Parse(strings[j+1]);
                }
                    
            }
            return new ThreddsVariable(inVar.name, inVar.type, inVar.min, inVar.max, inVar.stride,
                                        inVar.min2, inVar.max2, inVar.stride2, values);
        }

        /// <summary>
        /// At least count fields are required; extra fields are ignored, and a negative count also
        /// throws.
        /// </summary>
        private static void CheckValueCount(string[] strings, int count)
        {
            if (count < 0 || strings.Length < count)
                throw new System.Exception("THREDDS Response: fewer values than declared");
        }

        private ThreddsVariable ReadReal32Variable(StreamReader r, ThreddsRequest.ThreddsRequestVariable inVar, int count)
        {
            string s = r.ReadLine();
            string[] strings = s.Split(',');
            CheckValueCount(strings, count);
            float[] values = new float[count];
            for (int i = 0; i < count; i++)
            {
                // Invariant culture makes parsing independent of the machine's regional number
                // settings.
                values[i] = float.Parse(strings[i], System.Globalization.CultureInfo.InvariantCulture);
            }
            return new ThreddsVariable(inVar.name, inVar.type, inVar.min, inVar.max, inVar.stride, values);
        }
        private ThreddsVariable ReadReal64Variable(StreamReader r, ThreddsRequest.ThreddsRequestVariable inVar, int count)
        {
            string s = r.ReadLine();
            string[] strings = s.Split(',');
            CheckValueCount(strings, count);
            double[] values = new double[count];
            for (int i = 0; i < count; i++)
            {
                values[i] = double.Parse(strings[i], System.Globalization.CultureInfo.InvariantCulture);
            }
            return new ThreddsVariable(inVar.name, inVar.type, inVar.min, inVar.max, inVar.stride, values);
        }
        private ThreddsVariable ReadInt32Variable(StreamReader r, ThreddsRequest.ThreddsRequestVariable inVar, int count)
        {
            string s = r.ReadLine();
            string[] strings = s.Split(',');
            CheckValueCount(strings, count);
            int[] values = new int[count];
            for (int i = 0; i < count; i++)
            {
                values[i] = int.Parse(strings[i]);
            }
            return new ThreddsVariable(inVar.name, inVar.type, inVar.min, inVar.max, inVar.stride, values);
        }

    }

    /// <summary>
    /// Binary responses carry their own dataset description, so the variables come from that
    /// description and not from the request list.
    /// </summary>
    public class ThreddsResponseBinary : ThreddsResponse
    {
        #region Constructors

        internal ThreddsResponseBinary(Stream responseStream, List<ThreddsRequest.ThreddsRequestVariable> variables)
            : base(variables.Count)
        {
            string binResponsePath = null;
            try
            {
                int readCount;
                int totalCount = 0;

                // The response is buffered to a temporary file because EnsureAvailable needs
                // Length and Position, which a network stream cannot report. The finally block
                // deletes the file even when parsing throws.
                binResponsePath = System.IO.Path.GetTempFileName();
                using (Stream outStream = new FileStream(binResponsePath, FileMode.Create, FileAccess.ReadWrite))
                {
                    using (Stream inStream = responseStream)
                    {
                        // Copies in 100 KB blocks until Read returns 0; the final zero-length
                        // write adds nothing.
                        byte[] block = new byte[102400];
                        do
                        {
                            readCount = inStream.Read(block, 0, block.Length);
                            outStream.Write(block, 0, readCount);
                            totalCount += readCount;
                        }
                        while (readCount != 0);


                    }
                    outStream.Seek(0, SeekOrigin.Begin);
                    // From here on the temp file is parsed: first its description text, then, from
                    // wherever the parser left the stream, the lines up to Data:.
                    responseStream = outStream;

                    List<ThreddsVariable> vars = ThreddsResponse.ParseDDS(responseStream);
                    // The result follows the description's variables and order and replaces the
                    // array sized from the request list, which served only as a count.
                    this.variables = vars.ToArray();
                    using (BinaryReader reader = new BinaryReader(responseStream, Encoding.UTF8))
                    {
                        // skip this textual Dataset reprezentation
                        do
                        {
                        } while (ReadLine(reader) != "Data:");


                        // Values are read in description order, each array starting right after
                        // the previous one and its padding.
                        for (int i = 0; i < this.variables.Length; i++)
                        {

                            ReadVariable(reader, this.variables[i]);

                        }

                    }

                }
            }
            finally
            {
                if (binResponsePath != null)
                    System.IO.File.Delete(binResponsePath);
            }

            
        }

        #endregion


        #region Lowel Level Stuff

        /// <summary>
        /// Dispatches on the type declared in the description, since binary variables come from
        /// ParseDDS.
        /// </summary>
        private void ReadVariable(BinaryReader r, ThreddsVariable inVar)
        {
            if (inVar.Type == typeof(int))
                ReadInt32Variable(r, inVar);
            else
                if (inVar.Type == typeof(double))
                    ReadReal64Variable(r, inVar);
                else
                    if (inVar.Type == typeof(float))
                        ReadReal32Variable(r, inVar);
                    else if (inVar.Type == typeof(byte))
                        ReadInt8Variable(r, inVar);
                    else throw new System.Exception("THREDDS Response: used variable type is not supported (" +
                                                    inVar.Type.ToString() + ")");
        }

        /// <summary>
        /// Compares against the bytes left in the base stream, so a header that claims more data
        /// than the file holds throws before the array is allocated.
        /// </summary>
        private static void EnsureAvailable(BinaryReader r, long byteCount)
        {
            Stream s = r.BaseStream;
            if (byteCount < 0 || byteCount > s.Length - s.Position)
                throw new System.Exception("Error readings DODS format - data is shorter than declared");
        }

        /// <summary>
        /// Values are big-endian, as in XDR. Each 4-byte group is written into the destination in
        /// reverse order, so bytes 00 00 01 02 become 258 on a little-endian host.
        /// </summary>
        private unsafe void ReadArray(System.IO.BinaryReader r, int[] dst)
        {
            EnsureAvailable(r, (long)sizeof(int) * dst.Length);
            byte[] bytes = r.ReadBytes(sizeof(int) * dst.Length);
            if (bytes.Length < sizeof(int) * dst.Length)
                throw new EndOfStreamException();
            fixed (int* pith = &dst[0])
            fixed (byte* pbytes = &bytes[0])
            {
                byte* ith = (byte*)pith;
                byte* bytearray = pbytes;
                for (int i = 0; i < dst.Length; i++)
                {
                    ith[3] = *bytearray++;
                    ith[2] = *bytearray++;
                    ith[1] = *bytearray++;
                    ith[0] = *bytearray++;
                    ith += 4;
                }
            }
        }

        /// <summary>
        /// The same reversal is applied to 8-byte groups for doubles.
        /// </summary>
        private unsafe void ReadArray(System.IO.BinaryReader r, double[] dst)
        {
            EnsureAvailable(r, (long)sizeof(double) * dst.Length);
            byte[] bytes = r.ReadBytes(sizeof(double) * dst.Length);
            if (bytes.Length < sizeof(double) * dst.Length)
                throw new EndOfStreamException();
            fixed (double* pith = &dst[0])
            fixed (byte* pbytes = &bytes[0])
            {
                byte* ith = (byte*)pith;
                byte* bytearray = pbytes;
                for (int i = 0; i < dst.Length; i++)
                {
                    ith[7] = *bytearray++;
                    ith[6] = *bytearray++;
                    ith[5] = *bytearray++;
                    ith[4] = *bytearray++;
                    ith[3] = *bytearray++;
                    ith[2] = *bytearray++;
                    ith[1] = *bytearray++;
                    ith[0] = *bytearray++;

                    ith += 8;
                }
            }
        }

        private unsafe void ReadArray(System.IO.BinaryReader r, float[] dst)
        {
            EnsureAvailable(r, (long)sizeof(float) * dst.Length);
            byte[] bytes = r.ReadBytes(sizeof(float) * dst.Length);
            if (bytes.Length < sizeof(float) * dst.Length)
                throw new EndOfStreamException();
            fixed (float* pith = &dst[0])
            fixed (byte* pbytes = &bytes[0])
            {
                byte* ith = (byte*)pith;
                byte* bytearray = pbytes;
                for (int i = 0; i < dst.Length; i++)
                {
                    ith[3] = *bytearray++;
                    ith[2] = *bytearray++;
                    ith[1] = *bytearray++;
                    ith[0] = *bytearray++;
                    ith += 4;
                }
            }
        }

        /// <summary>
        /// Fills the array row by row, looping because Read may return fewer bytes than asked; a
        /// return of 0 means end of stream and throws.
        /// </summary>
        private void ReadArray(System.IO.BinaryReader r, byte[,] dst)
        {
            int dim0 = dst.GetLength(0);
            int dim1 = dst.GetLength(1);

            byte[] bytes = new byte[dim1];

            for (int i = 0; i < dim0; i++)
            {
                int ndx = 0;
                while (ndx < dim1)
                {
                    int n = r.Read(bytes, ndx, dim1 - ndx);
                    if (n <= 0)
                        throw new EndOfStreamException();
                    ndx += n;
                }

                for (int j = 0; j < dim1; j++)
                    dst[i, j] = bytes[j];
            }
        }



        /// <summary>
        /// Reads and discards the two big-endian 4-byte integers that precede each array; their
        /// values are not compared with the variable's shape.
        /// </summary>
        private void CheckDimensions(BinaryReader r, ThreddsVariable v)
        {
            int[] dims = new int[2];
            ReadArray(r, dims);
        }

        private void ReadInt8Variable(BinaryReader r, ThreddsVariable var)
        {
            CheckDimensions(r, var);
            if(var.Dimensions == 1)
            {
                EnsureAvailable(r, var.Length);
                var.Data = r.ReadBytes(var.Length);
            }
            else
                if (var.Dimensions == 2)
                {
                    // A two-dimensional byte variable holds (max0+1)*(max1+1) bytes read
                    // row-major, e.g. 3 x 4 gives 12.
                    EnsureAvailable(r, (long)(var.GetMax(0) + 1) * (var.GetMax(1) + 1));
                    byte[,] data = new byte[var.GetMax(0) + 1, var.GetMax(1) + 1];
                    ReadArray(r, data);
                    var.Data = data;
                    
                }
                else throw new System.Exception("Error readings DODS format - more than two dimensions is not supported");
            // Byte arrays are padded to a multiple of 4 bytes. A Length of 5 gives pad 3, and
            // those bytes are read and dropped; a multiple of 4 gives pad 4, and nothing is read.
            int pad = 4 - (var.Length % 4);
            if (pad != 4)
            {
                byte[] padding = r.ReadBytes(pad);
            }
        }

        private void ReadReal32Variable(BinaryReader r, ThreddsVariable var)
        {
            CheckDimensions(r, var);    
            // All dimensions are read, row by row, into one array: a [2][3] variable gives 6
            // values, so the next variable starts right after them.
            int count = var.Length;
            EnsureAvailable(r, (long)sizeof(float) * count);
            float[] values = new float[count];
            ReadArray(r, values);
            var.Data = values;
        }
        private void ReadReal64Variable(BinaryReader r, ThreddsVariable var)
        {

            CheckDimensions(r, var);    
            int count = var.Length;
            EnsureAvailable(r, (long)sizeof(double) * count);
            double[] values = new double[count];
            ReadArray(r, values);
            var.Data = values;
        }
        private void ReadInt32Variable(BinaryReader r, ThreddsVariable var)
        {

            CheckDimensions(r, var);    
            int count = var.Length;
            EnsureAvailable(r, (long)sizeof(int) * count);
            int[] values = new int[count];
            ReadArray(r, values);
            var.Data = values;
        }

        #endregion

        #region MyReader
        /// <summary>
        /// Reads single characters through the UTF-8 reader up to '\n', which is dropped while a
        /// preceding '\r' stays in the text. ReadChar throws EndOfStreamException if no newline
        /// remains, so a response without a Data: line fails here.
        /// </summary>
        private string ReadLine(BinaryReader reader)
        {
            StringBuilder sb = new StringBuilder();

            char ch;
            while ((ch = reader.ReadChar()) != '\n')
            {
                sb = sb.Append(ch);
            }
            return sb.ToString();
        }
        #endregion
    }
}
