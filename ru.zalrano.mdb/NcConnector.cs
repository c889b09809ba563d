/*
 * Maps integer handles to open SQL Server connections and exposes static functions that read and
 * write named variables stored in those databases. nc_open opens a connection, stores it in a
 * static table under a new id, and every later call uses that id to find its connection, so
 * nc_open must come first and nc_close last. Each read finds the variable's name by id in the
 * variables table, turns start, count and stride into space-separated index strings, asks
 * GenericConnector for the result size, and fills a byte buffer that is then decoded into the
 * requested numeric type. Each write encodes its values into bytes the same way and stores them
 * with AppendData or AppendChunk, depending on a per-variable attribute. GetDataWork holds the
 * arguments for one GetDataLocal call so the read can run on a separate connection.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Collections;
using System.Runtime.CompilerServices;

namespace ru.zalrano.mdb 
{
	
	public class NcConnector
	{
		/// <summary>
		/// Handle table shared by all methods. Keys are the ints issued by nc_open and values are
		/// open SqlConnection objects; nc_close removes its entry.
		/// </summary>
		static private Hashtable connections = new Hashtable();
		/// <summary>
		/// Last handle issued. It is incremented before use, so the first handle is 1, and ids are
		/// not reused while the process runs.
		/// </summary>
		static int lastId = 0;

		/// <summary>
		/// Has no effect; all state and methods are static.
		/// </summary>
		public NcConnector()
		{
		}

		/// <summary>
		/// path is passed straight to SqlConnection as a connection string, and omode is not read.
		/// Open runs before lastId is incremented, so if Open throws, no id is used up and nothing
		/// is added to the table.
		/// </summary>
		public static int nc_open(string path, int omode, out int ncid)
		{
			SqlConnection db = new SqlConnection(path);
			db.Open();
			lastId++;
			connections.Add(lastId, db);
			ncid = lastId;
			return (int) MdbError.NC_NOERR;
		}

		/// <summary>
		/// An unknown ncid makes the Hashtable indexer return null, and the Close call then throws.
		/// Only a successful close removes the handle.
		/// </summary>
		public static int nc_close(int ncid)
		{
			SqlConnection db = (SqlConnection) connections[ncid];
			db.Close();
			db.Dispose();
			connections.Remove(ncid);
			return (int) MdbError.NC_NOERR;
		}

		public static int nc_inq_varid(int ncid, string name, out int varid)
		{
			SqlConnection db = (SqlConnection) connections[ncid];
			string sql = "SELECT [var_id] FROM [variables] WHERE [var_name] = @name";
			using (SqlCommand cmd = new SqlCommand(sql, db)) {
				cmd.Parameters.AddWithValue("@name", name);
				object id = cmd.ExecuteScalar();
				// ExecuteScalar returns null when no row matches; in that case the caller gets
				// varid -1 and NC_ENOTVAR instead of an exception.
				if (id == null) {
					varid = -1;
					return (int) MdbError.NC_ENOTVAR;
				}
				varid = (int) id;
			}
			return (int) MdbError.NC_NOERR;
		}
		/// <summary>
		/// The byte read is the base of every typed read. The name lookup result is passed on
		/// unchecked, so an unknown varid gives GenericConnector a null name.
		/// </summary>
		public static int nc_get_vars_byte(int ncid, int varid, int[] start, int[] count, int[] stride, out byte[] b)
		{
			SqlConnection db = (SqlConnection) connections[ncid];
			string name = null;
			string sql = "SELECT [var_name] FROM [variables] WHERE [var_id] = @id";
			using (SqlCommand cmd = new SqlCommand(sql, db)) {
				cmd.Parameters.AddWithValue("@id", varid);
				name = (string) cmd.ExecuteScalar();
			}

			string strMin = "";
			string strMax = "";
			string strStride = "";
			
			// Builds inclusive per-dimension bounds. For example, start {2,0}, count {3,4} and
			// stride {2,1} give strMin "2 0", strMax "6 3" (2+2*2 and 0+1*3) and strStride "2 1".
			for (int i = 0; i < start.Length; i++) {
				strMin += start[i];
				strMax += (start[i] + stride[i] * (count[i] - 1));
				strStride += stride[i];
				// A space is added only between entries, so the strings have no trailing
				// separator.
				if (i != start.Length - 1) {
					strMin += " ";
					strMax += " ";
					strStride += " ";
				}
			}
			// GetResultSize sets the buffer length, and GetDataLocal fills that same array in
			// place, so both calls must get identical arguments.
			b = new byte[GenericConnector.GetResultSize(name, strMin, strMax, strStride, db)];

			GenericConnector.GetDataLocal(b, name, strMin, strMax, strStride, db);

			return (int) MdbError.NC_NOERR;
		}

		/// <summary>
		/// Same range building and fetch as the byte read, followed by decoding the raw bytes two
		/// at a time.
		/// </summary>
		public static int nc_get_vars_short(int ncid, int varid, int[] start, int[] count, int[] stride, out short[] s)
		{
			SqlConnection db = (SqlConnection) connections[ncid];
			string name = null;
			string sql = "SELECT [var_name] FROM [variables] WHERE [var_id] = @id";
			using (SqlCommand cmd = new SqlCommand(sql, db)) {
				cmd.Parameters.AddWithValue("@id", varid);
				name = (string) cmd.ExecuteScalar();
			}

			string strMin = "";
			string strMax = "";
			string strStride = "";
			
			for (int i = 0; i < start.Length; i++) 
			{
				strMin += start[i];
				strMax += (start[i] + stride[i] * (count[i] - 1));
				strStride += stride[i];
				if (i != start.Length - 1) 
				{
					strMin += " ";
					strMax += " ";
					strStride += " ";
				}
			}
			byte[] b = new byte[GenericConnector.GetResultSize(name, strMin, strMax, strStride, db)];

			GenericConnector.GetDataLocal(b, name, strMin, strMax, strStride, db);

			// One short per two bytes. An 8-byte result gives 4 elements.
			s = new short[b.Length / 2];

			// i steps through the bytes by the element size while j counts elements. BitConverter
			// uses the machine's byte order, which matches the encoding used by the put methods.
			for (int i = 0, j = 0; i < b.Length; j++, i += 2) 
			{
				s[j] = BitConverter.ToInt16(b, i);

			}
			return (int) MdbError.NC_NOERR;
		}

		/// <summary>
		/// The out array is named i, so the loops here use j and k as their indexes.
		/// </summary>
		public static int nc_get_vars_int(int ncid, int varid, int[] start, int[] count, int[] stride, out int[] i)
		{
			SqlConnection db = (SqlConnection) connections[ncid];
			string name = null;
			string sql = "SELECT [var_name] FROM [variables] WHERE [var_id] = @id";
			using (SqlCommand cmd = new SqlCommand(sql, db)) 
			{
				cmd.Parameters.AddWithValue("@id", varid);
				name = (string) cmd.ExecuteScalar();
			}

			string strMin = "";
			string strMax = "";
			string strStride = "";
			
			for (int j = 0; j < start.Length; j++) 
			{
				strMin += start[j];
				strMax += (start[j] + stride[j] * (count[j] - 1));
				strStride += stride[j];
				if (j != start.Length - 1) 
				{
					strMin += " ";
					strMax += " ";
					strStride += " ";
				}
			}
			byte[] b = new byte[GenericConnector.GetResultSize(name, strMin, strMax, strStride, db)];

			GenericConnector.GetDataLocal(b, name, strMin, strMax, strStride, db);

			// Four bytes per int. A 12-byte result gives 3 elements.
			i = new int[b.Length / 4];

			for (int j = 0, k = 0; j < b.Length; k++, j += 4) 
			{
				i[k] = BitConverter.ToInt32(b, j);

			}
			return (int) MdbError.NC_NOERR;
		}

		/// <summary>
		/// Same read path, decoding eight bytes per long.
		/// </summary>
		public static int nc_get_vars_long(int ncid, int varid, int[] start, int[] count, int[] stride, out long[] l)
		{
			SqlConnection db = (SqlConnection) connections[ncid];
			string name = null;
			string sql = "SELECT [var_name] FROM [variables] WHERE [var_id] = @id";
			using (SqlCommand cmd = new SqlCommand(sql, db)) 
			{
				cmd.Parameters.AddWithValue("@id", varid);
				name = (string) cmd.ExecuteScalar();
			}

			string strMin = "";
			string strMax = "";
			string strStride = "";
			
			for (int i = 0; i < start.Length; i++) 
			{
				strMin += start[i];
				strMax += (start[i] + stride[i] * (count[i] - 1));
				strStride += stride[i];
				if (i != start.Length - 1) 
				{
					strMin += " ";
					strMax += " ";
					strStride += " ";
				}
			}
			byte[] b = new byte[GenericConnector.GetResultSize(name, strMin, strMax, strStride, db)];

			GenericConnector.GetDataLocal(b, name, strMin, strMax, strStride, db);

			l = new long[b.Length / 8];

			for (int i = 0, j = 0; i < b.Length; j++, i += 8) 
			{
				l[j] = BitConverter.ToInt64(b, i);

			}
			return (int) MdbError.NC_NOERR;
		}

		/// <summary>
		/// Same read path, decoding four bytes per float.
		/// </summary>
		public static int nc_get_vars_float(int ncid, int varid, int[] start, int[] count, int[] stride, out float[] f)
		{
			SqlConnection db = (SqlConnection) connections[ncid];
			string name = null;
			string sql = "SELECT [var_name] FROM [variables] WHERE [var_id] = @id";
			using (SqlCommand cmd = new SqlCommand(sql, db)) 
			{
				cmd.Parameters.AddWithValue("@id", varid);
				name = (string) cmd.ExecuteScalar();
			}

			string strMin = "";
			string strMax = "";
			string strStride = "";
			
			for (int i = 0; i < start.Length; i++) 
			{
				strMin += start[i];
				strMax += (start[i] + stride[i] * (count[i] - 1));
				strStride += stride[i];
				if (i != start.Length - 1) 
				{
					strMin += " ";
					strMax += " ";
					strStride += " ";
				}
			}
			byte[] b = new byte[GenericConnector.GetResultSize(name, strMin, strMax, strStride, db)];

			GenericConnector.GetDataLocal(b, name, strMin, strMax, strStride, db);

			f = new float[b.Length / 4];

			for (int i = 0, j = 0; i < b.Length; j++, i += 4) 
			{
				f[j] = BitConverter.ToSingle(b, i);

			}
			return (int) MdbError.NC_NOERR;
		}

		/// <summary>
		/// Same read path, decoding eight bytes per double.
		/// </summary>
		public static int nc_get_vars_double(int ncid, int varid, int[] start, int[] count, int[] stride, out double[] d)
		{
			SqlConnection db = (SqlConnection) connections[ncid];
			string name = null;
			string sql = "SELECT [var_name] FROM [variables] WHERE [var_id] = @id";
			using (SqlCommand cmd = new SqlCommand(sql, db)) 
			{
				cmd.Parameters.AddWithValue("@id", varid);
				name = (string) cmd.ExecuteScalar();
			}

			string strMin = "";
			string strMax = "";
			string strStride = "";
			
			for (int i = 0; i < start.Length; i++) {
				strMin += start[i];
				strMax += (start[i] + stride[i] * (count[i] - 1));
				strStride += stride[i];
				if (i != start.Length - 1) 
				{
					strMin += " ";
					strMax += " ";
					strStride += " ";
				}
			}
			byte[] b = new byte[GenericConnector.GetResultSize(name, strMin, strMax, strStride, db)];

			GenericConnector.GetDataLocal(b, name, strMin, strMax, strStride, db);

			d = new double[b.Length / 8];

			for (int i = 0, j = 0; i < b.Length; j++, i += 8) 
			{
				d[j] = BitConverter.ToDouble(b, i);

			}
			return (int) MdbError.NC_NOERR;
		}

		/// <summary>
		/// For writes, strMax is start + count - 1 with no stride, so the region is contiguous. For
		/// example, start {5} and count {10} give "5" and "14". The byte array is passed on as
		/// given; its length is not compared with count.
		/// </summary>
		public static int nc_put_vara_byte(int ncid, int varid, int[] start, int[] count, byte[] b)
		{
			SqlConnection db = (SqlConnection) connections[ncid];
			string name = null;
			string sql = "SELECT [var_name] FROM [variables] WHERE [var_id] = @id";
			using (SqlCommand cmd = new SqlCommand(sql, db)) 
			{
				cmd.Parameters.AddWithValue("@id", varid);
				name = (string) cmd.ExecuteScalar();
			}

			string strMin = "";
			string strMax = "";
			
			for (int i = 0; i < start.Length; i++) {
				strMin += start[i];
				strMax += (start[i] + (count[i] - 1));
				if (i != start.Length - 1) 
				{
					strMin += " ";
					strMax += " ";
				}
			}

			// If the variable has a DefaultAppendDimension attribute, its value is parsed as a
			// dimension index and the data goes to AppendData. Otherwise the block is written with
			// AppendChunk. A value that is not numeric makes int.Parse throw before anything is
			// written.
			string sAppendDim = GenericConnector.GetAttributeAsString(name, "DefaultAppendDimension", db);		
			if (sAppendDim != null) {
				int appendDim = int.Parse(sAppendDim);
				GenericConnector.AppendData(name, strMin, strMax, b, appendDim, db);
			} 
			else {
				GenericConnector.AppendChunk(name, strMin, strMax, b, db);
			}

			return (int) MdbError.NC_NOERR;
		}

		/// <summary>
		/// The short write uses the same range strings and append choice as the byte write, after
		/// encoding the values.
		/// </summary>
		public static int nc_put_vara_short(int ncid, int varid, int[] start, int[] count, short[] s)
		{
			SqlConnection db = (SqlConnection) connections[ncid];
			string name = null;
			string sql = "SELECT [var_name] FROM [variables] WHERE [var_id] = @id";
			using (SqlCommand cmd = new SqlCommand(sql, db)) 
			{
				cmd.Parameters.AddWithValue("@id", varid);
				name = (string) cmd.ExecuteScalar();
			}

			string strMin = "";
			string strMax = "";
			
			for (int i = 0; i < start.Length; i++) {
				strMin += start[i];
				strMax += (start[i] + (count[i] - 1));
				if (i != start.Length - 1) 
				{
					strMin += " ";
					strMax += " ";
				}
			}

			// Each short becomes two bytes at offset i*2, in the byte order the short read
			// expects.
			byte[] b = new byte[s.Length * 2];
			for (int i = 0; i < s.Length; i++) 
			{
				Array.Copy(BitConverter.GetBytes(s[i]), 0, b, i * 2, 2);
			}			

			string sAppendDim = GenericConnector.GetAttributeAsString(name, "DefaultAppendDimension", db);		
			if (sAppendDim != null) {
				int appendDim = int.Parse(sAppendDim);
				GenericConnector.AppendData(name, strMin, strMax, b, appendDim, db);
			} 
			else {
				GenericConnector.AppendChunk(name, strMin, strMax, b, db);
			}

			return (int) MdbError.NC_NOERR;
		}
		/// <summary>
		/// The int write packs four bytes per value before the same append choice.
		/// </summary>
		public static int nc_put_vara_int(int ncid, int varid, int[] start, int[] count, int[] i)
		{
			SqlConnection db = (SqlConnection) connections[ncid];
			string name = null;
			string sql = "SELECT [var_name] FROM [variables] WHERE [var_id] = @id";
			using (SqlCommand cmd = new SqlCommand(sql, db)) 
			{
				cmd.Parameters.AddWithValue("@id", varid);
				name = (string) cmd.ExecuteScalar();
			}

			string strMin = "";
			string strMax = "";
			
			for (int j = 0; j < start.Length; j++) 
			{
				strMin += start[j];
				strMax += (start[j] + (count[j] - 1));
				if (j != start.Length - 1) 
				{
					strMin += " ";
					strMax += " ";
				}
			}

			// Element j goes to offsets j*4 through j*4+3. For example, 3 ints produce a 12-byte
			// buffer.
			byte[] b = new byte[i.Length * 4];
			for (int j = 0; j < i.Length; j++) 
			{
				Array.Copy(BitConverter.GetBytes(i[j]), 0, b, j * 4, 4);
			}			

			string sAppendDim = GenericConnector.GetAttributeAsString(name, "DefaultAppendDimension", db);		
			if (sAppendDim != null) 
			{
				int appendDim = int.Parse(sAppendDim);
				GenericConnector.AppendData(name, strMin, strMax, b, appendDim, db);
			} 
			else 
			{
				GenericConnector.AppendChunk(name, strMin, strMax, b, db);
			}

			return (int) MdbError.NC_NOERR;
		}
		/// <summary>
		/// The long write packs eight bytes per value.
		/// </summary>
		public static int nc_put_vara_long(int ncid, int varid, int[] start, int[] count, long[] l)
		{
			SqlConnection db = (SqlConnection) connections[ncid];
			string name = null;
			string sql = "SELECT [var_name] FROM [variables] WHERE [var_id] = @id";
			using (SqlCommand cmd = new SqlCommand(sql, db)) 
			{
				cmd.Parameters.AddWithValue("@id", varid);
				name = (string) cmd.ExecuteScalar();
			}

			string strMin = "";
			string strMax = "";
			
			for (int i = 0; i < start.Length; i++) 
			{
				strMin += start[i];
				strMax += (start[i] + (count[i] - 1));
				if (i != start.Length - 1) 
				{
					strMin += " ";
					strMax += " ";
				}
			}

			byte[] b = new byte[l.Length * 8];
			for (int i = 0; i < l.Length; i++) 
			{
				Array.Copy(BitConverter.GetBytes(l[i]), 0, b, i * 8, 8);
			}			

			string sAppendDim = GenericConnector.GetAttributeAsString(name, "DefaultAppendDimension", db);		
			if (sAppendDim != null) {
				int appendDim = int.Parse(sAppendDim);
				GenericConnector.AppendData(name, strMin, strMax, b, appendDim, db);
			} 
			else {
				GenericConnector.AppendChunk(name, strMin, strMax, b, db);
			}

			return (int) MdbError.NC_NOERR;
		}

		/// <summary>
		/// The float write packs four bytes per value.
		/// </summary>
		public static int nc_put_vara_float(int ncid, int varid, int[] start, int[] count, float[] f)
		{
			SqlConnection db = (SqlConnection) connections[ncid];
			string name = null;
			string sql = "SELECT [var_name] FROM [variables] WHERE [var_id] = @id";
			using (SqlCommand cmd = new SqlCommand(sql, db)) 
			{
				cmd.Parameters.AddWithValue("@id", varid);
				name = (string) cmd.ExecuteScalar();
			}

			string strMin = "";
			string strMax = "";
			
			for (int i = 0; i < start.Length; i++) 
			{
				strMin += start[i];
				strMax += (start[i] + (count[i] - 1));
				if (i != start.Length - 1) 
				{
					strMin += " ";
					strMax += " ";
				}
			}

			byte[] b = new byte[f.Length * 4];
			for (int i = 0; i < f.Length; i++) 
			{
				Array.Copy(BitConverter.GetBytes(f[i]), 0, b, i * 4, 4);
			}			

			string sAppendDim = GenericConnector.GetAttributeAsString(name, "DefaultAppendDimension", db);		
			if (sAppendDim != null) {
				int appendDim = int.Parse(sAppendDim);
				GenericConnector.AppendData(name, strMin, strMax, b, appendDim, db);
			} 
			else {
				GenericConnector.AppendChunk(name, strMin, strMax, b, db);
			}

			return (int) MdbError.NC_NOERR;
		}
		/// <summary>
		/// The double write packs eight bytes per value.
		/// </summary>
		public static int nc_put_vara_double(int ncid, int varid, int[] start, int[] count, double[] d)
		{
			SqlConnection db = (SqlConnection) connections[ncid];
			string name = null;
			string sql = "SELECT [var_name] FROM [variables] WHERE [var_id] = @id";
			using (SqlCommand cmd = new SqlCommand(sql, db)) 
			{
				cmd.Parameters.AddWithValue("@id", varid);
				name = (string) cmd.ExecuteScalar();
			}

			string strMin = "";
			string strMax = "";
			
			for (int i = 0; i < start.Length; i++) 
			{
				strMin += start[i];
				strMax += (start[i] + (count[i] - 1));
				if (i != start.Length - 1) 
				{
					strMin += " ";
					strMax += " ";
				}
			}

			byte[] b = new byte[d.Length * 8];
			for (int i = 0; i < d.Length; i++) 
			{
				Array.Copy(BitConverter.GetBytes(d[i]), 0, b, i * 8, 8);
			}			

			string sAppendDim = GenericConnector.GetAttributeAsString(name, "DefaultAppendDimension", db);		
			if (sAppendDim != null) 
			{
				int appendDim = int.Parse(sAppendDim);
				GenericConnector.AppendData(name, strMin, strMax, b, appendDim, db);
			} 
			else 
			{
				GenericConnector.AppendChunk(name, strMin, strMax, b, db);
			}

			return (int) MdbError.NC_NOERR;
		}
	}
	
	/// <summary>
	/// Captures the arguments of one GetDataLocal call so it can run later through a method with no
	/// parameters and no return value, the shape the ThreadStart delegate requires. The caller
	/// keeps a reference to result, which is filled in place.
	/// </summary>
	class GetDataWork 
	{
		private byte[] result;
		private string variable;
		private string strMin;
		private string strMax;
		private string strStride;

		/// <summary>
		/// A connection string rather than a SqlConnection, so each run opens its own connection
		/// instead of sharing one from the handle table.
		/// </summary>
		private string connectionString;

		public GetDataWork(byte[] result, string variable, string strMin, string strMax, string strStride, string connectionString) 
		{
			this.result = result;
			this.variable = variable;
			this.strMin = strMin;
			this.strMax = strMax;
			this.strStride = strStride;
			this.connectionString = connectionString;
		}

		public void ThreadStart() 
		{
			// The using block closes and disposes the connection whether GetDataLocal returns or
			// throws. Any exception is not caught here and ends the running thread.
			using (SqlConnection db = new SqlConnection(connectionString)) 
			{
				db.Open();
				GenericConnector.GetDataLocal(result, variable, strMin, strMax, strStride, db);
			}
		}
	}
}
