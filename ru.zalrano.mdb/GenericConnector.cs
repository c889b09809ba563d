/*
 * Manages a SQL Server database of multidimensional array variables from the client side. It
 * installs and removes the CLR assembly and the function and procedures bound to it, wraps those
 * procedures in parameterized calls, and reads sliced data back into a byte buffer the caller
 * supplies. Every method is static and runs its commands on the open SqlConnection it is given, so
 * the caller owns the connection and its lifetime. A read is sized first with GetResultSize, then
 * filled either by GetDataLocal, which unpacks chunk records from sp_GetData, or by
 * GetDataDistributed, which starts one thread for each registered server. Slice bounds are passed
 * as whitespace-separated strings of integers, with one token for each dimension.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data.SqlClient;

namespace ru.zalrano.mdb
{
    /// <summary>
    /// Holds no instance state; MIN and MAX are the column indices used in every [rank, 2] bounds
    /// array below.
    /// </summary>
    public class GenericConnector
    {
		/// <summary>
		/// Drops the function, each procedure and then the assembly. Each drop is guarded by IF
		/// EXISTS, so the method also works on a database where some or none of these objects are
		/// installed. The assembly comes last because SQL Server refuses to drop an assembly while
		/// any function or procedure still references it.
		/// </summary>
		public static void DeleteClrFunctions(SqlConnection cn) {
			String strSql = "";
			
			// OBJECT_ID yields NULL for an absent object, so the EXISTS test is false and the DROP
			// is skipped.
			strSql = "IF EXISTS (SELECT * FROM sys.objects WHERE object_id = OBJECT_ID(N'[dbo].[sp_AddDataServer]')) DROP PROCEDURE [dbo].[sp_AddDataServer]";
			using (SqlCommand cmd = new SqlCommand(strSql, cn)) {
				cmd.ExecuteNonQuery();
			}

			strSql = "IF EXISTS (SELECT * FROM sys.objects WHERE object_id = OBJECT_ID(N'[dbo].[fn_SubArray]')) DROP FUNCTION [dbo].[fn_SubArray]";
			using (SqlCommand cmd = new SqlCommand(strSql, cn)) {
				cmd.ExecuteNonQuery();
			}

			strSql = "IF EXISTS (SELECT * FROM sys.objects WHERE object_id = OBJECT_ID(N'[dbo].[sp_GetData]')) DROP PROCEDURE [dbo].[sp_GetData]";
			using (SqlCommand cmd = new SqlCommand(strSql, cn)) {
				cmd.ExecuteNonQuery();
			}

			strSql = "IF EXISTS (SELECT * FROM sys.objects WHERE object_id = OBJECT_ID(N'[dbo].[sp_AddDimension]')) DROP PROCEDURE [dbo].[sp_AddDimension]";
			using (SqlCommand cmd = new SqlCommand(strSql, cn)) {
				cmd.ExecuteNonQuery();
			}

			strSql = "IF EXISTS (SELECT * FROM sys.objects WHERE object_id = OBJECT_ID(N'[dbo].[sp_AddVariable]')) DROP PROCEDURE [dbo].[sp_AddVariable]";
			using (SqlCommand cmd = new SqlCommand(strSql, cn)) {
				cmd.ExecuteNonQuery();
			}

			strSql = "IF EXISTS (SELECT * FROM sys.objects WHERE object_id = OBJECT_ID(N'[dbo].[sp_DeleteDimension]')) DROP PROCEDURE [dbo].[sp_DeleteDimension]";
			using (SqlCommand cmd = new SqlCommand(strSql, cn)) {
				cmd.ExecuteNonQuery();
			}

			strSql = "IF EXISTS (SELECT * FROM sys.objects WHERE object_id = OBJECT_ID(N'[dbo].[sp_DeleteVariable]')) DROP PROCEDURE [dbo].[sp_DeleteVariable]";
			using (SqlCommand cmd = new SqlCommand(strSql, cn)) {
				cmd.ExecuteNonQuery();
			}

			strSql = "IF EXISTS (SELECT * FROM sys.objects WHERE object_id = OBJECT_ID(N'[dbo].[sp_AppendChunk]')) DROP PROCEDURE [dbo].[sp_AppendChunk]";
			using (SqlCommand cmd = new SqlCommand(strSql, cn)) {
				cmd.ExecuteNonQuery();
			}

			strSql = "IF EXISTS (SELECT * FROM sys.objects WHERE object_id = OBJECT_ID(N'[dbo].[sp_DeleteDataServer]')) DROP PROCEDURE [dbo].[sp_DeleteDataServer]";
			using (SqlCommand cmd = new SqlCommand(strSql, cn)) {
				cmd.ExecuteNonQuery();
			}

			strSql = "IF EXISTS (SELECT * FROM sys.objects WHERE object_id = OBJECT_ID(N'[dbo].[sp_SetAttribute]')) DROP PROCEDURE [dbo].[sp_SetAttribute]";
			using (SqlCommand cmd = new SqlCommand(strSql, cn)) {
				cmd.ExecuteNonQuery();
			}

			strSql = "IF EXISTS (SELECT * FROM sys.objects WHERE object_id = OBJECT_ID(N'[dbo].[sp_DeleteAttribute]')) DROP PROCEDURE [dbo].[sp_DeleteAttribute]";
			using (SqlCommand cmd = new SqlCommand(strSql, cn)) {
				cmd.ExecuteNonQuery();
			}

			strSql = "IF EXISTS (SELECT * FROM sys.objects WHERE object_id = OBJECT_ID(N'[dbo].[sp_GetDataDistributed]')) DROP PROCEDURE [dbo].[sp_GetDataDistributed]";
			using (SqlCommand cmd = new SqlCommand(strSql, cn)) {
				cmd.ExecuteNonQuery();
			}

			strSql = "IF EXISTS (SELECT * FROM sys.objects WHERE object_id = OBJECT_ID(N'[dbo].[sp_AppendData]')) DROP PROCEDURE [dbo].[sp_AppendData]";
			using (SqlCommand cmd = new SqlCommand(strSql, cn)) {
				cmd.ExecuteNonQuery();
			}

			// This must stay after all the object drops above; run earlier, it would fail while
			// bound objects still reference the assembly.
			strSql = "IF  EXISTS (SELECT * FROM sys.assemblies asms WHERE asms.name = N'ru.zalrano.mdb') DROP ASSEMBLY [ru.zalrano.mdb]";
			using (SqlCommand cmd = new SqlCommand(strSql, cn)) {
				cmd.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// Registers the assembly from a file path that the SQL Server instance itself reads, with
		/// PERMISSION_SET = SAFE. It then binds the T-SQL function and procedures to static methods
		/// of the assembly's server.Functions and server.StoredProcedures classes. Each CREATE
		/// fails if its object already exists, so an installed database needs DeleteClrFunctions
		/// first, as UpdateClrFunctions does. The statements are not in a transaction, so a failure
		/// partway leaves the objects created before it in place.
		/// </summary>
		public static void CreateClrFunctions(string assemblyPath, SqlConnection cn) {
			String strSql = "";
			
			// The path is embedded as a T-SQL string literal, so each single quote is doubled to
			// keep it inside the literal; for example, lib\o'x.dll becomes lib\o''x.dll.
			strSql = "CREATE ASSEMBLY [ru.zalrano.mdb] FROM '" + (assemblyPath == null ? null : assemblyPath.Replace("'", "''")) + "'" +
				"WITH PERMISSION_SET = SAFE";

			using (SqlCommand cmd = new SqlCommand(strSql, cn)) {
				cmd.ExecuteNonQuery();
			}

			// fn_SubArray is a scalar function that takes a varbinary array, an element byte
			// length and the min, max, stride and fixed strings, and returns varbinary.
			strSql = "CREATE FUNCTION [dbo].[fn_SubArray] (" +
				"@array [varbinary](max)," +
				"@elem_length [int]," +
				"@min_string [nvarchar](max)," +
				"@max_string [nvarchar](max)," +
				"@stride_string [nvarchar](max), " +
				"@fixed_string [nvarchar](max) " +
				")" +
				"RETURNS [varbinary](max) WITH EXECUTE AS CALLER " +
				"AS  EXTERNAL NAME [ru.zalrano.mdb].[ru.zalrano.mdb.server.Functions].[fn_SubArray]";

			using (SqlCommand cmd = new SqlCommand(strSql, cn)) {
				cmd.ExecuteNonQuery();
			}

			// sp_GetData receives the same min, max and stride strings that GetDataLocal passes
			// through unchanged.
			strSql = "CREATE PROCEDURE [dbo].[sp_GetData] (" +
				"@variable [nvarchar](max)," +
				"@min_string [nvarchar](max)," +
				"@max_string [nvarchar](max)," +
				"@stride_string [nvarchar](max)" +
				")" +
				"WITH EXECUTE AS CALLER " +
				"AS EXTERNAL NAME [ru.zalrano.mdb].[ru.zalrano.mdb.server.StoredProcedures].[sp_GetData]";

			using (SqlCommand cmd = new SqlCommand(strSql, cn)) {
				cmd.ExecuteNonQuery();
			}

			strSql = "CREATE PROCEDURE [dbo].[sp_AddDimension] (" +
				"@name [nvarchar](max)," +
				"@length [int]" +
				")" +
				"WITH EXECUTE AS CALLER " +
				"AS  EXTERNAL NAME [ru.zalrano.mdb].[ru.zalrano.mdb.server.StoredProcedures].[sp_AddDimension]";

			using (SqlCommand cmd = new SqlCommand(strSql, cn)) {
				cmd.ExecuteNonQuery();
			}

			strSql = "CREATE PROCEDURE [dbo].[sp_DeleteDimension] ( " +
				"@name [nvarchar](max) " +
				")" +
				"WITH EXECUTE AS CALLER " +
				"AS  EXTERNAL NAME [ru.zalrano.mdb].[ru.zalrano.mdb.server.StoredProcedures].[sp_DeleteDimension]";

			using (SqlCommand cmd = new SqlCommand(strSql, cn)) {
				cmd.ExecuteNonQuery();
			}

			strSql = "CREATE PROCEDURE [dbo].[sp_AddVariable] (" +
				"@name [nvarchar](max)," +
				"@type [nvarchar](max)," +
				"@shape [nvarchar](max)," +
				"@data_table [nvarchar](max)," +
				"@index_table [nvarchar](max) " +
				")" +
				"WITH EXECUTE AS CALLER " +
				"AS  EXTERNAL NAME [ru.zalrano.mdb].[ru.zalrano.mdb.server.StoredProcedures].[sp_AddVariable]";

			using (SqlCommand cmd = new SqlCommand(strSql, cn)) {
				cmd.ExecuteNonQuery();
			}

			strSql = "CREATE PROCEDURE [dbo].[sp_DeleteVariable] ( " +
				"@name [nvarchar](max) " +
				")" +
				"WITH EXECUTE AS CALLER " +
				"AS  EXTERNAL NAME [ru.zalrano.mdb].[ru.zalrano.mdb.server.StoredProcedures].[sp_DeleteVariable]";

			using (SqlCommand cmd = new SqlCommand(strSql, cn)) {
				cmd.ExecuteNonQuery();
			}

			// sp_AppendChunk takes a chunk's bounds as strings plus its raw bytes; AppendChunk is
			// the client wrapper for it.
			strSql = "CREATE PROCEDURE [dbo].[sp_AppendChunk] (" +
				"@variable [nvarchar](max)," +
				"@min_string [nvarchar](max)," +
				"@max_string [nvarchar](max)," +
				"@array [varbinary](max)" +
				")" +
				"WITH EXECUTE AS CALLER " +
				"AS  EXTERNAL NAME [ru.zalrano.mdb].[ru.zalrano.mdb.server.StoredProcedures].[sp_AppendChunk]";

			using (SqlCommand cmd = new SqlCommand(strSql, cn)) {
				cmd.ExecuteNonQuery();
			}

			strSql = "CREATE PROCEDURE [dbo].[sp_AddDataServer] (" +
				"@variable [nvarchar](max)," +
				"@server [nvarchar](max)" +
				")" +
				"WITH EXECUTE AS CALLER " +
				"AS  EXTERNAL NAME [ru.zalrano.mdb].[ru.zalrano.mdb.server.StoredProcedures].[sp_AddDataServer]";

			using (SqlCommand cmd = new SqlCommand(strSql, cn)) {
				cmd.ExecuteNonQuery();
			}

			strSql = "CREATE PROCEDURE [dbo].[sp_DeleteDataServer] (" +
				"@variable [nvarchar](max)," +
				"@server [nvarchar](max)" +
				")" +
				"WITH EXECUTE AS CALLER " +
				"AS  EXTERNAL NAME [ru.zalrano.mdb].[ru.zalrano.mdb.server.StoredProcedures].[sp_DeleteDataServer]";

			using (SqlCommand cmd = new SqlCommand(strSql, cn)) {
				cmd.ExecuteNonQuery();
			}

			strSql = "CREATE PROCEDURE [dbo].[sp_SetAttribute] (" +
				"@variable [nvarchar](max)," +
                "@attribute [nvarchar](max)," +
                "@type [nvarchar](max)," +
				"@value [nvarchar](max) " +
				")" +
				"WITH EXECUTE AS CALLER " +
				"AS  EXTERNAL NAME [ru.zalrano.mdb].[ru.zalrano.mdb.server.StoredProcedures].[sp_SetAttribute]";

			using (SqlCommand cmd = new SqlCommand(strSql, cn)) {
				cmd.ExecuteNonQuery();
			}

			strSql = "CREATE PROCEDURE [dbo].[sp_DeleteAttribute] (" +
				"@variable [nvarchar](max)," +
                "@attribute [nvarchar](max) " +
                ")" +
				"WITH EXECUTE AS CALLER " +
				"AS  EXTERNAL NAME [ru.zalrano.mdb].[ru.zalrano.mdb.server.StoredProcedures].[sp_DeleteAttribute]";

			using (SqlCommand cmd = new SqlCommand(strSql, cn)) {
				cmd.ExecuteNonQuery();
			}

			// sp_GetDataDistributed has the same parameter list as sp_GetData.
			strSql = "CREATE PROCEDURE [dbo].[sp_GetDataDistributed] (" +
				"@variable [nvarchar](max)," +
				"@min_string [nvarchar](max)," +
				"@max_string [nvarchar](max)," +
				"@stride_string [nvarchar](max)" +
				")" +
				"WITH EXECUTE AS CALLER " +
				"AS EXTERNAL NAME [ru.zalrano.mdb].[ru.zalrano.mdb.server.StoredProcedures].[sp_GetDataDistributed]";

			using (SqlCommand cmd = new SqlCommand(strSql, cn)) {
				cmd.ExecuteNonQuery();
			}

			// sp_AppendData takes sp_AppendChunk's parameters plus an int @append_dim; AppendData
			// is the client wrapper for it.
			strSql = "CREATE PROCEDURE [dbo].[sp_AppendData] (" +
				"@variable [nvarchar](max)," +
				"@min_string [nvarchar](max)," +
				"@max_string [nvarchar](max)," +
				"@array [varbinary](max)," +
				"@append_dim [int]" +
				")" +
				"WITH EXECUTE AS CALLER " +
				"AS  EXTERNAL NAME [ru.zalrano.mdb].[ru.zalrano.mdb.server.StoredProcedures].[sp_AppendData]";

			using (SqlCommand cmd = new SqlCommand(strSql, cn)) {
				cmd.ExecuteNonQuery();
			}
		}
		
		/// <summary>
		/// The drop must come first because CreateClrFunctions issues plain CREATE statements,
		/// which fail on objects that already exist.
		/// </summary>
		public static void UpdateClrFunctions(String assemblyPath, SqlConnection cn) {
			DeleteClrFunctions(cn);
			CreateClrFunctions(assemblyPath, cn);
		}
		
		/// <summary>
		/// Returns the byte size of a strided slice: the product over all dimensions of (max - min)
		/// / stride + 1, multiplied by the element byte length. For min "0 0", max "9 4", stride "1
		/// 2" and an 8-byte type, the result is 10 * 3 * 8 = 240. Integer division drops partial
		/// steps, so max 4 with stride 3 counts 2 elements (0 and 3).
		/// </summary>
		public static int GetResultSize(String variable, String strMin, String strMax, String strStride, SqlConnection cn) {
			// Split() with no arguments splits on whitespace. Two adjacent separators produce an
			// empty token, which int.Parse rejects, so each string needs single separators and at
			// least rank tokens; any extra tokens are ignored.
			String[] min = strMin.Split();
			String[] max = strMax.Split();
			String[] stride = strStride.Split();
			int rank = 0;
			int type_length = 0;
			
			// The rank is the number of rows fn_GetShape returns for the variable, one row per
			// dimension.
			String sql = "SELECT COUNT(*) FROM dbo.fn_GetShape(@variable)";
			using (SqlCommand cmd = new SqlCommand(sql, cn)) {
				cmd.Parameters.AddWithValue("@variable", variable);
				using (SqlDataReader reader = cmd.ExecuteReader()) {
					reader.Read();
					rank = reader.GetInt32(0);
				}
			}
			
			String sql1 = "SELECT type_length FROM variables JOIN types ON var_type = type_id WHERE var_name = @variable";
			using (SqlCommand cmd = new SqlCommand(sql1, cn)) {
				cmd.Parameters.AddWithValue("@variable", variable);
				using (SqlDataReader reader = cmd.ExecuteReader()) {
					// If the variable name matches no row, Read returns false and GetInt32 throws,
					// so the variable must exist.
					reader.Read();
					type_length = reader.GetInt32(0);
				}
			}
						
			int[] strides = new int[rank];
			int[,] minMax = new int[rank, 2];
			int[,] idx = new int[rank, 2];
			int[] idx_cur = new int[rank];
			
			int size = 1;
			for (int i = 0; i < rank; i++) {
				strides[i] = int.Parse(stride[i]);
				minMax[i, MIN] = int.Parse(min[i]);
				minMax[i, MAX] = int.Parse(max[i]);
				
				// Each stride must be nonzero, or this division throws.
				size *= (minMax[i, MAX] - minMax[i, MIN])/strides[i] + 1;
			}
			
			return size * type_length;
		}		

		/// <summary>
		/// Fills result by starting one thread for each server listed for the variable in the
		/// servers table, then waiting for all of them; cn is used only for the server lookup.
		/// Every thread gets the same result array and the same request strings, so result must
		/// already be sized, for example from GetResultSize. With no registered servers, no thread
		/// starts and result is left unchanged.
		/// </summary>
		public static void GetDataDistributed(byte[] result, String variable, String strMin, String strMax, String strStride, SqlConnection cn) {
			List<String> servers = new List<String>();
			String sql = "SELECT server_name FROM servers INNER JOIN (SELECT var_id FROM variables WHERE var_name = @variable) a ON servers.var_id = a.var_id";
			using (SqlCommand cmd = new SqlCommand(sql, cn)) {
				cmd.Parameters.AddWithValue("@variable", variable);
				using (SqlDataReader reader = cmd.ExecuteReader()) {
					while(reader.Read()) {
						String server = reader.GetString(0);
						servers.Add(server);
					}
				}	
			}
			
			// Every thread is started before any is joined, so the servers are queried
			// concurrently; the join loop makes the method return only after each thread has
			// finished.
			List<System.Threading.Thread> threads = new List<System.Threading.Thread>();
			foreach (String server in servers) {
				GetDataWork gd = new GetDataWork(result, variable, strMin, strMax, strStride, server);
				System.Threading.Thread thrd = new System.Threading.Thread(new System.Threading.ThreadStart(gd.ThreadStart));
				threads.Add(thrd);
				thrd.Start();
			}
			
			foreach(System.Threading.Thread thrd in threads)
				thrd.Join();
		}

		/// <summary>
		/// Reads the slice through sp_GetData and scatters each returned chunk into result, which
		/// must hold at least GetResultSize bytes. Column 1 of each row is a binary record. It
		/// starts with a little-endian header of rank Int32 pairs, giving the chunk's min and max
		/// for each dimension in the variable's own coordinates. The header is followed by the
		/// chunk's elements in row-major order. The copy loop walks the chunk one last-dimension
		/// run at a time, like an odometer, and copies each run to its row-major place in result.
		/// </summary>
		public static void GetDataLocal(byte[] result, String variable, String strMin, String strMax, String strStride, SqlConnection cn)
		{
			String[] min = strMin.Split();
			String[] max = strMax.Split();
			String[] stride = strStride.Split();
			int rank = 0;
			int type_length;
			
			String sql = "SELECT COUNT(*) FROM dbo.fn_GetShape(@variable)";
			using (SqlCommand cmd = new SqlCommand(sql, cn)) {
				cmd.Parameters.AddWithValue("@variable", variable);
				using (SqlDataReader reader = cmd.ExecuteReader()) {
					reader.Read();
					rank = reader.GetInt32(0);
				}
			}
				
			String sql1 = "SELECT type_length FROM variables JOIN types ON var_type = type_id WHERE var_name = @variable";
			using (SqlCommand cmd = new SqlCommand(sql1, cn)) {
				cmd.Parameters.AddWithValue("@variable", variable);
				using (SqlDataReader reader = cmd.ExecuteReader()) {
					reader.Read();
					type_length = reader.GetInt32(0);
				}
			}
			
			// Header length: two 4-byte Int32 bounds per dimension, so a rank-3 chunk's elements
			// start at byte 24.
			int recSize;
			recSize = rank * 8;
						
			int[] strides = new int[rank];
			int[,] minMax = new int[rank, 2];
			int[,] idx = new int[rank, 2];
			int[] idx_cur = new int[rank];
			
			int size = 1;
			// Unlike GetResultSize, this loop only parses the bounds; the extents of result are
			// recomputed from minMax and strides inside the copy loop.
			for (int i = 0; i < rank; i++) {
				strides[i] = int.Parse(stride[i]);
				minMax[i, MIN] = int.Parse(min[i]);
				minMax[i, MAX] = int.Parse(max[i]);
			}
			
			String strSql = "";
			strSql = "EXEC dbo.sp_GetData @variable,@min_string,@max_string,@stride_string";

			using (SqlCommand cmd = new SqlCommand(strSql, cn)) {
				cmd.Parameters.AddWithValue("@variable", variable);
				cmd.Parameters.AddWithValue("@min_string", strMin);
				cmd.Parameters.AddWithValue("@max_string", strMax);
				cmd.Parameters.AddWithValue("@stride_string", strStride);
				using (SqlDataReader reader = cmd.ExecuteReader()) {
					while (reader.Read()) {
						// Rows whose binary column has no buffer are skipped, and their region of
						// result is left as it was.
						byte[] array = reader.GetSqlBytes(1).Buffer;
						if (array != null) {
							using (System.IO.MemoryStream innerMemoryStream = new System.IO.MemoryStream(array))
							{
								using (util.EndianBinaryReader innerBinaryReader = new util.EndianBinaryReader(innerMemoryStream))
								{
									innerBinaryReader.ByteOrder = util.ByteOrder.LittleEndian;

									for (int i = 0; i < rank; i++)
									{
										idx[i, MIN] = innerBinaryReader.ReadInt32();
										idx[i, MAX] = innerBinaryReader.ReadInt32();
										// Converts the chunk bounds into strided indices relative
										// to the requested min: with request min 10, stride 2 and
										// chunk bounds 14..20, this gives 2..5. Division
										// truncates, so a bound of 15 would also map to 2.
										idx[i, MIN] = (idx[i, MIN] - minMax[i, MIN]) / strides[i];
										idx[i, MAX] = (idx[i, MAX] - minMax[i, MIN]) / strides[i];										
										// idx_cur is the position inside the chunk, counted from
										// the chunk's first index in each dimension, and it
										// restarts at zero for every chunk.
										idx_cur[i] = 0;
									}
									
									// lastIndex is the dimension being advanced. len is the
									// chunk's extent along the last dimension, which is contiguous
									// in both the chunk and result, so each copy moves a whole run
									// of len elements.
									int lastIndex = rank - 1;
									int len = idx[lastIndex, MAX] - idx[lastIndex, MIN] + 1;
									
									while (lastIndex >= 0) {
										// 1. copying
										int readInd = recSize;
										int writeInd = 0;
										// Both offsets are row-major. For the chunk, each idx_cur
										// entry is scaled by the chunk extents of the later
										// dimensions, on top of recSize. For result, the absolute
										// index (idx_cur plus the chunk start) is scaled by the
										// result extents of the later dimensions. Example: rank 2,
										// 4-byte type, result 10 by 5, chunk rows 2..4 and columns
										// 1..3, idx_cur (1, 0). Then readInd = 16 + (1*3 + 0)*4 =
										// 28 and writeInd = ((1+2)*5 + 1)*4 = 64.
										for (int i = 0; i < rank; i++) {
											int loc_readInd = idx_cur[i];
											int loc_writeInd = idx_cur[i] + idx[i,MIN];
											for (int j = i+1; j < rank; j++) {
												loc_readInd *= idx[j, MAX] - idx[j, MIN] + 1;
												loc_writeInd *= (minMax[j, MAX] - minMax[j, MIN])/strides[j] + 1;
											}
											readInd += loc_readInd * type_length;
											writeInd += loc_writeInd * type_length;											
										}
										// In that example, len is 3, so 12 bytes are copied from
										// offset 28 of the chunk to offset 64 of result.
										Array.Copy(array, readInd, result, writeInd, len * type_length);
										
										// 2. updating idx_cur
										if (lastIndex == rank - 1)
											idx_cur[lastIndex] += len;
										else
											idx_cur[lastIndex]++;
										
										// Adding len to the last dimension always pushes it past
										// the chunk extent, so the carry loop runs. It zeroes that
										// index, steps back one dimension and increments it, and
										// repeats while that index overflows too. For a chunk 3
										// rows by 4 columns, this copies rows 0, 1 and 2; after
										// the third, the carry passes dimension 0 and leaves
										// lastIndex at -1.
										bool breakLoop = false;
										while (idx_cur[lastIndex] > idx[lastIndex,MAX] - idx[lastIndex,MIN]) {
											breakLoop = true;
											idx_cur[lastIndex] = 0;
											lastIndex--;
											if (lastIndex < 0) {
												breakLoop = false;
												break;
											} else
												idx_cur[lastIndex]++;
										}
										// breakLoop is true only when a carry stopped at a valid
										// dimension, and copying then resumes from the last
										// dimension. When every dimension has wrapped, lastIndex
										// stays at -1 and the outer loop ends.
										if (breakLoop)
											lastIndex = rank - 1;
									}
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Sends its arguments to sp_AddVariable as named parameters through AddWithValue, so the
		/// strings travel as parameter values and are never spliced into the SQL text.
		/// </summary>
		public static void AddVariable(
		    String name,
			String type,
			String shape,
			String dataTable,
			String indexTable,
			SqlConnection cn)
		{
			using (SqlCommand cmd = new SqlCommand("EXEC dbo.sp_AddVariable @name,@type,@shape,@data_table,@index_table", cn))
			{
				cmd.Parameters.AddWithValue("@name", name);
				cmd.Parameters.AddWithValue("@type", type);
				cmd.Parameters.AddWithValue("@shape", shape);
				cmd.Parameters.AddWithValue("@data_table", dataTable);
				cmd.Parameters.AddWithValue("@index_table", indexTable);
				cmd.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// Wraps sp_AddDimension; length is sent as an int parameter.
		/// </summary>
		public static void AddDimension(
		   String name,
		   int length,
		   SqlConnection cn )
		{
			using (SqlCommand cmd = new SqlCommand("EXEC dbo.sp_AddDimension @name,@length", cn))
			{
				cmd.Parameters.AddWithValue("@name", name);
				cmd.Parameters.AddWithValue("@length", length);
				cmd.ExecuteNonQuery();
			}
		}

        /// <summary>
        /// Returns att_value from the first row matching both the variable name and the attribute
        /// name, or null when no row matches. Only the value column is read; the attribute's type
        /// is not returned.
        /// </summary>
        public static String GetAttributeAsString(String variable, String attribute, SqlConnection cn) {
            String result = null;
            using (SqlCommand cmd = new SqlCommand("SELECT att_value FROM attributes JOIN variables ON attributes.var_id = variables.var_id WHERE var_name=@var_name AND att_name=@att_name", cn)) {
                cmd.Parameters.AddWithValue("@var_name", variable);
                cmd.Parameters.AddWithValue("@att_name", attribute);
                using (SqlDataReader reader = cmd.ExecuteReader()) {
                    if (reader.Read()) {
                        result = reader.GetString(0);
                    }
                }
            }
            return result;
        }

		/// <summary>
		/// Wraps sp_DeleteVariable with the name as its only parameter.
		/// </summary>
		public static void DeleteVariable(String name, SqlConnection cn)
		{
			using (SqlCommand cmd = new SqlCommand("EXEC dbo.sp_DeleteVariable @name", cn))
			{
				cmd.Parameters.AddWithValue("@name", name);
				cmd.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// Wraps sp_DeleteDimension with the name as its only parameter.
		/// </summary>
		public static void DeleteDimension(String name, SqlConnection cn)
		{
			using (SqlCommand cmd = new SqlCommand("EXEC dbo.sp_DeleteDimension @name", cn))
			{
				cmd.Parameters.AddWithValue("@name", name);
				cmd.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// Passes the chunk's min and max strings through unchanged, with its raw bytes sent as a
		/// binary parameter to sp_AppendChunk.
		/// </summary>
		public static void AppendChunk(
           String variable,
		   String minStr,
		   String maxStr,
		   byte[] array,
		   SqlConnection cn)
		{
			using (SqlCommand cmd = new SqlCommand("EXEC dbo.sp_AppendChunk @variable,@min_string,@max_string,@array", cn))
			{
				cmd.Parameters.AddWithValue("@variable", variable);
				cmd.Parameters.AddWithValue("@min_string", minStr);
				cmd.Parameters.AddWithValue("@max_string", maxStr);
				cmd.Parameters.AddWithValue("@array", array);
				cmd.ExecuteNonQuery();
			}
		}

        /// <summary>
        /// Takes the same arguments as AppendChunk plus appendDim, and executes sp_AppendChunkFixed
        /// with all five parameters.
        /// </summary>
        public static void AppendChunkFixed(
           String variable,
           String minStr,
           String maxStr,
           byte[] array,
           int appendDim,
           SqlConnection cn)
        {
            using (SqlCommand cmd = new SqlCommand("EXEC dbo.sp_AppendChunkFixed @variable,@min_string,@max_string,@array,@append_dim", cn))
            {
                cmd.Parameters.AddWithValue("@variable", variable);
                cmd.Parameters.AddWithValue("@min_string", minStr);
                cmd.Parameters.AddWithValue("@max_string", maxStr);
                cmd.Parameters.AddWithValue("@array", array);
                cmd.Parameters.AddWithValue("@append_dim", appendDim);
                cmd.ExecuteNonQuery();
            }
        }

        public static void AppendData(
            String variable,
            String minStr,
            String maxStr,
            byte[] array,
            int appendDim,
            SqlConnection cn)
        {
            using (SqlCommand cmd = new SqlCommand("EXEC dbo.sp_AppendData @variable,@min_string,@max_string,@array,@append_dim", cn))
            {
                cmd.Parameters.AddWithValue("@variable", variable);
                cmd.Parameters.AddWithValue("@min_string", minStr);
                cmd.Parameters.AddWithValue("@max_string", maxStr);
                cmd.Parameters.AddWithValue("@array", array);
                cmd.Parameters.AddWithValue("@append_dim", appendDim);
                cmd.ExecuteNonQuery();
            }
        }

		/// <summary>
		/// Sends the type string alongside the value to sp_SetAttribute; the value always travels
		/// as a string, whatever type is named.
		/// </summary>
		public static void SetAttribute(
		   String variable,
		   String attribute,
           String type,
		   String value,
		   SqlConnection cn)
		{
			using (SqlCommand cmd = new SqlCommand("EXEC dbo.sp_SetAttribute "
                + "@variable,"
				+ "@attribute,"
                + "@type,"
				+ "@value", cn))
			{
				cmd.Parameters.AddWithValue("@variable", variable);
				cmd.Parameters.AddWithValue("@attribute", attribute);
                cmd.Parameters.AddWithValue("@type", type);
				cmd.Parameters.AddWithValue("@value", value);
				cmd.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// Wraps sp_DeleteAttribute, identifying the attribute by variable name and attribute name.
		/// </summary>
		public static void DeleteAttribute(
		   String variable,
		   String attribute,
		   SqlConnection cn)
		{
			using (SqlCommand cmd = new SqlCommand("EXEC dbo.sp_DeleteAttribute "
				+ "@variable,"
				+ "@attribute", cn))
			{
				cmd.Parameters.AddWithValue("@variable", variable);
				cmd.Parameters.AddWithValue("@attribute", attribute);
				cmd.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// Column indices for the [rank, 2] bound arrays: column MIN holds the lower bound of each
		/// dimension and column MAX the upper bound.
		/// </summary>
		private static readonly int MAX = 1;
		private static readonly int MIN = 0;
    }
}
