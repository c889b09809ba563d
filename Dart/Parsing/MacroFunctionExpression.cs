/*
 * Represents a call as a function name plus argument expressions; Expand expands every argument
 * into a new list under the same name, and ToString prints name(arg, arg).
 */
namespace Dart.Parsing 
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;

    public class MacroFunctionExpression: MacroExpression
    {
        private string func;
        private List<MacroExpression> args;

        public MacroFunctionExpression(string func, List<MacroExpression> args)
        {
            this.func = func;
            // The list passed in is kept as is, not copied, so later changes to it show through
            // Arguments.
            this.args = args;
        }

        public MacroFunctionExpression(string func, params MacroExpression[] args)
        {
            this.func = func;
            // The params overload copies the array into its own list, so both constructors leave
            // args as a List.
            this.args = new List<MacroExpression>();
            foreach (var arg in args) this.args.Add(arg);
        }

        public string Function
        {
            get { return func; }
        }

        public System.Collections.Generic.IEnumerable<MacroExpression> Arguments
        {
            get { return args; }
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(func);
            sb.Append("(");
            // With no arguments the loop is skipped and the call prints as f().
            for (int i=0; i<args.Count; i++)
            {
                sb.Append(args[i].ToString());
                if (i < args.Count - 1) sb.Append(", ");
            }
            sb.Append(")");
            return sb.ToString();
        }

        public override MacroExpression Expand()
        {
            var arg = new List<MacroExpression>(args.Count);
            foreach (var a in args) arg.Add(a.Expand());
            return new MacroFunctionExpression(func, arg);
        }
    }
}
