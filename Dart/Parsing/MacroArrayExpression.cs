/*
 * Represents an array literal as an ordered list of child expressions; Expand builds a new array
 * node from each child's expansion, and ToString prints the items in braces.
 */
namespace Dart.Parsing 
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;

    public class MacroArrayExpression: MacroExpression
    {
        private List<MacroExpression> items;

        public MacroArrayExpression(List<MacroExpression> items)
        {
            this.items = items;
        }

        public System.Collections.Generic.IEnumerable<MacroExpression> Items
        {
            get { return items; }
        }

        public override MacroExpression Expand()
        {
            List<MacroExpression> tmp = new List<MacroExpression>(items.Count);
            foreach(var expr in items) tmp.Add(expr.Expand());
            return new MacroArrayExpression(tmp);
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("{");
            // Items are joined with ", " and no separator follows the last, so three items print
            // as {a, b, c} and an empty list as {}.
            for (int i = 0; i < items.Count; i++)
            {
                sb.Append(items[i]);
                if (i < items.Count - 1) sb.Append(", ");
            }
            sb.Append("}");
            return sb.ToString();
        }
    }
}
