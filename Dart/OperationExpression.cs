namespace Dart
{
    /// <summary>
    /// A call of a named operation in an expression built from an object graph
    /// </summary>
    public class OperationExpression : ManagedGraphExpression
    {
        private string name;
        private ManagedGraphExpression[] args;

        public OperationExpression(string name, ManagedGraphExpression[] args)
        {
            this.name = name;
            this.args = args;
        }

        public override string ToString()
        {
            return name + "(" + string.Join<ManagedGraphExpression>(", ", args) + ")";
        }
    }
}
