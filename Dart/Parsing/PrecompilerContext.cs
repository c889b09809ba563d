/*
 * Tracks scoped names while compiling macros: definitions, definition parameters, lambda
 * parameters, and a stack of arrays being indexed. Each kind is stack-shaped: callers take a
 * marker or begin a level, add names, then remove back to that point, so names added inside a
 * construct vanish when it ends.
 */
namespace Dart.Parsing
{
    using System;
    using System.Collections.Generic;

    public class PrecompilerContext
    {
        private Dictionary<string, MacroDefinition> defs = new Dictionary<string,MacroDefinition>();
        private Stack<string> defNames = new Stack<string>();
        private Dictionary<string, DefinitionParameter> pars = new Dictionary<string,DefinitionParameter>();
        private Stack<string> parNames = new Stack<string>();
        private List<MacroLambdaParameter> lambdaPars = new List<MacroLambdaParameter>();
        private Stack<int> lambdaParsCount = new Stack<int>();
        private Stack<MacroExpression> currentArray = new Stack<MacroExpression>();
        private Stack<int> currentIndex = new Stack<int>();

        public bool ContainsName(string name)
        {
            return defs.ContainsKey(name) || pars.ContainsKey(name) || LookupLambdaParameter(name) != null;
        }

        //
        // Definitions 
        //

        public int GetDefinitionsMarker()
        {
            // The marker is the count of definitions added so far; passing it to RemoveDefinitions
            // later drops every definition added after it.
            return defNames.Count;
        }

        public void RemoveDefinitions(int marker)
        {
            // A marker above the current count throws; otherwise names are popped newest first
            // until the count matches.
            if (defNames.Count < marker) throw new ArgumentException("Incorrect marker value");
            while (defNames.Count > marker) defs.Remove(defNames.Pop());
        }

        //
        // Parameters (for defintions)
        //
        public int GetParametersMarker()
        {
            return parNames.Count;
        }

        public void RemoveParameters(int marker)
        {
            if (parNames.Count < marker) throw new ArgumentException("Incorrect marker value");
            while (parNames.Count > marker) pars.Remove(parNames.Pop());
        }

        //
        // Parameters (for lamda-expressions)
        //

        public void BeginAddingLambdaParameters()
        {
            // Records where the current lambda's parameters start; RemoveLambdaParameters
            // truncates the list back to this count, so calls must pair like brackets.
            lambdaParsCount.Push(lambdaPars.Count);
        }

        public void RemoveLambdaParameters()
        {
            var c = lambdaParsCount.Pop();
            // Pop throws if no Begin call is pending; parameters added since the matching Begin
            // are removed.
            if (c < lambdaPars.Count) lambdaPars.RemoveRange(c, lambdaPars.Count - c);
        }

        public void AddParameter(MacroLambdaParameter parameter)
        {
            lambdaPars.Add(parameter);
        }

        public MacroLambdaParameter LookupLambdaParameter(string name)
        {
            // FindLast picks the most recently added match, so an inner lambda's x shadows an
            // outer x; returns null if none matches.
            return lambdaPars.FindLast(p => p.Name == name);
        }

        public Type LookupType(string p)
        {
            return null;
        }

        internal Type GetTypeFromVariableName(string p)
        {
            return typeof(int);
        }

        public void AddDefinition(MacroDefinition def)
        {
            if (ContainsDefinition(def.Name, def.ParameterCount)) throw new InvalidOperationException("Cannot add definition with duplicate name");
            // Keys combine name and parameter count, so max with 2 and max with 3 parameters are
            // stored as max@2 and max@3 and coexist.
            defs.Add(def.Name + "@" + def.ParameterCount.ToString(), def);
            defNames.Push(def.Name + "@" + def.ParameterCount.ToString());
        }

        public bool ContainsDefinition(string name, int parameterCount)
        {
            string tmp = name + "@" + parameterCount.ToString();
            return defs.ContainsKey(tmp);
        }

        public MacroDefinition LookupDefinition(string name, int parameterCount)
        {
            string tmp = name + "@" + parameterCount.ToString();
            if (defs.ContainsKey(tmp)) return defs[tmp];
            return null;
        }

        public void AddParameter(DefinitionParameter par)
        {
            // Dictionary.Add throws on a name already in scope, so definition parameters cannot
            // shadow each other.
            pars.Add(par.Name, par);
            parNames.Push(par.Name);
        }

        public DefinitionParameter LookupDefinitionParameter(string name)
        {
            if (pars.ContainsKey(name)) return pars[name];
            return null;
        }

        public void AddParameters(List<DefinitionParameter> parameters)
        {
            foreach (var p in parameters) AddParameter(p);
        }

        public void AddParameters(List<MacroLambdaParameter> parameters)
        {
            // Overload resolution sends each item to the lambda-parameter AddParameter.
            foreach (var p in parameters) AddParameter(p);
        }

        public void BeginIndexer(MacroExpression array)
        {
            currentArray.Push(array);
            // Array and index stacks are pushed and popped together, so the top index always
            // belongs to the top array, starting at 0.
            currentIndex.Push(0);
        }

        public void EndIndexer()
        {
            if (currentArray.Count == 0) throw new InvalidOperationException("EndIndexer is called without BeginIndexer");
            currentArray.Pop();
            currentIndex.Pop();
        }

        public void NextIndex()
        {
            if (currentArray.Count == 0) throw new InvalidOperationException("NextIndex is called without BeginIndexer");
            currentIndex.Push(currentIndex.Pop() + 1);
        }

        public MacroExpression CurrentArray
        {
            get { return currentArray.Count > 0 ? currentArray.Peek() : null; }
        }

        /// <summary>
        /// Peek throws InvalidOperationException when no indexer is open, unlike CurrentArray,
        /// which returns null.
        /// </summary>
        public int CurrentIndex { get { return currentIndex.Peek(); } }
    }
}
