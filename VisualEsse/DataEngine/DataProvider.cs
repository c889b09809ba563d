/*
 * Serves as the base for providers that turn a parameter and a moment into a two-dimensional grid
 * data source, which each subclass builds in CreateDataSource. The constructor can build the
 * default ESSe metadata provider from the home directory, and the spatial and temporal extent
 * properties all read from that object. If it was never set, reading them throws a
 * NullReferenceException. The whole-globe limits are fixed values and need no metadata. A disposed
 * flag, shared by Dispose and the finalizer, keeps cleanup from running twice.
 */
using System;
using VisualEsse.DataEngine.Types;

namespace VisualEsse.DataEngine
{
	/// <summary>
	/// Base class for loading gridded data and additional information about it.
	/// </summary>
	public abstract class DataProvider : ITimeContext, IDisposable
	{
		/// <summary>
		/// Reference to the metadata provider object associated with this DataProvider.
		/// </summary>
		protected MetadataProvider metadataProvider = null;

		/// <summary>
		/// Abstract method to create a data source of a given parameter for a given time step.
		/// </summary>
		/// <param name="parameter">
		/// An EsseParameterDescription describing the requested parameter.
		/// </param>
		/// <param name="when">
		/// Reference DateTime for the time step at which the requested parameter's maps are to be retrieved.
		/// </param>
		/// <returns>
		/// A data source containing the contents of the parameter's maps for the requested timestep.
		/// </returns>
		public abstract IGrid2dDataSource CreateDataSource(EsseParameterDescription parameter, DateTime when);

		/// <summary>
		/// Main constructor for DataProvider (initiates a EsseMetadataProvider on the given home directory).
		/// </summary>
		/// <param name="homeDirectory">
		/// Path to the home directory for this data provider where all ESSe output files are to be found.
		/// </param>
		public DataProvider(string homeDirectory) : this (homeDirectory, true)
		{
		}

		//Default Dispose flag
		private bool disposed = false;

		/// <summary>
		/// Alternate constructor to allow the caller to "bypass" the default Esse metadata provider if no original metadata is available
		/// (i.e. if the caller is to instantiate a specific MetadataProvider as required)
		/// </summary>
		/// <param name="homeDirectory">
		/// Path to the home directory for this data provider where all ESSe output files are to be found.
		/// </param>
		/// <param name="createDefaultMetadataProvider">
		/// Boolean value indicating whether the default EsseMetadataProvider is to be created.
		/// </param>
		public DataProvider(string homeDirectory, bool createDefaultMetadataProvider)
		{
			//Optionally create Default Esse Metadata provider
			if(createDefaultMetadataProvider)
			{
				// This is the only place in this class that assigns the field. When the flag is
				// false, the field stays null, and a subclass must assign the protected field
				// before any grid or time property is read.
				metadataProvider = EsseMetadataProvider.CreateEsseMetadataProvider(homeDirectory);
			}
		}

		/// <summary>
		/// Returns a reference to the given MetadataProvider object tied to this DataProvider.
		/// </summary>
		public MetadataProvider MetadataProvider
		{
			get
			{
				// This returns null when the default provider was skipped and no subclass has
				// assigned one.
				return (metadataProvider);
			}
		}

		/// <summary>
		/// Returns GeoPoint object with the absolute spatial domain limit in latitude-longitude
		/// </summary>
		public virtual GeoPoint GlobalMin
		{
			get
			{
				// The whole-globe lower bound is constant and does not depend on metadata. A new
				// GeoPoint is built on every read.
				return new GeoPoint(-90.0f, -180.0f);
			}
		}

		/// <summary>
		/// Returns GeoPoint object with the absolute spatial domain limit in latitude-longitude
		/// </summary>
		public virtual GeoPoint GlobalMax
		{
			get
			{
				// This is the constant upper counterpart of GlobalMin. It may enclose a much wider
				// area than GridMax.
				return new GeoPoint(90.0f, 180.0f);
			}
		}

		/// <summary>
		/// Returns GeoPoint object with the minimum spatial domain limit in latitude-longitude
		/// </summary>
		public virtual GeoPoint GridMin
		{
			get
			{
				// The lower-left corner of the metadata's spatial domain bounds the area that
				// actually holds data.
				return (metadataProvider.SpatialGrid.Domain.LowerLeft);
			}
		}


		/// <summary>
		/// Returns GeoPoint object with the maximum spatial domain limit in latitude-longitude
		/// </summary>
		public virtual GeoPoint GridMax
		{
			get
			{
				// This is the upper-right corner of the same spatial domain that GridMin reads.
				return (metadataProvider.SpatialGrid.Domain.UpperRight);
			}
		}


		/// <summary>
		/// Returns the spatial grid step size in latitude-longitude units
		/// </summary>
		public virtual GeoPoint GridStep
		{
			get
			{
				// The step spacing between grid points comes from the same spatial grid as the
				// domain corners.
				return (metadataProvider.SpatialGrid.Step);
			}
		}


		/// <summary>
		/// Returns the minimum DateTime for which the DataProvider has data available.
		/// </summary>
		public virtual DateTime TimeMin
		{
			get
			{
				// The start of the available time range comes from the metadata's temporal grid.
				return metadataProvider.TemporalGrid.DateFrom;
			}
		}


		/// <summary>
		/// Returns the maximum DateTime for which the DataProvider has data available.
		/// </summary>
		public virtual DateTime TimeMax
		{
			get
			{
				// This is the end of the same temporal grid range that TimeMin reads.
				return metadataProvider.TemporalGrid.DateTo;
			}
		}


		/// <summary>
		/// Returns a TimeSpan object describing the time step represented by the DataProvider.
		/// </summary>
		public virtual TimeSpan TimeStep
		{
			get
			{
				// This is the spacing between moments on that temporal grid.
				return metadataProvider.TemporalGrid.TimeStep;
			}
		}

		/// <summary>
		/// Finalizer will check if the disposed flag is set and call Dispose if the finalizer is not disabled.
		/// </summary>
		~DataProvider()
		{
			//Check for disposed flag
			if(!disposed) this.Dispose();
		}

		/// <summary>
		/// Common IDispose interface for DataProviders. Extended classes should call
		/// DataProvider.Dispose from their own Dispose methods.
		/// </summary>
		public virtual void Dispose()
		{
			// Setting the flag first means the finalizer's check skips a second call to Dispose.
			disposed = true;
			// After an explicit Dispose, the runtime no longer runs the finalizer for this object.
			GC.SuppressFinalize(this);
		}
	}
}
