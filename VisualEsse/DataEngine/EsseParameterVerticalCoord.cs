/*
 * Groups parameter descriptions that share one vertical coordinate, keyed by level number, and
 * uses that coordinate's display string as its text.
 */
using System;
using System.Collections.Generic;

namespace VisualEsse.DataEngine
{
    public class EsseParameterVerticalCoord
    {
        private VerticalCoordDescription vc;
        private Dictionary<int, EsseParameterDescription> parameters;

        public EsseParameterVerticalCoord(VerticalCoordDescription vc)
        {
            this.vc = vc;
            parameters = new Dictionary<int, EsseParameterDescription>();
        }

        public void AddLevel(int level, EsseParameterDescription parameter)
        {
            // Dictionary.Add throws ArgumentException if this level was already added, so each
            // level holds one description.
            parameters.Add(level, parameter);
        }

        public override string ToString() {
            return vc.DisplayString;
        }

        public VerticalCoordDescription VerticalCoord
        {
            get { return vc; }
        }
        public int LevelCount
        {
            get { return parameters.Count; }
        }
        public IEnumerable<Int32> Levels()
        {
            // Keys come in dictionary enumeration order, which is not guaranteed to be sorted by
            // level.
            foreach (int key in parameters.Keys)
            {
                yield return key;
            }
        }

        public EsseParameterDescription this[int level]
        {
            // Throws KeyNotFoundException for a level that was never added; Levels lists the valid
            // keys.
            get { return parameters[level]; }
        }
    }
}
