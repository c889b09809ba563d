namespace Dart.Parsing
{
    /// <summary>
    /// A parameter of a definition
    /// </summary>
    public class DefinitionParameter
    {
        private string name;
        private MacroExpression value;

        public DefinitionParameter(string name)
        {
            this.name = name;
        }

        public string Name
        {
            get { return name; }
        }

        /// <summary>
        /// The argument of the expansion; until one is given, the parameter stands for itself
        /// </summary>
        public MacroExpression Value
        {
            get { return value ?? new MacroDefinitionParameterExpression(this); }
            set { this.value = value; }
        }

        public override string ToString()
        {
            return name;
        }
    }
}
