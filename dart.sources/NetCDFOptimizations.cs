using Dart;
using System;
using dotnetcdf;

using System.Diagnostics;

namespace dart.sources
{
    /// <summary>
    /// Optimizations for the NetCDF library
    /// </summary>
    [OptimizationContainer]
    public static class NetCDFOptimizations
    {
        /// <summary>
        /// Reads a subarray of a floating-point variable [double] in a NetCDF file
        /// </summary>
        /// <param name="url">path of the file (it begins with 'file://')</param>
        /// <param name="var">name of the variable to read</param>
        /// <param name="indices">indices of the positions to read</param>
        /// <returns>double[indices.Length]</returns>
        [OptimizationForPair("subarray", "netcdf", 2, 0)]
        public static double[] SubarrayNetCDF(string url, string var, int[] indices)
        {
            return SubarrayNetCDF<double>(url, var, indices);
        }

        /// <summary>
        /// Reads a subarray of an integer variable [int] in a NetCDF file
        /// </summary>
        /// <param name="url">path of the file (it begins with 'file://')</param>
        /// <param name="var">name of the variable to read</param>
        /// <param name="indices">indices of the positions to read</param>
        /// <returns>int[indices.Length]</returns>
        [OptimizationForPair("subarray", "netcdf_i", 2, 0)]
        public static int[] SubarrayNetCDF_i(string url, string var, int[] indices)
        {
            return SubarrayNetCDF<int>(url, var, indices);
        }

        /// <summary>
        /// Reads a subarray of a short-valued variable [short] in a NetCDF file
        /// </summary>
        /// <param name="url">path of the file (it begins with 'file://')</param>
        /// <param name="var">name of the variable to read</param>
        /// <param name="indices">indices of the positions to read</param>
        /// <returns>short[indices.Length]</returns>
        [OptimizationForPair("subarray", "netcdf_s", 2, 0)]
        public static short[] SubarrayNetCDF_s(string url, string var, int[] indices)
        {
            return SubarrayNetCDF<short>(url, var, indices);
        }

        /// <summary>
        /// Reads a floating-point variable [double] in a NetCDF file
        /// </summary>
        /// <param name="url">path of the file (it begins with 'file://')</param>
        /// <param name="var">name of the variable to read</param>
        /// <param name="ind">index to read</param>
        /// <returns>double</returns>
        [OptimizationForPair("subarray", "netcdf", 2, 0)]
        public static double SubarrayNetCDF(string url, string var, int ind)
        {
            return SubarrayNetCDF<double>(url, var, ind);
        }

        /// <summary>
        /// Reads an integer variable [int] in a NetCDF file
        /// </summary>
        /// <param name="url">path of the file (it begins with 'file://')</param>
        /// <param name="var">name of the variable to read</param>
        /// <param name="ind">index to read</param>
        /// <returns>int</returns>
        [OptimizationForPair("subarray", "netcdf_i", 2, 0)]
        public static int SubarrayNetCDF_i(string url, string var, int ind)
        {
            return SubarrayNetCDF<int>(url, var, ind);
        }

        /// <summary>
        /// Reads a short-valued variable [short] in a NetCDF file
        /// </summary>
        /// <param name="url">path of the file (it begins with 'file://')</param>
        /// <param name="var">name of the variable to read</param>
        /// <param name="ind">index to read</param>
        /// <returns>short</returns>
        [OptimizationForPair("subarray", "netcdf_s", 2, 0)]
        public static short SubarrayNetCDF_s(string url, string var, int ind)
        {
            return SubarrayNetCDF<short>(url, var, ind);
        }

        /// <summary>
        /// Reads a variable in a NetCDF file
        /// </summary>
        /// <param name="url">path of the file (it begins with 'file://')</param>
        /// <param name="var">name of the variable to read</param>
        /// <param name="index">index to read</param>
        /// <returns></returns>
        public static T SubarrayNetCDF<T>(string url, string var, int index)
        {
            return SubarrayNetCDF<T>(url, var, new int[] { index })[0];
        }


        /// <summary>
        /// Reads a subarray of a variable in a NetCDF file
        /// </summary>
        /// <param name="url">path of the file (it begins with 'file://')</param>
        /// <param name="var">name of the variable to read</param>
        /// <param name="indices">indices of the positions to read</param>
        /// <returns>T[indices.Length]</returns>
        public static T[] SubarrayNetCDF<T>(string url, string var, int[] indices)
        {
            int ncid = 0, varid = 0;
            int status;
            int ndims = 0;

            // open the file ...
            status = dotnetcdf.NetCDF.nc_open(ref url, 0, ref ncid);

            if (status != 0) throw new Exception("Cannot open NetCDF file");
            try
            {
                int R_first, R_last, R_step;
                bool step1;

                IndicesUtils.Describe(indices, out R_first, out R_last, out R_step, out step1);
                                
                status = dotnetcdf.NetCDF.nc_inq_varid(ncid, ref var, ref varid);
                if (status != 0) throw new Exception("Cannot read NetCDF file");

                status = dotnetcdf.NetCDF.nc_inq_varndims(ncid, varid, ref ndims);
                if (status != 0) throw new Exception("Cannot read NetCDF file");

                if (ndims != 1) throw new Exception("Expected for one-dimensional array");

                T[] values = new T[indices.Length];

                if (step1)
                {
                    if (typeof(T) == typeof(int))
                        status = dotnetcdf.NetCDF.nc_get_vars_int(ncid, varid, new int[] { R_first },
                                                               new int[] { indices.Length },
                                                               new int[] { R_step }, (int[])(object)values);
                    else
                        if (typeof(T) == typeof(double))
                            status = dotnetcdf.NetCDF.nc_get_vars_double(ncid, varid, new int[] { R_first },
                                                                   new int[] { indices.Length },
                                                                   new int[] { R_step }, (double[])(object)values);
                        else
                            if (typeof(T) == typeof(short))
                                status = dotnetcdf.NetCDF.nc_get_vars_short(ncid, varid, new int[] { R_first },
                                                                      new int[] { indices.Length },
                                                                      new int[] { R_step }, (short[])(object)values);

                    if (status != 0) throw new Exception("NetCDF can't read requested variable with a stride function");
                }
                else
                {
                    Debug.WriteLine("netCDF: nc_get_vara_int (part of an array)");
                    T[] data = new T[R_last - R_first + 1];

                    // get all the requested variables from the range [R_first : R_last]
                    if (typeof(T) == typeof(int))
                        status = dotnetcdf.NetCDF.nc_get_vara_int(ncid, varid, new int[] { R_first },
                                                               new int[] { data.Length }, (int[])(object)data);
                    else
                        if (typeof(T) == typeof(double))
                            status = dotnetcdf.NetCDF.nc_get_vara_double(ncid, varid, new int[] { R_first },
                                                                   new int[] { data.Length }, (double[])(object)data);
                        else
                            if (typeof(T) == typeof(short))
                                status = dotnetcdf.NetCDF.nc_get_vara_short(ncid, varid, new int[] { R_first },
                                                                      new int[] { data.Length }, (short[])(object)data);

                    if (status != 0) throw new Exception("NetCDF can't read requested variable in the required region");

                    // get subsampled data from the requested range and indices
                    for (int i = 0; i < indices.Length; ++i) values[i] = data[indices[i] - R_first];
                }

                return values;
            }
            finally
            {
                dotnetcdf.NetCDF.nc_close(ncid);
            }
        }

        /// <summary>
        /// Returns the length of an array for a one-dimensional NetCDF variable
        /// [[double]]
        /// </summary>
        [OptimizationForPair("length", "netcdf", 1, 0)]
        public static int lengthNetCDF_d(string url, string var)
        {
            return lengthNetCDF<double>(url, var);
        }

        /// <summary>
        /// Returns the length of an array for a one-dimensional NetCDF variable
        /// [[int]]
        /// </summary>
        [OptimizationForPair("length", "netcdf_i", 1, 0)]
        public static int lengthNetCDF_i(string url, string var)
        {
            return lengthNetCDF<int>(url, var);
        }

        /// <summary>
        /// Returns the length of an array for a one-dimensional NetCDF variable
        /// </summary>
        public static int lengthNetCDF<T>(string url, string var)
        {
            int ncid = 0, varid = 0;
            int status;
            int ndims = 0;
            int dimid = 0, dimlen = 0;

            // open the file ...
            status = dotnetcdf.NetCDF.nc_open(ref url, 0, ref ncid);

            if (status != 0) throw new Exception("Cannot open NetCDF file");
            try
            {
                status = dotnetcdf.NetCDF.nc_inq_varid(ncid, ref var, ref varid);
                if (status != 0) throw new Exception("Cannot open NetCDF file");

                status = dotnetcdf.NetCDF.nc_inq_varndims(ncid, varid, ref ndims);
                if (status != 0) throw new Exception("Cannot open NetCDF file");

                if (ndims != 1) throw new Exception("Expected for one-dimensional array");

                int[] dimids = new int[ndims];
                int eog = 0;
                status = dotnetcdf.NetCDF.nc_inq_vardimid(ncid, varid, dimids, ref eog);
                if (status != 0) throw new Exception("Cannot open NetCDF file");

                dimid = dimids[0];

                dotnetcdf.NetCDF.nc_inq_dimlen(ncid, dimid, ref dimlen);
            }
            finally
            {
                dotnetcdf.NetCDF.nc_close(ncid);
            }

            return dimlen;
        }

        /// <summary>
        /// Returns the length of an array for a two-dimensional NetCDF variable
        /// [[double]]
        /// </summary>
        [OptimizationForPair("length", "netcdf2d", 2, 0)]
        public static int lengthNetCDF2d(string url, string var, int index)
        {
            return lengthNetCDF2d<double>(url, var, index);
        }

        /// <summary>
        /// Returns the length of an array for a two-dimensional NetCDF variable
        /// [[int]]
        /// </summary>
        [OptimizationForPair("length", "netcdf2d_i", 2, 0)]
        public static int lengthNetCDF2d_i(string url, string var, int index)
        {
            return lengthNetCDF2d<int>(url, var, index);
        }

        /// <summary>
        /// Returns the length of an array for a two-dimensional NetCDF variable
        /// </summary>
        public static int lengthNetCDF2d<T>(string url, string var, int index)
        {
            int ncid = 0, varid = 0;
            int status;
            int ndims = 0;

            // open the file ...
            status = dotnetcdf.NetCDF.nc_open(ref url, 0, ref ncid);

            if (status != 0) throw new Exception("Cannot open NetCDF file");
            try
            {
                status = dotnetcdf.NetCDF.nc_inq_varid(ncid, ref var, ref varid);
                if (status != 0) throw new Exception("Cannot open NetCDF file");

                status = dotnetcdf.NetCDF.nc_inq_varndims(ncid, varid, ref ndims);
                if (status != 0) throw new Exception("Cannot open NetCDF file");

                if (ndims != 2) throw new Exception("Expected for two-dimensional array");

                int[] dimids = new int[ndims];
                int eog = 0;
                status = dotnetcdf.NetCDF.nc_inq_vardimid(ncid, varid, dimids, ref eog);
                if (status != 0) throw new Exception("Cannot open NetCDF file");

                int dimlen = -1;

                if (index == 0)
                {
                    dotnetcdf.NetCDF.nc_inq_dimlen(ncid, dimids[0], ref dimlen);
                }
                else
                {
                    dotnetcdf.NetCDF.nc_inq_dimlen(ncid, dimids[1], ref dimlen);
                }

                return dimlen;
            }
            finally
            {
                dotnetcdf.NetCDF.nc_close(ncid);
            }
        }

        /// <summary>
        /// Reads a subarray of a three-dimensional integer variable [[[int]]] in a NetCDF file
        /// </summary>
        /// <param name="url">path of the file (it begins with 'file://')</param>
        /// <param name="var">name of the variable to read</param>
        /// <param name="x">string x: indices of the positions on x-axis to read</param>
        /// <param name="y">string y: indices of the positions on y-axis to read</param>
        /// <param name="z">string z: index of the position on z-axis to read</param>
        /// <returns>[[int]] subarray</returns>
        [OptimizationForPair("subarray", "netcdf3d_i", 4, 0)]
        public static int[,] SubarrayNetCDF_3d_i(string url, string var, int[] x, int[] y, int z)
        {
            return SubarrayNetCDF_3d<int>(url, var, x, y, z);
        }

        /// <summary>
        /// Reads a subarray of a three-dimensional integer variable [[[int]]] in a NetCDF file
        /// </summary>
        /// <param name="url">path of the file (it begins with 'file://')</param>
        /// <param name="var">name of the variable to read</param>
        /// <param name="x">string x: indices of the positions on x-axis to read</param>
        /// <param name="y">string y: index of the position on y-axis to read</param>
        /// <param name="z">string z: indices of the positions on z-axis to read</param>
        /// <returns>[[int]] subarray</returns>
        [OptimizationForPair("subarray", "netcdf3d_i", 4, 0)]
        public static int[,] SubarrayNetCDF_3d_i(string url, string var, int[] x, int y, int[] z)
        {
            return SubarrayNetCDF_3d<int>(url, var, x, y, z);
        }

        /// <summary>
        /// Reads a subarray of a three-dimensional integer variable [[[int]]] in a NetCDF file
        /// </summary>
        /// <param name="url">path of the file (it begins with 'file://')</param>
        /// <param name="var">name of the variable to read</param>
        /// <param name="x">string x: indices of the positions on x-axis to read</param>
        /// <param name="y">string y: index of the position on y-axis to read</param>
        /// <param name="z">string z: index of the position on z-axis to read</param>
        /// <returns>[int] subarray</returns>
        [OptimizationForPair("subarray", "netcdf3d_i", 4, 0)]
        public static int[] SubarrayNetCDF_3d_i(string url, string var, int[] x, int y, int z)
        {
            return SubarrayNetCDF_3d<int>(url, var, x, y, z);
        }

        /// <summary>
        /// Reads a subarray of a three-dimensional integer variable [[[int]]] in a NetCDF file
        /// </summary>
        /// <param name="url">path of the file (it begins with 'file://')</param>
        /// <param name="var">name of the variable to read</param>
        /// <param name="x">string x: index of the position on x-axis to read</param>
        /// <param name="y">string y: indices of the positions on y-axis to read</param>
        /// <param name="z">string z: indices of the positions on z-axis to read</param>
        /// <returns>[[int]] subarray</returns>
        [OptimizationForPair("subarray", "netcdf3d_i", 4, 0)]
        public static int[,] SubarrayNetCDF_3d_i(string url, string var, int x, int[] y, int[] z)
        {
            return SubarrayNetCDF_3d<int>(url, var, x, y, z);
        }

        /// <summary>
        /// Reads a subarray of a three-dimensional integer variable [[[int]]] in a NetCDF file
        /// </summary>
        /// <param name="url">path of the file (it begins with 'file://')</param>
        /// <param name="var">name of the variable to read</param>
        /// <param name="x">string x: index of the position on x-axis to read</param>
        /// <param name="y">string y: indices of the positions on y-axis to read</param>
        /// <param name="z">string z: index of the position on z-axis to read</param>
        /// <returns>[int]</returns>
        [OptimizationForPair("subarray", "netcdf3d_i", 4, 0)]
        public static int[] SubarrayNetCDF_3d_i(string url, string var, int x, int[] y, int z)
        {
            return SubarrayNetCDF_3d<int>(url, var, x, y, z);
        }

        /// <summary>
        /// Reads a subarray of a three-dimensional integer variable [[[int]]] in a NetCDF file
        /// </summary>
        /// <param name="url">path of the file (it begins with 'file://')</param>
        /// <param name="var">name of the variable to read</param>
        /// <param name="x">string x: index of the position on x-axis to read</param>
        /// <param name="y">string y: index of the position on y-axis to read</param>
        /// <param name="z">string z: indices of the positions on z-axis to read</param>
        /// <returns>[int]</returns>
        [OptimizationForPair("subarray", "netcdf3d_i", 4, 0)]
        public static int[] SubarrayNetCDF_3d_i(string url, string var, int x, int y, int[] z)
        {
            return SubarrayNetCDF_3d<int>(url, var, x, y, z);
        }

        /// <summary>
        /// Reads a subarray of a three-dimensional integer variable [[[int]]] in a NetCDF file
        /// </summary>
        /// <param name="url">path of the file (it begins with 'file://')</param>
        /// <param name="var">name of the variable to read</param>
        /// <param name="x">string x: index of the position on x-axis to read</param>
        /// <param name="y">string y: index of the position on y-axis to read</param>
        /// <param name="z">string z: index of the position on z-axis to read</param>
        /// <returns>int</returns>
        [OptimizationForPair("subarray", "netcdf3d_i", 4, 0)]
        public static int SubarrayNetCDF_3d_i(string url, string var, int x, int y, int z)
        {
            return SubarrayNetCDF_3d<int>(url, var, x, y, z);
        }

        /// <summary>
        /// Reads a subarray of a three-dimensional integer variable [[[int]]] in a NetCDF file
        /// </summary>
        /// <param name="url">path of the file (it begins with 'file://')</param>
        /// <param name="var">name of the variable to read</param>
        /// <param name="x">string x: indices of the positions on x-axis to read</param>
        /// <param name="y">string y: indices of the positions on y-axis to read</param>
        /// <param name="z">string z: indices of the positions on z-axis to read</param>
        /// <returns>[[[int]]] subarray</returns>
        [OptimizationForPair("subarray", "netcdf3d_i", 4, 0)]
        public static int[,,] SubarrayNetCDF_3d_i(string url, string var, int[] x, int[] y, int[] z)
        {
            return SubarrayNetCDF_3d<int>(url, var, x, y, z);
        }

        /// <summary>
        /// Reads a subarray of a three-dimensional floating-point variable [[[double]]] in a NetCDF file
        /// </summary>
        /// <param name="url">path of the file (it begins with 'file://')</param>
        /// <param name="var">name of the variable to read</param>
        /// <param name="x">string x: indices of the positions on x-axis to read</param>
        /// <param name="y">string y: indices of the positions on y-axis to read</param>
        /// <param name="z">string z: index of the position on z-axis to read</param>
        /// <returns>[[double]] subarray</returns>
        [OptimizationForPair("subarray", "netcdf3d", 4, 0)]
        public static double[,] SubarrayNetCDF_3d(string url, string var, int[] x, int[] y, int z)
        {
            return SubarrayNetCDF_3d<double>(url, var, x, y, z);
        }

        /// <summary>
        /// Reads a subarray of a three-dimensional floating-point variable [[[double]]] in a NetCDF file
        /// </summary>
        /// <param name="url">path of the file (it begins with 'file://')</param>
        /// <param name="var">name of the variable to read</param>
        /// <param name="x">string x: indices of the positions on x-axis to read</param>
        /// <param name="y">string y: index of the position on y-axis to read</param>
        /// <param name="z">string z: indices of the positions on z-axis to read</param>
        /// <returns>[[double]] subarray</returns>
        [OptimizationForPair("subarray", "netcdf3d", 4, 0)]
        public static double[,] SubarrayNetCDF_3d(string url, string var, int[] x, int y, int[] z)
        {
            return SubarrayNetCDF_3d<double>(url, var, x, y, z);
        }

        /// <summary>
        /// Reads a subarray of a three-dimensional floating-point variable [[[double]]] in a NetCDF file
        /// </summary>
        /// <param name="url">path of the file (it begins with 'file://')</param>
        /// <param name="var">name of the variable to read</param>
        /// <param name="x">string x: indices of the positions on x-axis to read</param>
        /// <param name="y">string y: index of the position on y-axis to read</param>
        /// <param name="z">string z: index of the position on z-axis to read</param>
        /// <returns>[double] subarray</returns>
        [OptimizationForPair("subarray", "netcdf3d", 4, 0)]
        public static double[] SubarrayNetCDF_3d(string url, string var, int[] x, int y, int z)
        {
            return SubarrayNetCDF_3d<double>(url, var, x, y, z);
        }

        /// <summary>
        /// Reads a subarray of a three-dimensional floating-point variable [[[double]]] in a NetCDF file
        /// </summary>
        /// <param name="url">path of the file (it begins with 'file://')</param>
        /// <param name="var">name of the variable to read</param>
        /// <param name="x">string x: index of the position on x-axis to read</param>
        /// <param name="y">string y: indices of the positions on y-axis to read</param>
        /// <param name="z">string z: indices of the positions on z-axis to read</param>
        /// <returns>[[double]] subarray</returns>
        [OptimizationForPair("subarray", "netcdf3d", 4, 0)]
        public static double[,] SubarrayNetCDF_3d(string url, string var, int x, int[] y, int[] z)
        {
            return SubarrayNetCDF_3d<double>(url, var, x, y, z);
        }

        /// <summary>
        /// Reads a subarray of a three-dimensional floating-point variable [[[double]]] in a NetCDF file
        /// </summary>
        /// <param name="url">path of the file (it begins with 'file://')</param>
        /// <param name="var">name of the variable to read</param>
        /// <param name="x">string x: index of the position on x-axis to read</param>
        /// <param name="y">string y: indices of the positions on y-axis to read</param>
        /// <param name="z">string z: index of the position on z-axis to read</param>
        /// <returns>[double]</returns>
        [OptimizationForPair("subarray", "netcdf3d", 4, 0)]
        public static double[] SubarrayNetCDF_3d(string url, string var, int x, int[] y, int z)
        {
            return SubarrayNetCDF_3d<double>(url, var, x, y, z);
        }

        /// <summary>
        /// Reads a subarray of a three-dimensional floating-point variable [[[double]]] in a NetCDF file
        /// </summary>
        /// <param name="url">path of the file (it begins with 'file://')</param>
        /// <param name="var">name of the variable to read</param>
        /// <param name="x">string x: index of the position on x-axis to read</param>
        /// <param name="y">string y: index of the position on y-axis to read</param>
        /// <param name="z">string z: indices of the positions on z-axis to read</param>
        /// <returns>[double]</returns>
        [OptimizationForPair("subarray", "netcdf3d", 4, 0)]
        public static double[] SubarrayNetCDF_3d(string url, string var, int x, int y, int[] z)
        {
            return SubarrayNetCDF_3d<double>(url, var, x, y, z);
        }

        /// <summary>
        /// Reads a subarray of a three-dimensional floating-point variable [[[double]]] in a NetCDF file
        /// </summary>
        /// <param name="url">path of the file (it begins with 'file://')</param>
        /// <param name="var">name of the variable to read</param>
        /// <param name="x">string x: index of the position on x-axis to read</param>
        /// <param name="y">string y: index of the position on y-axis to read</param>
        /// <param name="z">string z: index of the position on z-axis to read</param>
        /// <returns>double</returns>
        [OptimizationForPair("subarray", "netcdf3d", 4, 0)]
        public static double SubarrayNetCDF_3d(string url, string var, int x, int y, int z)
        {
            return SubarrayNetCDF_3d<double>(url, var, x, y, z);
        }

        /// <summary>
        /// Reads a subarray of a three-dimensional floating-point variable [[[double]]] in a NetCDF file
        /// </summary>
        /// <param name="url">path of the file (it begins with 'file://')</param>
        /// <param name="var">name of the variable to read</param>
        /// <param name="x">string x: indices of the positions on x-axis to read</param>
        /// <param name="y">string y: indices of the positions on y-axis to read</param>
        /// <param name="z">string z: indices of the positions on z-axis to read</param>
        /// <returns>[[[double]]] subarray</returns>
        [OptimizationForPair("subarray", "netcdf3d", 4, 0)]
        public static double[,,] SubarrayNetCDF_3d(string url, string var, int[] x, int[] y, int[] z)
        {
            return SubarrayNetCDF_3d<double>(url, var, x, y, z);
        }

        /// <summary>
        /// Reads a subarray of a three-dimensional short-valued variable [[[short]] ] in a NetCDF file
        /// </summary>
        /// <param name="url">path of the file (it begins with 'file://')</param>
        /// <param name="var">name of the variable to read</param>
        /// <param name="x">string x: indices of the positions on x-axis to read</param>
        /// <param name="y">string y: indices of the positions on y-axis to read</param>
        /// <param name="z">string z: index of the position on z-axis to read</param>
        /// <returns>[[short]] subarray</returns>
        [OptimizationForPair("subarray", "netcdf3d_s", 4, 0)]
        public static short[,] SubarrayNetCDF_3d_s(string url, string var, int[] x, int[] y, int z)
        {
            return SubarrayNetCDF_3d<short>(url, var, x, y, z);
        }

        /// <summary>
        /// Reads a subarray of a three-dimensional short-valued variable [[[short]] ] in a NetCDF file
        /// </summary>
        /// <param name="url">path of the file (it begins with 'file://')</param>
        /// <param name="var">name of the variable to read</param>
        /// <param name="x">string x: indices of the positions on x-axis to read</param>
        /// <param name="y">string y: index of the position on y-axis to read</param>
        /// <param name="z">string z: indices of the positions on z-axis to read</param>
        /// <returns>[[short]] subarray</returns>
        [OptimizationForPair("subarray", "netcdf3d_s", 4, 0)]
        public static short[,] SubarrayNetCDF_3d_s(string url, string var, int[] x, int y, int[] z)
        {
            return SubarrayNetCDF_3d<short>(url, var, x, y, z);
        }

        /// <summary>
        /// Reads a subarray of a three-dimensional short-valued variable [[[short]] ] in a NetCDF file
        /// </summary>
        /// <param name="url">path of the file (it begins with 'file://')</param>
        /// <param name="var">name of the variable to read</param>
        /// <param name="x">string x: indices of the positions on x-axis to read</param>
        /// <param name="y">string y: index of the position on y-axis to read</param>
        /// <param name="z">string z: index of the position on z-axis to read</param>
        /// <returns>[short] subarray</returns>
        [OptimizationForPair("subarray", "netcdf3d_s", 4, 0)]
        public static short[] SubarrayNetCDF_3d_s(string url, string var, int[] x, int y, int z)
        {
            return SubarrayNetCDF_3d<short>(url, var, x, y, z);
        }

        /// <summary>
        /// Reads a subarray of a three-dimensional short-valued variable [[[short]] ] in a NetCDF file
        /// </summary>
        /// <param name="url">path of the file (it begins with 'file://')</param>
        /// <param name="var">name of the variable to read</param>
        /// <param name="x">string x: index of the position on x-axis to read</param>
        /// <param name="y">string y: indices of the positions on y-axis to read</param>
        /// <param name="z">string z: indices of the positions on z-axis to read</param>
        /// <returns>[[short]] subarray</returns>
        [OptimizationForPair("subarray", "netcdf3d_s", 4, 0)]
        public static short[,] SubarrayNetCDF_3d_s(string url, string var, int x, int[] y, int[] z)
        {
            return SubarrayNetCDF_3d<short>(url, var, x, y, z);
        }

        /// <summary>
        /// Reads a subarray of a three-dimensional short-valued variable [[[short]] ] in a NetCDF file
        /// </summary>
        /// <param name="url">path of the file (it begins with 'file://')</param>
        /// <param name="var">name of the variable to read</param>
        /// <param name="x">string x: index of the position on x-axis to read</param>
        /// <param name="y">string y: indices of the positions on y-axis to read</param>
        /// <param name="z">string z: index of the position on z-axis to read</param>
        /// <returns>[short]</returns>
        [OptimizationForPair("subarray", "netcdf3d_s", 4, 0)]
        public static short[] SubarrayNetCDF_3d_s(string url, string var, int x, int[] y, int z)
        {
            return SubarrayNetCDF_3d<short>(url, var, x, y, z);
        }

        /// <summary>
        /// Reads a subarray of a three-dimensional short-valued variable [[[short]] ] in a NetCDF file
        /// </summary>
        /// <param name="url">path of the file (it begins with 'file://')</param>
        /// <param name="var">name of the variable to read</param>
        /// <param name="x">string x: index of the position on x-axis to read</param>
        /// <param name="y">string y: index of the position on y-axis to read</param>
        /// <param name="z">string z: indices of the positions on z-axis to read</param>
        /// <returns>[short]</returns>
        [OptimizationForPair("subarray", "netcdf3d_s", 4, 0)]
        public static short[] SubarrayNetCDF_3d_s(string url, string var, int x, int y, int[] z)
        {
            return SubarrayNetCDF_3d<short>(url, var, x, y, z);
        }

        /// <summary>
        /// Reads a subarray of a three-dimensional short-valued variable [[[short]] ] in a NetCDF file
        /// </summary>
        /// <param name="url">path of the file (it begins with 'file://')</param>
        /// <param name="var">name of the variable to read</param>
        /// <param name="x">string x: index of the position on x-axis to read</param>
        /// <param name="y">string y: index of the position on y-axis to read</param>
        /// <param name="z">string z: index of the position on z-axis to read</param>
        /// <returns>short</returns>
        [OptimizationForPair("subarray", "netcdf3d_s", 4, 0)]
        public static short SubarrayNetCDF_3d_s(string url, string var, int x, int y, int z)
        {
            return SubarrayNetCDF_3d<short>(url, var, x, y, z);
        }

        /// <summary>
        /// Reads a subarray of a three-dimensional short-valued variable [[[short]] ] in a NetCDF file
        /// </summary>
        /// <param name="url">path of the file (it begins with 'file://')</param>
        /// <param name="var">name of the variable to read</param>
        /// <param name="x">string x: indices of the positions on x-axis to read</param>
        /// <param name="y">string y: indices of the positions on y-axis to read</param>
        /// <param name="z">string z: indices of the positions on z-axis to read</param>
        /// <returns>[[[short]]] subarray</returns>
        [OptimizationForPair("subarray", "netcdf3d_s", 4, 0)]
        public static short[,,] SubarrayNetCDF_3d_s(string url, string var, int[] x, int[] y, int[] z)
        {
            return SubarrayNetCDF_3d<short>(url, var, x, y, z);
        }

        /// <summary>
        /// Reads a subarray of a three-dimensional variable in a NetCDF file
        /// </summary>
        /// <param name="url">path of the file (it begins with 'file://')</param>
        /// <param name="var">name of the variable to read</param>
        /// <param name="x">string x: indices of the positions on x-axis to read</param>
        /// <param name="y">string y: indices of the positions on y-axis to read</param>
        /// <param name="z">string z: index of the position on z-axis to read</param>
        /// <returns>[[T]] subarray</returns>
        public static T[,] SubarrayNetCDF_3d<T>(string url, string var, int[] x, int[] y, int z)
        {
            T[,,] v = SubarrayNetCDF_3d<T>(url, var, x, y, new int[] { z });
            T[,] tmp = new T[x.Length, y.Length];

            for (int i = 0; i < x.Length; ++i)
                for (int j = 0; j < y.Length; ++j) tmp[i, j] = v[i, j, 0];

            return tmp; ;
        }

        /// <summary>
        /// Reads a subarray of a three-dimensional variable in a NetCDF file
        /// </summary>
        /// <param name="url">path of the file (it begins with 'file://')</param>
        /// <param name="var">name of the variable to read</param>
        /// <param name="x">string x: indices of the positions on x-axis to read</param>
        /// <param name="y">string y: index of the position on y-axis to read</param>
        /// <param name="z">string z: indices of the positions on z-axis to read</param>
        /// <returns>[[T]] subarray</returns>
        public static T[,] SubarrayNetCDF_3d<T>(string url, string var, int[] x, int y, int[] z)
        {
            T[,,] v = SubarrayNetCDF_3d<T>(url, var, x, new int[] { y }, z);
            T[,] tmp = new T[x.Length, z.Length];

            for (int i = 0; i < x.Length; ++i)
                for (int j = 0; j < z.Length; ++j) tmp[i, j] = v[i, 0, j];

            return tmp; ;
        }

        /// <summary>
        /// Reads a subarray of a three-dimensional variable in a NetCDF file
        /// </summary>
        /// <param name="url">path of the file (it begins with 'file://')</param>
        /// <param name="var">name of the variable to read</param>
        /// <param name="x">string x: indices of the positions on x-axis to read</param>
        /// <param name="y">string y: index of the position on y-axis to read</param>
        /// <param name="z">string z: index of the position on z-axis to read</param>
        /// <returns>[T] subarray</returns>
        public static T[] SubarrayNetCDF_3d<T>(string url, string var, int[] x, int y, int z)
        {
            T[,,] v = SubarrayNetCDF_3d<T>(url, var, x, new int[] { y}, new int[] { z});
            T[] tmp = new T[x.Length];

            for (int i = 0; i < x.Length; ++i)
                tmp[i] = v[i, 0, 0];

            return tmp; ;
        }

        /// <summary>
        /// Reads a subarray of a three-dimensional variable in a NetCDF file
        /// </summary>
        /// <param name="url">path of the file (it begins with 'file://')</param>
        /// <param name="var">name of the variable to read</param>
        /// <param name="x">index of the position on x-axis to read</param>
        /// <param name="y">indices of the positions on y-axis to read</param>
        /// <param name="z">indices of the positions on z-axis to read</param>
        /// <returns></returns>
        public static T[,] SubarrayNetCDF_3d<T>(string url, string var, int x, int[] y, int[] z)
        {
            T[,,] v = SubarrayNetCDF_3d<T>(url, var, new int[] { x }, y, z);
            T[,] tmp = new T[y.Length, z.Length];

            for (int i = 0; i < y.Length; ++i)
                for (int j = 0; j < z.Length; ++j) tmp[i, j] = v[0, i, j];

            return tmp;
        }

        /// <summary>
        /// Reads a subarray of a three-dimensional variable in a NetCDF file
        /// </summary>
        /// <param name="url">path of the file (it begins with 'file://')</param>
        /// <param name="var">name of the variable to read</param>
        /// <param name="x">string x: index of the position on x-axis to read</param>
        /// <param name="y">string y: indices of the positions on y-axis to read</param>
        /// <param name="z">string z: index of the position on z-axis to read</param>
        /// <returns>[T] subarray</returns>
        public static T[] SubarrayNetCDF_3d<T>(string url, string var, int x, int[] y, int z)
        {
            T[,,] v = SubarrayNetCDF_3d<T>(url, var, new int[] {x}, y, new int[] { z});
            T[] tmp = new T[y.Length];

            for (int i = 0; i < y.Length; ++i)
                tmp[i] = v[0, i, 0];

            return tmp;
        }

        /// <summary>
        /// Reads a subarray of a three-dimensional variable in a NetCDF file
        /// </summary>
        /// <param name="url">path of the file (it begins with 'file://')</param>
        /// <param name="var">name of the variable to read</param>
        /// <param name="x">string x: index of the position on x-axis to read</param>
        /// <param name="y">string y: index of the position on y-axis to read</param>
        /// <param name="z">string z: indices of the positions on z-axis to read</param>
        /// <returns>[T] subarray</returns>
        public static T[] SubarrayNetCDF_3d<T>(string url, string var, int x, int y, int[] z)
        {
            T[,,] v = SubarrayNetCDF_3d<T>(url, var, new int[] {x}, new int[] {y}, z);
            T[] tmp = new T[z.Length];

            for (int i = 0; i < z.Length; ++i)
                tmp[i] = v[0, 0, i];

            return tmp ;
        }

        /// <summary>
        /// Reads a value of a three-dimensional variable in a NetCDF file
        /// </summary>
        /// <param name="url">path of the file (it begins with 'file://')</param>
        /// <param name="var">name of the variable to read</param>
        /// <param name="x">string x: index of the position on x-axis to read</param>
        /// <param name="y">string y: index of the position on y-axis to read</param>
        /// <param name="z">string z: index of the position on z-axis to read</param>
        /// <returns>T</returns>
        public static T SubarrayNetCDF_3d<T>(string url, string var, int x, int y, int z)
        {
            T[,,] v = SubarrayNetCDF_3d<T>(url, var, new int[] { x }, new int[] { y }, new int[] { z });
            return v[0, 0, 0];
        }

        /// <summary>
        /// Reads a subarray of a three-dimensional variable in a NetCDF file
        /// </summary>
        /// <param name="url">path of the file (it begins with 'file://')</param>
        /// <param name="var">name of the variable to read</param>
        /// <param name="x">string x: indices of the positions on x-axis to read</param>
        /// <param name="y">string y: indices of the positions on y-axis to read</param>
        /// <param name="z">string z: indices of the positions on z-axis to read</param>
        /// <returns>[[[T]]] subarray</returns>
        public static T[,,] SubarrayNetCDF_3d<T>(string url, string var, int[] x, int[] y, int[] z)
        {
            int ncid = 0, varid = 0;
            int status;
            int ndims = 0;

            // open the file ...
            status = dotnetcdf.NetCDF.nc_open(ref url, 0, ref ncid);

            if (status != 0) throw new Exception("Cannot open NetCDF file");
            try
            {
                int R_first_lon, R_last_lon, R_step_lon;
                int R_first_lat, R_last_lat, R_step_lat;
                int R_first_alt, R_last_alt, R_step_alt;
                bool step1_lon, step1_lat, step1_alt;

                IndicesUtils.Describe(x, out R_first_lon, out R_last_lon, out R_step_lon, out step1_lon);
                IndicesUtils.Describe(y, out R_first_lat, out R_last_lat, out R_step_lat, out step1_lat);
                IndicesUtils.Describe(z, out R_first_alt, out R_last_alt, out R_step_alt, out step1_alt);

                status = dotnetcdf.NetCDF.nc_inq_varid(ncid, ref var, ref varid);
                if (status != 0) throw new Exception("Cannot read NetCDF file");

                status = dotnetcdf.NetCDF.nc_inq_varndims(ncid, varid, ref ndims);
                if (status != 0) throw new Exception("Cannot read NetCDF file");

                if (ndims != 3) throw new Exception("Expected for three-dimensional array");

                T[,,] values = new T[x.Length, y.Length, z.Length];

                if (step1_lon && step1_lat && step1_alt)
                {
                    Debug.WriteLine("netCDF: nc_get_vars_int (stride)");

                    int DX = x.Length;
                    int DY = y.Length;
                    int DZ = z.Length;

                    T[] tmp = new T[DX * DY * DZ];

                    if (typeof(T) == typeof(int))
                        status = dotnetcdf.NetCDF.nc_get_vars_int(ncid, varid, new int[] { R_first_lon, R_first_lat, R_first_alt },
                                                               new int[] { x.Length, y.Length, z.Length },
                                                               new int[] { R_step_lon, R_step_lat, R_step_alt }, (int[])(object)tmp);
                    else
                        if (typeof(T) == typeof(double))
                            status = dotnetcdf.NetCDF.nc_get_vars_double(ncid, varid, new int[] { R_first_lon, R_first_lat, R_first_alt },
                                                                   new int[] { x.Length, y.Length, z.Length },
                                                                   new int[] { R_step_lon, R_step_lat, R_step_alt }, (double[])(object)tmp);
                        else
                            if (typeof(T) == typeof(short))
                                status = dotnetcdf.NetCDF.nc_get_vars_short(ncid, varid, new int[] { R_first_lon, R_first_lat, R_first_alt },
                                                                      new int[] { x.Length, y.Length, z.Length },
                                                                      new int[] { R_step_lon, R_step_lat, R_step_alt }, (short[])(object)tmp);

                    if (status != 0) throw new Exception("NetCDF can't read requested variable with a stride function");

                    int qindex = 0;
                    for (int i = 0; i < DX; ++i)
                        for (int j = 0; j < DY; ++j)
                            for (int k = 0; k < DZ; ++k)
                                values[i, j, k] = tmp[qindex++];
                }
                else
                {
                    Debug.WriteLine("netCDF: nc_get_vara_int (part of an array)");

                    int count_x = R_last_lon - R_first_lon + 1;
                    int count_y = R_last_lat - R_first_lat + 1;
                    int count_z = R_last_alt - R_first_alt + 1;
                    T[] data = new T[count_x * count_y * count_z];

                    // get all the requested variables from the range [R_first : R_last]
                    if (typeof(T) == typeof(int))
                        status = dotnetcdf.NetCDF.nc_get_vara_int(ncid, varid, new int[] { R_first_lon, R_first_lat, R_first_alt },
                                                               new int[] { count_x, count_y, count_z }, (int[])(object)data);
                    else
                        if (typeof(T) == typeof(double))
                            status = dotnetcdf.NetCDF.nc_get_vara_double(ncid, varid, new int[] { R_first_lon, R_first_lat, R_first_alt },
                                                                   new int[] { count_x, count_y, count_z }, (double[])(object)data);
                        else
                            if (typeof(T) == typeof(short))
                                status = dotnetcdf.NetCDF.nc_get_vara_short(ncid, varid, new int[] { R_first_lon, R_first_lat, R_first_alt },
                                                                      new int[] { count_x, count_y, count_z }, (short[])(object)data);

                    if (status != 0) throw new Exception("NetCDF can't read requested variable in the required region");

                    // get subsampled data from the requested range and indices
                    for (int i = 0; i < x.Length; ++i)
                    {
                        int xF = (x[i] - R_first_lon) * count_y * count_z;

                        for (int j = 0; j < y.Length; ++j)
                        {
                            int yF = (y[j] - R_first_lat) * count_z;

                            for (int k = 0; k < z.Length; ++k)
                            {
                                int zF = z[k] - R_first_alt;

                                values[i, j, k] = data[xF + yF + zF];
                            }
                        }
                    }
                }

                return values;
            }
            finally
            {
                dotnetcdf.NetCDF.nc_close(ncid);
            }
        }

        /// <summary>
        /// Returns the length of an array for a three-dimensional NetCDF variable
        /// </summary>
        [OptimizationForPair("length", "netcdf3d", 2, 0)]
        public static int lengthNetCDF3d(string url, string var, int index)
        {
            return lengthNetCDF3d<double>(url, var, index);
        }

        /// <summary>
        /// Returns the length of an array for a three-dimensional NetCDF variable
        /// </summary>
        [OptimizationForPair("length", "netcdf3d_i", 2, 0)]
        public static int lengthNetCDF3d_i(string url, string var, int index)
        {
            return lengthNetCDF3d<int>(url, var, index);
        }

        /// <summary>
        /// Returns the length of an array for a three-dimensional NetCDF variable
        /// </summary>
        [OptimizationForPair("length", "netcdf3d_s", 2, 0)]
        public static int lengthNetCDF3d_s(string url, string var, int index)
        {
            return lengthNetCDF3d<short>(url, var, index);
        }

        /// <summary>
        /// Returns the length of an array for a three-dimensional NetCDF variable
        /// </summary>
        public static int lengthNetCDF3d<T>(string url, string var, int index)
        {
            int ncid = 0, varid = 0;
            int status;
            int ndims = 0;

            // open the file ...
            status = dotnetcdf.NetCDF.nc_open(ref url, 0, ref ncid);

            if (status != 0) throw new Exception("Cannot open NetCDF file");
            try
            {
                status = dotnetcdf.NetCDF.nc_inq_varid(ncid, ref var, ref varid);
                if (status != 0) throw new Exception("Cannot open NetCDF file");

                status = dotnetcdf.NetCDF.nc_inq_varndims(ncid, varid, ref ndims);
                if (status != 0) throw new Exception("Cannot open NetCDF file");

                if (ndims != 3) throw new Exception("Expected for three-dimensional array");

                int[] dimids = new int[ndims];
                int eog = 0;
                status = dotnetcdf.NetCDF.nc_inq_vardimid(ncid, varid, dimids, ref eog);
                if (status != 0) throw new Exception("Cannot open NetCDF file");

                int dimlen = -1;
                dotnetcdf.NetCDF.nc_inq_dimlen(ncid, dimids[index], ref dimlen);

                return dimlen;
            }
            finally
            {
                dotnetcdf.NetCDF.nc_close(ncid);
            }
        }
    }
}
