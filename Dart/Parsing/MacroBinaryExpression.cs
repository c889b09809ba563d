/*
 * Holds a binary operation as left operand, operator text and right operand. Expand rebuilds it
 * from both expanded operands. ToString prints infix text and uses OperatorPrecedence to add
 * parentheses only where a child binary expression would otherwise regroup.
 */
namespace Dart.Parsing 
{
    using System.Linq;
    using System.Text;

    public class MacroBinaryExpression : MacroExpression
    {
        private MacroExpression left;
        private MacroExpression right;
        private string op;

        public MacroBinaryExpression(MacroExpression left, MacroExpression right, string op)
        {
            this.left = left;
            this.right = right;
            this.op = op;
        }
        public MacroExpression Left
        {
            get { return left; }
        }

        public MacroExpression Right
        {
            get { return right; }
        }

        public string Operator
        {
            get { return op; }
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            // 1. (a + b) * c
            if (left is MacroBinaryExpression)
            {
                string lop = ((MacroBinaryExpression)left).Operator;
                // The left child is wrapped only when it binds more loosely than this operator:
                // for (a+b)*c, 3 > 2 gives parentheses, while a-b-c prints unchanged because equal
                // levels already group left to right.
                if (OperatorPrecedence.Get(op) > 
                    OperatorPrecedence.Get(lop))
                    sb.AppendFormat("({0})", left.ToString());
                else sb.Append(left.ToString());
            }
            else sb.Append(left.ToString());

            sb.Append(op);

            // 2. a * (b + c), a - (b - c)
            if (right is MacroBinaryExpression)
            {
                string rop = ((MacroBinaryExpression)right).Operator;
                // The right child is wrapped even at equal precedence, so a-(b-c) keeps its
                // parentheses; an operator missing from OperatorPrecedence throws here.
                if (OperatorPrecedence.Get(op) >=
                    OperatorPrecedence.Get(rop))
                    sb.AppendFormat("({0})", right.ToString());
                else sb.Append(right.ToString());
            }
            else sb.Append(right.ToString());

            return sb.ToString();
        }

        public override MacroExpression Expand()
        {
            return new MacroBinaryExpression(left.Expand(), right.Expand(), op);
        }
    }
}
