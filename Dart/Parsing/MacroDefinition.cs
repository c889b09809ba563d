namespace Dart.Parsing
{
    using System.Collections.Generic;

    /// <summary>
    /// A def or with definition: a name, its parameters and the body it stands for
    /// </summary>
    public class MacroDefinition
    {
        private string name;
        private List<DefinitionParameter> pars;
        private MacroExpression body;

        public MacroDefinition(string name, List<DefinitionParameter> pars, MacroExpression body)
        {
            this.name = name;
            this.pars = pars;
            this.body = body;
        }

        public MacroDefinition(string name, MacroExpression body)
            : this(name, new List<DefinitionParameter>(), body)
        {
        }

        public string Name
        {
            get { return name; }
        }

        public int ParameterCount
        {
            get { return pars.Count; }
        }

        public MacroExpression Body
        {
            get { return body; }
        }

        /// <summary>
        /// Gives the parameters the values of the arguments and returns the body expanded with them
        /// </summary>
        public MacroExpression Expand(List<MacroExpression> args)
        {
            for (int i = 0; i < pars.Count; i++)
                pars[i].Value = args[i];
            return body.Expand();
        }
    }
}
