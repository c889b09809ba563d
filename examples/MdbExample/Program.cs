using System;
using ru.zalrano.mdb;

/// <summary>
/// Reads the first values of a double variable from an array database on SQL Server:
/// MdbExample.exe "Server=...;Database=...;User Id=...;Password=..." variable count[,count...]
/// </summary>
static class Program
{
    static void Main(string[] args)
    {
        int[] count = Array.ConvertAll(args[2].Split(','), int.Parse);
        int[] start = new int[count.Length], stride = new int[count.Length];
        for (int i = 0; i < count.Length; i++)
            stride[i] = 1;
        int ncid, varid;
        double[] data;
        NcConnector.nc_open(args[0], 0, out ncid);
        NcConnector.nc_inq_varid(ncid, args[1], out varid);
        NcConnector.nc_get_vars_double(ncid, varid, start, count, stride, out data);
        NcConnector.nc_close(ncid);
        Console.WriteLine("{0} ({1} values): {2}", args[1], data.Length, string.Join(" ", data));
    }
}
