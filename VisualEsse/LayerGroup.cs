/*
 * Holds a list of child renderables and passes the renderer's lifecycle calls on to them, so a set
 * of layers acts as one object. Add keeps the list sorted by render priority, so Render, Update
 * and selection visit children in ascending priority order. Update initializes the group on its
 * first call, which initializes each child that is switched on. When the group is off, Render,
 * Update and selection do nothing, and children that are off are skipped.
 */
using System;
using System.Collections.Generic;

using WorldWind.Renderable;

namespace VisualEsse
{
	public class LayerGroup : RenderableObject
	{
		private List<RenderableObject> layers;

		public LayerGroup(string name)
			: base(name)
		{
			layers = new List<RenderableObject>();
		}

		public RenderableObject Add(RenderableObject layer)
		{
			layers.Add(layer);
			SortChildren();

			return layer;
		}

		public void SortChildren()
		{
			lock (layers)
			{
				// The comparison subtracts the two priorities as integers, so the lower value
				// sorts first; for example, priorities 1 and 3 give -2, which places the first
				// object ahead of the second.
				layers.Sort(delegate(RenderableObject r1, RenderableObject r2)
				{ return (int)r1.RenderPriority - (int)r2.RenderPriority; });
			}
		}

		public bool Remove(RenderableObject layer)
		{
			lock (layers)
				return layers.Remove(layer);
		}

		public bool Remove(string name)
		{
			RenderableObject delRenderableObject = null;
			lock (layers)
			{
				// Only the first child with a matching name is taken, so later children with the
				// same name stay in the list.
				foreach (RenderableObject ro in layers)
				{
					if (ro.Name == name)
					{
						delRenderableObject = ro;
						break;
					}
				}

				if (delRenderableObject != null)
					return layers.Remove(delRenderableObject);

				return (delRenderableObject != null);
			}
		}

		public override void Dispose()
		{
			foreach (RenderableObject ro in layers)
			{
				ro.Dispose();
			}
			layers.Clear();
		}

		public override void Initialize(WorldWind.DrawArgs drawArgs)
		{
			// Initialize all layers that are switched on
			foreach (RenderableObject ro in layers)
			{
				try
				{
					if (ro.IsOn)
						ro.Initialize(drawArgs);
				}
				catch (Exception)
				{
					// If some of the layers silently fail, continue initializing the other layers.
				}
			}
			// The flag is set even when a child's Initialize threw, so Update will not retry
			// initialization.
			isInitialized = true;
		}

		public override bool PerformSelectionAction(WorldWind.DrawArgs drawArgs)
		{
			if (!IsOn) return false;
			// Children are tried in sorted order, and the first one that reports it handled the
			// selection ends the search.
			foreach (RenderableObject ro in layers)
			{
				if (ro.IsOn)
					if (ro.isSelectable)
						if (ro.PerformSelectionAction(drawArgs))
							return true;
			}
			return false;
		}

		public override void Render(WorldWind.DrawArgs drawArgs)
		{
			try
			{
				if (!IsOn) return;
				lock (layers)
				{
					foreach (RenderableObject ro in layers)
					{
						if (ro.IsOn)
							ro.Render(drawArgs);
					}
				}
			}
			catch (Exception)
			{
				// Some renderables can randomely crash, we don't want to go down with the show.
			}
		}

		public override void Update(WorldWind.DrawArgs drawArgs)
		{
			try
			{
				if (!IsOn) return;

				if (!isInitialized)
					Initialize(drawArgs);

				foreach (RenderableObject ro in layers)
				{
					if (ro.IsOn)
						ro.Update(drawArgs);
				}
			}
			catch (Exception)
			{
				// Some renderables can randomly crash, don't let them kill the entire show.
			}
		}
	}
}
