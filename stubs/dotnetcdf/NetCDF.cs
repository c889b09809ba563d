// Stand-in for the outside netCDF wrapper "dotnetcdf" (not packaged by any registry).
// Only the members that the project calls; each hands on by P/Invoke to the netCDF-C
// library of Debian's libnetcdf19 (libnetcdf.so.19), which does the real work.
// Results are netCDF status codes, 0 = NC_NOERR.
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace dotnetcdf
{
    /// <summary>
    /// netCDF-C calls with .NET arrays: size_t and ptrdiff_t arguments are passed as int.
    /// </summary>
    public static class NetCDF
    {
        private const string Lib = "libnetcdf.so.19";
        private const int NC_MAX_NAME = 256;

        /// <summary>
        /// Opens a netCDF dataset; a file:// URL, as the callers document their paths, is opened by its local path.
        /// </summary>
        public static int nc_open(ref string path, int mode, ref int ncid)
        {
            return open(path.StartsWith("file://", StringComparison.OrdinalIgnoreCase) ? new Uri(path).LocalPath : path, mode, out ncid);
        }

        /// <summary>
        /// Closes a netCDF dataset.
        /// </summary>
        public static int nc_close(int ncid)
        {
            return close(ncid);
        }

        /// <summary>
        /// Finds the id of a variable by its name.
        /// </summary>
        public static int nc_inq_varid(int ncid, ref string name, ref int varid)
        {
            return inq_varid(ncid, name, out varid);
        }

        /// <summary>
        /// Gets the number of dimensions of a variable.
        /// </summary>
        public static int nc_inq_varndims(int ncid, int varid, ref int ndims)
        {
            return inq_varndims(ncid, varid, out ndims);
        }

        /// <summary>
        /// Gets the dimension ids of a variable into <paramref name="dimids"/>
        /// (which must hold the variable's rank); <paramref name="unused"/> is left as it is.
        /// </summary>
        public static int nc_inq_vardimid(int ncid, int varid, int[] dimids, ref int unused)
        {
            return inq_vardimid(ncid, varid, dimids);
        }

        /// <summary>
        /// Gets the length of a dimension.
        /// </summary>
        public static int nc_inq_dimlen(int ncid, int dimid, ref int length)
        {
            UIntPtr len;
            int status = inq_dimlen(ncid, dimid, out len);
            length = status == 0 ? (int)len.ToUInt64() : length;
            return status;
        }

        /// <summary>
        /// Reads a whole variable as int.
        /// </summary>
        public static int nc_get_var_int(int ncid, int varid, int[] data)
        {
            return get_var_int(ncid, varid, data);
        }

        /// <summary>
        /// Reads a whole variable as double.
        /// </summary>
        public static int nc_get_var_double(int ncid, int varid, double[] data)
        {
            return get_var_double(ncid, varid, data);
        }

        /// <summary>
        /// Reads a whole variable as short.
        /// </summary>
        public static int nc_get_var_short(int ncid, int varid, short[] data)
        {
            return get_var_short(ncid, varid, data);
        }

        /// <summary>
        /// Reads a hyperslab (start, count) as int.
        /// </summary>
        public static int nc_get_vara_int(int ncid, int varid, int[] start, int[] count, int[] data)
        {
            return get_vara_int(ncid, varid, Sizes(start), Sizes(count), data);
        }

        /// <summary>
        /// Reads a hyperslab (start, count) as double.
        /// </summary>
        public static int nc_get_vara_double(int ncid, int varid, int[] start, int[] count, double[] data)
        {
            return get_vara_double(ncid, varid, Sizes(start), Sizes(count), data);
        }

        /// <summary>
        /// Reads a hyperslab (start, count) as short.
        /// </summary>
        public static int nc_get_vara_short(int ncid, int varid, int[] start, int[] count, short[] data)
        {
            return get_vara_short(ncid, varid, Sizes(start), Sizes(count), data);
        }

        /// <summary>
        /// Reads a strided hyperslab (start, count, stride) as int.
        /// </summary>
        public static int nc_get_vars_int(int ncid, int varid, int[] start, int[] count, int[] stride, int[] data)
        {
            return get_vars_int(ncid, varid, Sizes(start), Sizes(count), Strides(stride), data);
        }

        /// <summary>
        /// Reads a strided hyperslab (start, count, stride) as double.
        /// </summary>
        public static int nc_get_vars_double(int ncid, int varid, int[] start, int[] count, int[] stride, double[] data)
        {
            return get_vars_double(ncid, varid, Sizes(start), Sizes(count), Strides(stride), data);
        }

        /// <summary>
        /// Reads a strided hyperslab (start, count, stride) as short.
        /// </summary>
        public static int nc_get_vars_short(int ncid, int varid, int[] start, int[] count, int[] stride, short[] data)
        {
            return get_vars_short(ncid, varid, Sizes(start), Sizes(count), Strides(stride), data);
        }

        /// <summary>
        /// Gets the number of variables in a dataset.
        /// </summary>
        public static int nc_inq_nvars(int ncid, ref int nvars)
        {
            return inq_nvars(ncid, out nvars);
        }

        /// <summary>
        /// Gets the name of a variable.
        /// </summary>
        public static int nc_inq_varname(int ncid, int varid, ref string name)
        {
            StringBuilder sb = new StringBuilder(NC_MAX_NAME + 1);
            int status = inq_varname(ncid, varid, sb);
            name = status == 0 ? sb.ToString() : name;
            return status;
        }

        /// <summary>
        /// Gets the name of a dimension.
        /// </summary>
        public static int nc_inq_dimname(int ncid, int dimid, ref string name)
        {
            StringBuilder sb = new StringBuilder(NC_MAX_NAME + 1);
            int status = inq_dimname(ncid, dimid, sb);
            name = status == 0 ? sb.ToString() : name;
            return status;
        }

        /// <summary>
        /// Gets the number of values of an attribute (-1 as varid for a global attribute).
        /// </summary>
        public static int nc_inq_attlen(int ncid, int varid, ref string name, ref int length)
        {
            UIntPtr len;
            int status = inq_attlen(ncid, varid, name, out len);
            length = status == 0 ? (int)len.ToUInt64() : length;
            return status;
        }

        /// <summary>
        /// Reads a text attribute, sized by its length; a trailing NUL is dropped.
        /// </summary>
        public static int nc_get_att_text(int ncid, int varid, ref string name, ref string value)
        {
            int length = 0;
            int status = nc_inq_attlen(ncid, varid, ref name, ref length);
            if (status != 0)
                return status;
            byte[] bytes = new byte[length];
            status = get_att_text(ncid, varid, name, bytes);
            if (status == 0)
                value = Encoding.UTF8.GetString(bytes).TrimEnd('\0');
            return status;
        }

        /// <summary>
        /// Reads a numeric attribute as double.
        /// </summary>
        public static int nc_get_att_double(int ncid, int varid, ref string name, double[] data)
        {
            return get_att_double(ncid, varid, name, data);
        }

        /// <summary>
        /// int[] as size_t[]; a negative value is passed on as is, for the library to reject.
        /// </summary>
        private static UIntPtr[] Sizes(int[] values)
        {
            UIntPtr[] result = new UIntPtr[values.Length];
            for (int i = 0; i < values.Length; i++)
                result[i] = new UIntPtr(unchecked((ulong)(long)values[i]));
            return result;
        }

        /// <summary>
        /// int[] as ptrdiff_t[].
        /// </summary>
        private static IntPtr[] Strides(int[] values)
        {
            IntPtr[] result = new IntPtr[values.Length];
            for (int i = 0; i < values.Length; i++)
                result[i] = new IntPtr(values[i]);
            return result;
        }

        [DllImport(Lib, EntryPoint = "nc_open", CharSet = CharSet.Ansi)]
        private static extern int open(string path, int mode, out int ncid);

        [DllImport(Lib, EntryPoint = "nc_close")]
        private static extern int close(int ncid);

        [DllImport(Lib, EntryPoint = "nc_inq_varid", CharSet = CharSet.Ansi)]
        private static extern int inq_varid(int ncid, string name, out int varid);

        [DllImport(Lib, EntryPoint = "nc_inq_varndims")]
        private static extern int inq_varndims(int ncid, int varid, out int ndims);

        [DllImport(Lib, EntryPoint = "nc_inq_vardimid")]
        private static extern int inq_vardimid(int ncid, int varid, [Out] int[] dimids);

        [DllImport(Lib, EntryPoint = "nc_inq_dimlen")]
        private static extern int inq_dimlen(int ncid, int dimid, out UIntPtr length);

        [DllImport(Lib, EntryPoint = "nc_get_var_int")]
        private static extern int get_var_int(int ncid, int varid, [Out] int[] data);

        [DllImport(Lib, EntryPoint = "nc_get_var_double")]
        private static extern int get_var_double(int ncid, int varid, [Out] double[] data);

        [DllImport(Lib, EntryPoint = "nc_get_var_short")]
        private static extern int get_var_short(int ncid, int varid, [Out] short[] data);

        [DllImport(Lib, EntryPoint = "nc_get_vara_int")]
        private static extern int get_vara_int(int ncid, int varid, UIntPtr[] start, UIntPtr[] count, [Out] int[] data);

        [DllImport(Lib, EntryPoint = "nc_get_vara_double")]
        private static extern int get_vara_double(int ncid, int varid, UIntPtr[] start, UIntPtr[] count, [Out] double[] data);

        [DllImport(Lib, EntryPoint = "nc_get_vara_short")]
        private static extern int get_vara_short(int ncid, int varid, UIntPtr[] start, UIntPtr[] count, [Out] short[] data);

        [DllImport(Lib, EntryPoint = "nc_get_vars_int")]
        private static extern int get_vars_int(int ncid, int varid, UIntPtr[] start, UIntPtr[] count, IntPtr[] stride, [Out] int[] data);

        [DllImport(Lib, EntryPoint = "nc_get_vars_double")]
        private static extern int get_vars_double(int ncid, int varid, UIntPtr[] start, UIntPtr[] count, IntPtr[] stride, [Out] double[] data);

        [DllImport(Lib, EntryPoint = "nc_get_vars_short")]
        private static extern int get_vars_short(int ncid, int varid, UIntPtr[] start, UIntPtr[] count, IntPtr[] stride, [Out] short[] data);

        [DllImport(Lib, EntryPoint = "nc_inq_nvars")]
        private static extern int inq_nvars(int ncid, out int nvars);

        [DllImport(Lib, EntryPoint = "nc_inq_varname", CharSet = CharSet.Ansi)]
        private static extern int inq_varname(int ncid, int varid, StringBuilder name);

        [DllImport(Lib, EntryPoint = "nc_inq_dimname", CharSet = CharSet.Ansi)]
        private static extern int inq_dimname(int ncid, int dimid, StringBuilder name);

        [DllImport(Lib, EntryPoint = "nc_inq_attlen", CharSet = CharSet.Ansi)]
        private static extern int inq_attlen(int ncid, int varid, string name, out UIntPtr length);

        [DllImport(Lib, EntryPoint = "nc_get_att_text", CharSet = CharSet.Ansi)]
        private static extern int get_att_text(int ncid, int varid, string name, [Out] byte[] value);

        [DllImport(Lib, EntryPoint = "nc_get_att_double", CharSet = CharSet.Ansi)]
        private static extern int get_att_double(int ncid, int varid, string name, [Out] double[] data);
    }
}
