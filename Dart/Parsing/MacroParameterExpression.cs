/*
 * Wraps a parameter as a leaf expression printed as the parameter itself; the generic form expands
 * to a fresh wrapper, while the definition-parameter form expands by substituting the value bound
 * to the parameter.
 */
namespace Dart.Parsing
{
    using System;

    public class MacroParameterExpression<T> : MacroExpression
    {
        protected T parameter;

        public MacroParameterExpression(T parameter)
        {
            this.parameter = parameter;
        }

        public T Parameter
        {
            get { return parameter; }
        }

        public override MacroExpression Expand()
        {
            return new MacroParameterExpression<T>(parameter);
        }

        public override string ToString()
        {
            return parameter.ToString();
        }
    }

    public class MacroDefinitionParameterExpression : MacroParameterExpression<DefinitionParameter>
    {
        public MacroDefinitionParameterExpression(DefinitionParameter p)
            : base(p)
        {
        }

        public override MacroExpression Expand()
        {
            // Throws when no value is bound; the bound value is returned itself, not expanded
            // again or copied.
            if (parameter.Value == null) throw new Exception("Something wrong has happened. Missing parameter value");
            return parameter.Value;
        }
    }
}
