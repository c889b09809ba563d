namespace Dart.Parsing
{
    /// <summary>
    /// A parameter of a lambda expression; its type name is empty when not written
    /// </summary>
    public class MacroLambdaParameter
    {
        private string name;
        private string type;

        public MacroLambdaParameter(string name, string type)
        {
            this.name = name;
            this.type = type;
        }

        public string Name
        {
            get { return name; }
        }

        public string Type
        {
            get { return type; }
        }

        public override string ToString()
        {
            return name;
        }
    }
}
