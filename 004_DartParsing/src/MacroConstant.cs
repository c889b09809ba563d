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
            if (v is double) return string.Format("{0:F}", v);
            if (v is DateTime) return string.Format("@\"{0}\"", v);
            if (v is TimeSpan)
            {
                var ts = (TimeSpan)(object)v;
                return string.Format("@\"{0}d {1}h\"", ts.Days, ts.Hours);
            }

            return string.Format("{0}", v);
        }

        public override MacroExpression Expand()
        {
            return new MacroConstant<T>(v);
        }
    }
}
