namespace ru.zalrano.mdb
{
	/// <summary>
	/// Result codes of the netCDF-style calls of NcConnector.
	/// </summary>
	public enum MdbError
	{
		NC_NOERR = 0,

		/// <summary>No variable of that name.</summary>
		NC_ENOTVAR = -49
	}
}
