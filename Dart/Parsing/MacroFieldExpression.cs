/*
 * Represents member access on a target expression; Expand expands only the target and keeps the
 * field name.
 */
namespace Dart.Parsing
{
    public class MacroFieldExpression : MacroExpression
    {
        private MacroExpression target;
        private string field;

        public MacroFieldExpression(MacroExpression target, string field)
        {
            this.target = target;
            this.field = field;
        }

        public MacroExpression Target
        {
            get { return target; }
        }

        public string Field
        {
            get { return field; }
        }

        public override MacroExpression Expand()
        {
            return new MacroFieldExpression(target.Expand(), field);
        }

        public override string ToString()
        {
            // A binary target is parenthesized so that a+b with field x prints as (a+b).x rather
            // than a+b.x, which would read as a+(b.x).
            if (target is MacroBinaryExpression)
                return string.Format("({0}).{1}", target.ToString(), field);
            else return string.Format("{0}.{1}", target.ToString(), field);
        }
    }
}
