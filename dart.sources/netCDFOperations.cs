/*
 * Reads a named numeric variable from a netCDF dataset into a .NET array of rank one, two or
 * three, and converts between fractional hour counts and DateTime values. Each reader runs the
 * same sequence against the dotnetcdf bindings: open the dataset read-only, look up the variable
 * id, check its rank, query dimension ids and lengths, allocate a buffer of that size, fetch
 * values with the type-specific getter, and close the dataset in a finally block. The non-generic
 * methods fix the element type and carry OperationName attributes, while the generic methods
 * choose a getter by comparing T against the types they support. The two time methods count hours
 * from DateTime.MinValue and undo each other.
 */
using Dart;
using System;
using dotnetcdf; //http://dotnetcdf.codeplex.com/

namespace dart.sources
{
    /// <summary>
    /// D-ART Operations class with NetCDF operations.
    /// </summary>
    [OperationContainer]
    public static class netCDFOperations
    {
        /// <summary>
        /// Passed as the open mode so the dataset is opened read-only; the readers only query
        /// metadata and fetch values.
        /// </summary>
        private const int NC_NOWRITE = 0;
        /// <summary>
        /// The netCDF functions return zero on success, so each checked status code is compared
        /// against this value.
        /// </summary>
        private const int NC_NOERR = 0;

        #region Raw netCDF reading
        /// <summary>
        /// Open a 1D netCDF file (Dataset).
        /// </summary>
        [OperationName("netcdf")]
        public static double[] netcdf(string url, string var)
        {
            // Fixes T to double, so the generic reader takes its nc_get_var_double branch.
            return netcdf<double>(url, var);
        }

        /// <summary>
        /// Open a 1D netCDF file (Dataset).
        /// </summary>
        [OperationName("netcdf_i")]
        public static int[] netcdf_i(string url, string var)
        {
            return netcdf<int>(url, var);
        }

        /// <summary>
        /// Open a 1D netCDF file (Dataset).
        /// </summary>
        public static T[] netcdf<T>(string url, string var)
        {
            int ncid = 0;
            int varid = 0;
            int returnValue;
            int ndimsp = 0;
            int[] dimids;
            int dimidsp;
            int dimlenp;
            T[] data = null;

            // The dataset is opened before the try block, so a failed open throws without reaching
            // nc_close on an id that was never assigned.
            returnValue = NetCDF.nc_open(ref url, NC_NOWRITE, ref ncid);

            if (returnValue != NC_NOERR) { throw new Exception("Cannot open NetCDF file"); }

            try
            {
                // The lookup fails when the dataset has no variable with the name in var.
                returnValue = NetCDF.nc_inq_varid(ncid, ref var, ref varid);
                if (returnValue != NC_NOERR) { throw new Exception("Cannot read NetCDF file"); }

                returnValue = NetCDF.nc_inq_varndims(ncid, varid, ref ndimsp);
                if (returnValue != NC_NOERR) { throw new Exception("Cannot read NetCDF file"); }
                // A scalar or multi-dimensional variable is rejected here, and the rank check also
                // guarantees that the one-element dimids array can hold the id written next.
                if (ndimsp != 1) { throw new Exception("Expected for one-dimensional array"); }

                dimids = new int[1];
                dimidsp = 0;

                returnValue = NetCDF.nc_inq_vardimid(ncid, varid, dimids, ref dimidsp);

                if (returnValue != NC_NOERR) throw new Exception("Cannot read NetCDF file");

                dimlenp = 0;

                // The dimension length sizes the result, so a variable on a dimension of length
                // 100 yields a 100-element array.
                NetCDF.nc_inq_dimlen(ncid, dimids[0], ref dimlenp);

                // T is only resolved at run time, so this branch selects the matching typed
                // getter; the as cast succeeds because data2's runtime type is exactly T[] in the
                // chosen branch.
                if (typeof(T) == (typeof(Int32)))
                {
                    int[] data2 = new int[dimlenp];
                    returnValue = NetCDF.nc_get_var_int(ncid, varid, data2);
                    data = data2 as T[];

                }
                else if (typeof(T) == (typeof(Double)))
                {
                    double[] data2 = new double[dimlenp];
                    returnValue = NetCDF.nc_get_var_double(ncid, varid, data2);
                    data = data2 as T[];

                }
                else
                {
                    // Any other T ends here, and the finally block still closes the dataset.
                    throw new Exception("Type is not supported");
                }

                // Checks the status of whichever getter ran in the branch above.
                if (returnValue != NC_NOERR) { throw new Exception("Variable not found"); }

                return data;
            }
            finally
            {
                // Runs on every path after a successful open, including exceptions thrown inside
                // the try block.
                NetCDF.nc_close(ncid);
            }
        }
        #endregion

        #region Raw netCDF 2D reading
        /// <summary>
        /// Open a 2D netCDF file (Dataset).
        /// </summary>
        [OperationName("netcdf2d")]
        public static double[,] netcdf2d(string url, string var)
        {
            return netcdf2d<double>(url, var);
        }

        /// <summary>
        /// Open a 2D netCDF file (Dataset).
        /// </summary>
        [OperationName("netcdf2d_i")]
        public static int[,] netcdf2d_i(string url, string var)
        {
            return netcdf2d<int>(url, var);
        }

        /// <summary>
        /// Open a 2D netCDF file (Dataset).
        /// </summary>
        public static T[,] netcdf2d<T>(string url, string var)
        {
            int ncid = 0;
            int varid = 0;
            int returnValue;
            int ndimsp = 0;
            int[] dimids;
            int dimidsp;
            int dimlenp1, dimlenp2;
            T[,] data = null;

            returnValue = NetCDF.nc_open(ref url, NC_NOWRITE, ref ncid);

            if (returnValue != NC_NOERR) { throw new Exception("Cannot open NetCDF file"); }

            try
            {
                returnValue = NetCDF.nc_inq_varid(ncid, ref var, ref varid);
                if (returnValue != NC_NOERR) { throw new Exception("Cannot open NetCDF file"); }

                returnValue = NetCDF.nc_inq_varndims(ncid, varid, ref ndimsp);
                if (returnValue != NC_NOERR) { throw new Exception("Cannot open NetCDF file"); }
                // Exactly two dimensions are required, which also keeps the two-element dimids
                // array large enough.
                if (ndimsp != 2) { throw new Exception("Expected for two-dimensional array"); }


                dimids = new int[2];
                dimidsp = 0;

                returnValue = NetCDF.nc_inq_vardimid(ncid, varid, dimids, ref dimidsp);
                if (returnValue != NC_NOERR) throw new Exception("Cannot open NetCDF file");

                dimlenp1 = 0;
                dimlenp2 = 0;

                // dimlenp1 belongs to the first, slowest-varying dimension and dimlenp2 to the
                // second, following the order returned by nc_inq_vardimid.
                NetCDF.nc_inq_dimlen(ncid, dimids[0], ref dimlenp1);
                NetCDF.nc_inq_dimlen(ncid, dimids[1], ref dimlenp2);

                if (typeof(T) == (typeof(Int32)))
                {
                    int[,] data2 = new int[dimlenp1, dimlenp2];
                    // The getter fills a flat buffer, so it is sized to the product of both
                    // lengths and copied into the rectangular array afterwards.
                    int[] data_var = new int[dimlenp1 * dimlenp2];

                    returnValue = NetCDF.nc_get_var_int(ncid, varid, data_var);

                    // netCDF returns values with the last dimension varying fastest, so walking n2
                    // innermost while n grows by one maps flat index n1*dimlenp2+n2 to [n1,n2]; in
                    // a 2 by 3 variable, [1,2] comes from n = 5.
                    var n = 0;
                    for (int n1 = 0; n1 < dimlenp1; n1++)
                    {
                        for (int n2 = 0; n2 < dimlenp2; n2++)
                        {
                            data2[n1, n2] = data_var[n];
                            n++;
                        }
                    }
                    data = data2 as T[,];

                }
                else if (typeof(T) == (typeof(Double)))
                {
                    double[,] data2 = new double[dimlenp1, dimlenp2];
                    double[] data_var = new double[dimlenp1 * dimlenp2];

                    returnValue = NetCDF.nc_get_var_double(ncid, varid, data_var);

                    var n = 0;
                    for (int n1 = 0; n1 < dimlenp1; n1++)
                    {
                        for (int n2 = 0; n2 < dimlenp2; n2++)
                        {
                            data2[n1, n2] = data_var[n];
                            n++;
                        }
                    }
                    data = data2 as T[,];

                }
                else
                {
                    throw new Exception("Type is not supported");
                }
                // Checked only after the copy, so on a failed read the filled array is discarded
                // and an exception is thrown instead.
                if (returnValue != NC_NOERR) { throw new Exception("Variable not found"); }

                return data;
            }
            finally
            {
                NetCDF.nc_close(ncid);
            }
        }
        #endregion

        #region Raw netCDF 3D reading
        /// <summary>
        /// Open a 3D netCDF file (Dataset).
        /// </summary>
        [OperationName("netcdf3d")]
        public static double[, ,] netcdf3d(string url, string var)
        {
            return netcdf3d<double>(url, var);
        }
        /// <summary>
        /// Open a 3D netCDF file (Dataset).
        /// </summary>
        [OperationName("netcdf3d_i")]
        public static int[, ,] netcdf3d_i(string url, string var)
        {
            return netcdf3d<int>(url, var);
        }

        /// <summary>
        /// Open a 3D netCDF file (Dataset).
        /// </summary>
        [OperationName("netcdf3d_s")]
        public static short[,,] netcdf3d_s(string url, string var)
        {
            return netcdf3d<short>(url, var);
        }

        /// <summary>
        /// Open a 3D netCDF file (Dataset).
        /// </summary>
        public static T[, ,] netcdf3d<T>(string url, string var)
        {
            int ncid = 0;
            int varid = 0;
            int returnValue;
            int ndimsp = 0;
            int[] dimids;
            int dimidsp;
            int dimlenp1, dimlenp2, dimlenp3;
            T[, ,] data = null;
            
            returnValue = NetCDF.nc_open(ref url, NC_NOWRITE, ref ncid);

            if (returnValue != NC_NOERR) { throw new Exception("Cannot open NetCDF file"); }

            try
            {
                returnValue = NetCDF.nc_inq_varid(ncid, ref var, ref varid);
                if (returnValue != NC_NOERR) { throw new Exception("Cannot open NetCDF file"); }

                returnValue = NetCDF.nc_inq_varndims(ncid, varid, ref ndimsp);
                if (returnValue != NC_NOERR) { throw new Exception("Cannot open NetCDF file"); }
                // Exactly three dimensions are required, matching the three-element dimids array.
                if (ndimsp != 3) { throw new Exception("Expected for three-dimensional array"); }

                dimids = new int[3];
                dimidsp = 0;

                returnValue = NetCDF.nc_inq_vardimid(ncid, varid, dimids, ref dimidsp);
                if (returnValue != NC_NOERR) throw new Exception("Cannot open NetCDF file");

                dimlenp1 = 0;
                dimlenp2 = 0;
                dimlenp3 = 0;

                NetCDF.nc_inq_dimlen(ncid, dimids[0], ref dimlenp1);
                NetCDF.nc_inq_dimlen(ncid, dimids[1], ref dimlenp2);
                NetCDF.nc_inq_dimlen(ncid, dimids[2], ref dimlenp3);

                if (typeof(T) == (typeof(Int32)))
                {
                    int[, ,] data2 = new int[dimlenp1, dimlenp2, dimlenp3];
                    // The flat buffer holds dimlenp1*dimlenp2*dimlenp3 values, 24 for a 2 by 3 by
                    // 4 variable.
                    int[] data_var = new int[dimlenp1 * dimlenp2 * dimlenp3];

                    returnValue = NetCDF.nc_get_var_int(ncid, varid, data_var);

                    int n = 0;
                    for (int n1 = 0; n1 < dimlenp1; n1++)
                    {
                        for (int n2 = 0; n2 < dimlenp2; n2++)
                        {
                            for (int n3 = 0; n3 < dimlenp3; n3++)
                            {
                                // n++ walks the flat buffer in netCDF order with the last index
                                // fastest, so [n1,n2,n3] receives index
                                // (n1*dimlenp2+n2)*dimlenp3+n3; in a 2 by 3 by 4 variable, [1,2,3]
                                // takes index 23, the last element.
                                data2[n1, n2, n3] = data_var[n++];
                            }
                        }
                    }

                    data = data2 as T[, ,];

                }
                else if (typeof(T) == (typeof(Int16)))
                {
                    // Of the three readers, only this one handles short, through nc_get_var_short;
                    // the 1D and 2D readers throw for it.
                    short[, ,] data2 = new short[dimlenp1, dimlenp2, dimlenp3];
                    short[] data_var = new short[dimlenp1 * dimlenp2 * dimlenp3];

                    returnValue = NetCDF.nc_get_var_short(ncid, varid, data_var);

                    int n = 0;
                    for (int n1 = 0; n1 < dimlenp1; n1++)
                    {
                        for (int n2 = 0; n2 < dimlenp2; n2++)
                        {
                            for (int n3 = 0; n3 < dimlenp3; n3++)
                            {
                                data2[n1, n2, n3] = data_var[n++];
                            }
                        }
                    }
                    
                    data = data2 as T[, ,];

                }
                else if (typeof(T) == (typeof(Double)))
                {
                    double[, ,] data2 = new double[dimlenp1, dimlenp2, dimlenp3];
                    double[] data_var = new double[dimlenp1 * dimlenp2 * dimlenp3];

                    returnValue = NetCDF.nc_get_var_double(ncid, varid, data_var);

                    int n = 0;
                    for (int n1 = 0; n1 < dimlenp1; n1++)
                    {
                        for (int n2 = 0; n2 < dimlenp2; n2++)
                        {
                            for (int n3 = 0; n3 < dimlenp3; n3++)
                            {
                                data2[n1, n2, n3] = data_var[n++];
                            }
                        }
                    }

                    data = data2 as T[, ,];

                }
                else
                {
                    throw new Exception("Type is not supported");
                }
                

                // As in the other readers, a failed getter turns the already filled array into an
                // exception rather than a return value.
                if (returnValue != NC_NOERR) { throw new Exception("Variable not found"); }

                return data;
            }
            finally
            {
                NetCDF.nc_close(ncid);
            }
        }
        #endregion

        #region Time methods
        /// <summary>
        /// Splits a fractional hour count into whole hours, minutes, seconds and rounded
        /// milliseconds and adds them to DateTime.MinValue; for 25.5, h = 25, minutes = 30 and
        /// seconds = 0, giving 01:30 on the second day of year 1, because TimeSpan carries the
        /// extra hours into days.
        /// </summary>
        [OperationName("netcdf_time")]
        public static DateTime time(double hourTicks)
        {

            // Math.Floor rounds toward negative infinity; a negative input places the result
            // before DateTime.MinValue, and the DateTime addition rejects that with an exception.
            var h = (int)Math.Floor(hourTicks);
            var minutes = (hourTicks - h) * 60;
            var m = (int)Math.Floor(minutes);
            var seconds = (minutes - m) * 60;
            var s = (int)Math.Floor(seconds);
            // Rounding can give ms = 1000 when the leftover is just under a second; the TimeSpan
            // constructor carries that into the next second.
            var ms = (int)Math.Round((seconds - s) * 1000);

            return DateTime.MinValue + new TimeSpan(0, h, m, s, ms);
        }

        /// <summary>
        /// Reverses time by expressing the span since DateTime.MinValue in fractional hours, so
        /// 01:30 on the second day of year 1 returns 25.5; the DateTime Kind plays no part.
        /// </summary>
        [OperationName("netcdf_timeToTicks")]
        public static double timeToTicks(DateTime dateTime)
        {
            return dateTime.Subtract(DateTime.MinValue).TotalHours;
        }

        #endregion
    }
}
