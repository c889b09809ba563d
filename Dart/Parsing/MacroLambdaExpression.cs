/*
 * Represents a lambda as a parameter list and a body expression; Expand expands only the body, and
 * ToString prints the parameters in parentheses followed by => and the body.
 */
namespace Dart.Parsing
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;

    public class MacroLambdaExpression : MacroExpression
    {
        private List<MacroLambdaParameter> pars;
        private MacroExpression body;

        public MacroLambdaExpression(MacroExpression body, List<MacroLambdaParameter> pars)
        {
            this.pars = pars;
            this.body = body;
        }

        public MacroLambdaExpression(MacroExpression body, params MacroLambdaParameter[] pars)
        {
            this.pars = new List<MacroLambdaParameter>();
            foreach (var p in pars) this.pars.Add(p);
            this.body = body;
        }

        public System.Collections.Generic.IEnumerable<MacroLambdaParameter> Items
        {
            get { return pars; }
        }

        public MacroExpression Body
        {
            get { return body; }
        }

        public override MacroExpression Expand()
        {
            // The same parameter list instance is handed to the new node, so the original and the
            // expansion share it.
            return new MacroLambdaExpression(body.Expand(), pars);
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("(");
            for (int i = 0; i < pars.Count; i++)
            {
                // A parameter with a non-empty Type is printed as its type, a space, then its own
                // ToString text; parameters are separated by ", " and the list closes with )=>.
                if (!string.IsNullOrEmpty(pars[i].Type)) sb.Append(pars[i].Type).Append(' ');
                sb.Append(pars[i].ToString());
                if (i < pars.Count - 1) sb.Append(", ");
            }
            sb.Append(")=>");
            sb.Append(body.ToString());
            return sb.ToString();
        }
    }
}
