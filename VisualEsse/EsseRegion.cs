/*
 * Holds grid points, a time range and a time step, and works out the grid spacing from the points
 * as they are added. Each setter, AddPoint and RemovePoint raises RegionChanged afterwards.
 * GridMin and GridMax fold all points into corner values.
 */
using System;
using System.Collections.Generic;
using Types = VisualEsse.DataEngine.Types;

namespace VisualEsse
{
	public class EsseRegion : ICloneable
	{
		protected List<Types.double2> points = new List<Types.double2>();
		protected DateTime startDate;
		protected DateTime stopDate;
		/// <summary>
		/// Kept in whole minutes, so the TimeStep setter truncates: 90 seconds becomes 1 minute.
		/// </summary>
		protected int timeStep;

		/// <summary>
		/// -1 means no spacing has been found yet; y gives latitude and x gives longitude.
		/// </summary>
		protected double latStep = -1, lonStep = -1;

		public EsseRegionChangedHandler RegionChanged;

		public double LatStep { get { return latStep; } }
		public double LonStep { get { return lonStep; } }

		protected virtual void OnRegionChanged()
		{
			if (RegionChanged != null)
				RegionChanged(this);

		}


		public DateTime From
		{
			get { return startDate; }
			set { startDate = value; OnRegionChanged(); }
		}

		public DateTime To
		{
			get { return stopDate; }
			set { stopDate = value; OnRegionChanged(); }
		}

		public TimeSpan TimeStep
		{
			get { return new TimeSpan(0, timeStep, 0); }
			set { timeStep = (int)value.TotalMinutes; OnRegionChanged(); }
		}

		public IEnumerable<Types.double2> Points
		{
			get { return points; }
		}

		public int PointsCount
		{
			get { return points.Count; }
		}

		/// <summary>
		/// Each spacing comes from the first consecutive pair that differs in that coordinate and
		/// is then kept. For example, (10, 50) then (10, 50.5) gives latStep 0.5 while lonStep
		/// stays -1. RemovePoint never resets either spacing.
		/// </summary>
		public void AddPoint(Types.double2 pt)
		{
			points.Add(pt);
			int c = points.Count - 1;

			// vypocitame krok siete v jednotlivych smeroch
			if (c > 0)
			{
				if (latStep <= 0)
				{
					Types.double2 prev = points[c - 1];
					if (prev.y != pt.y) // krok nemoze byt 0, deli sa nim
						latStep = Math.Abs(pt.y - prev.y);
				}

				if (lonStep <= 0)
				{
					Types.double2 prev = points[c - 1];
					if (prev.x != pt.x) // krok nemoze byt 0, deli sa nim
						lonStep = Math.Abs(pt.x - prev.x);
				}
			}

			OnRegionChanged();
		}

		public void RemovePoint(Types.double2 pt)
		{
			points.Remove(pt);
			OnRegionChanged();
		}

		/// <summary>
		/// Folds double2.Min over all points; an empty region throws ArgumentOutOfRangeException at
		/// points[0].
		/// </summary>
		public Types.double2 GridMin
		{
			get
			{
				Types.double2 pt = points[0];
				for (int i = 1; i < points.Count; i++)
					pt = Types.double2.Min(pt, points[i]);
				return pt;
			}
		}

		public Types.double2 GridMax
		{
			get
			{
				Types.double2 pt = points[0];
				for (int i = 1; i < points.Count; i++)
					pt = Types.double2.Max(pt, points[i]);
				return pt;
			}
		}

		#region ICloneable Members

		/// <summary>
		/// The copy gets its own point list, but no RegionChanged subscribers.
		/// </summary>
		public object Clone()
		{
			EsseRegion re = new EsseRegion();
			re.startDate = startDate;
			re.stopDate = stopDate;
			re.timeStep = timeStep;
			re.latStep = latStep;
			re.lonStep = lonStep;

			List<Types.double2> lst = new List<Types.double2>(points.Count);
			foreach (Types.double2 pt in points)
				lst.Add(pt);

			re.points = lst;

			return re;
		}

		#endregion
	}
}
