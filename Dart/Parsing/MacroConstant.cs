/*
 * Wraps a literal value of any type as a leaf expression; Expand returns a new node with the same
 * value, and ToString prints it in the macro syntax chosen by the value's runtime type.
 */
namespace Dart.Parsing
{
    using System;

    public class MacroConstant<T>: MacroExpression
    {
        private T v;

        public MacroConstant(T v)
        {
            this.v = v;
        }

        public T Value
        {
            get { return v; }
        }

        public override string ToString()
        {
            if (v is string) return string.Format("\"{0}\"", v);
            if (v is double)
            {
                string d = ((double)(object)v).ToString("R", System.Globalization.CultureInfo.InvariantCulture);
                // Round-trip digits in the invariant culture; a whole number such as 3 gains ".0"
                // so it still reads as a double.
                return d.IndexOfAny(new[] { '.', 'E' }) < 0 ? d + ".0" : d;
            }
            if (v is DateTime) return string.Format("@\"{0}\"", v);
            if (v is TimeSpan)
            {
                var ts = (TimeSpan)(object)v;
                return string.Format("@\"{0}d {1}h {2}m {3}s\"", ts.Days, ts.Hours, ts.Minutes, ts.Seconds);
            }

            return string.Format("{0}", v);
        }

        public override MacroExpression Expand()
        {
            return new MacroConstant<T>(v);
        }
    }
}
