/*
 * Every argument is joined with spaces into one expression text, expanded by the macro
 * precompiler, parsed against the registered operations, rewritten by the two optimizer visitors
 * and evaluated once. Exit code 0 follows printing the value; an exception thrown inside the try
 * block instead writes its messages to standard error and gives 1.
 */
using System;
using System.Globalization;
using System.Linq.Expressions;
using System.Reflection;
using Dart;
using Dart.Optimization;
using Dart.Parsing;

namespace DartConsole
{
    /// <summary>
    /// Evaluates the expression text given on the command line: macros are precompiled, the text is
    /// parsed over the operations of the registered assemblies, optimised and evaluated.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Assemblies whose operations and merge optimisations are registered
        /// </summary>
        private static readonly Assembly[] Sources =
        {
            typeof(OperationLibrary).Assembly,
            typeof(dart.sources.netCDFOperations).Assembly,
        };

        public static int Main(string[] args)
        {
            OperationLibrary library = new OperationLibrary();
            MergeTable merges = new MergeTable();
            // Registration runs before the try, so an exception thrown here is not reported by the
            // handler below.
            foreach (Assembly assembly in Sources)
            {
                library.AddMethods(assembly);
                merges.AddOptimizationPairs(assembly);
            }

            try
            {
                MacroParser macros = new MacroParser(string.Join(" ", args));
                macros.MoveNext();
                string text = new Precompiler().Precompile(macros).ToString();

                LambdaExpression lambda = new DartParser(library).ParseExpression(text);
                ExpressionOptimizer optimizer = new ExpressionOptimizer(lambda);
                optimizer.AddVisitor(new GetLengthSubarrayVisitor());
                optimizer.AddVisitor(new MergeVisitor(merges));
                object value = optimizer.Optimize().Evaluate();

                // A non-array value is converted with the invariant culture, so 1.5 prints as
                // "1.5" in any locale, and a null value prints an empty line.
                Console.WriteLine(value is Array ? ManagedGraphExpression.BuildTree(value).ToString()
                    : Convert.ToString(value, CultureInfo.InvariantCulture));
                return 0;
            }
            catch (Exception ex)
            {
                // Walking the InnerException chain prints each wrapped message as well, outermost
                // first, one per line.
                for (Exception e = ex; e != null; e = e.InnerException)
                    Console.Error.WriteLine(e.Message);
                return 1;
            }
        }
    }
}
