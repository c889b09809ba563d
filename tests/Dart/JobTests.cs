/*
 * Exercises the Dart expression library. Text is parsed against an operation library built from
 * the library's own assembly, then either evaluated or passed through ExpressionOptimizer with
 * visitors before DartProgram evaluates it. Other tests build expressions with the typed
 * BaseOperations helpers, expand macros with the Precompiler, and turn attributed object graphs
 * into expression text. SubarrayOfUnfold registers a replacement for a subarray call on an unfold
 * result, and counts its calls so a test can see the optimizer used it.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using Dart;
using Dart.Linq;
using Dart.Optimization;
using Dart.Parsing;
using Xunit;

namespace Tests.Dart
{
    /// <summary>
    /// One test per job of the expression library
    /// </summary>
    public class JobTests
    {
        internal static OperationLibrary Library()
        {
            OperationLibrary lib = new OperationLibrary();
            // Registers every operation in the assembly that defines OperationLibrary, so all
            // tests parse against the same set.
            lib.AddMethods(typeof(OperationLibrary).Assembly);
            return lib;
        }

        internal static string Show(object v)
        {
            // Arrays print in expression syntax such as {3,8}; other values use the invariant
            // culture, giving 6.5 and month-first dates on any machine.
            return v is Array ? ManagedGraphExpression.BuildTree(v).ToString() : Convert.ToString(v, CultureInfo.InvariantCulture);
        }

        internal static DartProgram Optimize(string text, MergeTable merges)
        {
            // GetLengthSubarrayVisitor and a MergeVisitor over the given table are added before
            // Optimize runs.
            ExpressionOptimizer optimizer = new ExpressionOptimizer(new DartParser(Library()).ParseExpression(text));
            optimizer.AddVisitor(new GetLengthSubarrayVisitor());
            optimizer.AddVisitor(new MergeVisitor(merges));
            return optimizer.Optimize();
        }

        [Theory]
        [InlineData("1 + 2 * 3 - 4 / 2", "5")]
        [InlineData("(1.5 <= 2) && (3 > 4) || 2 == 2", "True")]
        [InlineData("2 == 2 || 1 / 0 == 0", "True")]
        [InlineData("1 != 2 && 2.5 != 2.5", "False")]
        [InlineData("max(2, 7) + min(0.5, 1.5) + round(2.5)", "10.5")]
        [InlineData("fold((a, b) => a + b, {1.0, 2.0, 3.5})", "6.5")]
        [InlineData("apply((x, y) => x * y, {1.0, 2.0}, {3.0, 4.0})", "{3,8}")]
        [InlineData("select({1.0, 5.0, 3.0}, (double x) => x > 2)", "{5,3}")]
        [InlineData("def sq(x) = x * x def two = 2.0 with a = 1, b = 3 sq(two) + a + b", "8")]
        [InlineData("@\"2020-01-01 00:00:00\" + hours(1.2) + @\"1w 1d\"", "01/09/2020 01:12:00")]
        public void EvaluatesText(string text, string expected)
        {
            Assert.Equal(expected, Show(new DartParser(Library()).Evaluate(text)));
        }

        [Fact]
        public void OptimizedProgramHoistsInvariantsAndKeepsTheValue()
        {
            // Evaluates to {1*3+3, 2*4+3} = {6,11}; the two expected sequences fit max(2.0, 3.0)
            // being taken out of the lambda, and the optimized value must match the unoptimized
            // one.
            string text = "apply((x, y) => x * y + max(2.0, 3.0), {1.0, 2.0}, {3.0, 4.0})";
            DartProgram program = Optimize(text, new MergeTable());
            Assert.Equal(2, program.Sequences().Count());
            Assert.Equal(Show(new DartParser(Library()).Evaluate(text)), Show(program.Evaluate()));
            Assert.Equal("{6,11}", Show(program.Evaluate()));
        }

        [Fact]
        public void MergeTableReplacesPairByOptimization()
        {
            MergeTable merges = new MergeTable();
            // SubarrayOfUnfold holds one attributed method, so one pair is added.
            Assert.Equal(1, merges.AddOptimizationPairs(typeof(SubarrayOfUnfold)));
            MethodInfo outer = Library().GetMethod("subarray", new[] { typeof(int[]), typeof(int[]) });
            MethodInfo inner = Library().GetMethod("unfold", new[] { typeof(int), typeof(Expression<Func<int, int>>) });
            Assert.Equal("Pick", merges.GetOptimizationForPair(outer, inner).Name);

            // Calls is static and shared, so it is reset before the run it checks.
            SubarrayOfUnfold.Calls = 0;
            DartProgram program = Optimize("subarray(unfold(5, (i) => i * i), {1, 3})", merges);
            // Squares at indices 1 and 3 give {1,9}, and a single call shows Pick replaced the
            // pair.
            Assert.Equal("{1,9}", Show(program.Evaluate()));
            Assert.Equal(1, SubarrayOfUnfold.Calls);
        }

        [Fact]
        public void TypedBuilderBuildsExpressions()
        {
            Array1d<double> a = new Array1d<double>(() => new[] { 1.0, 2.0, 3.0 });
            Array1d<int> idx = new Array1d<int>(() => new[] { 0, 2 });
            Scalar<int> two = new Scalar<int>(() => 2);
            Func<LazyReference<double>, string> eval = r => Show(new DartProgram(r.Expression).Evaluate());

            Assert.Equal("3", Show(new DartProgram(BaseOperations.GetLength(a).Expression).Evaluate()));
            // Fold over elements 0 and 2 gives 1 + 3 = 4, and Subarray with the scalar 2 picks the
            // single value 3.
            Assert.Equal("4", eval(BaseOperations.Fold((x, y) => x + y, BaseOperations.Subarray(a, idx))));
            Assert.Equal("3", eval(BaseOperations.Subarray(a, two)));
            Assert.Equal("{2,3}", eval(BaseOperations.Select(a, x => x > 1)));
            // Apply hands the elements of both arrays together, so x[0] + x[1] doubles each:
            // {2,4,6}.
            Assert.Equal("{2,4,6}", eval(BaseOperations.Apply(x => x[0] + x[1], a, a)));
            Assert.Equal("{0,0.5}", eval(BaseOperations.Unfold(two, i => i / 2.0)));
            // Unfold with a function returning arrays gives two rows; taking rows 0 and 1 at
            // column 1 gives {10,10}.
            Array2d<double> rows = BaseOperations.Unfold(two, i => new[] { i, 10.0 });
            Assert.Equal("{{0,10},{1,10}}", eval(rows));
            Assert.Equal("{10,10}", eval(BaseOperations.Subarray(rows, new Array1d<int>(() => new[] { 0, 1 }), new Scalar<int>(() => 1))));
        }

        [Fact]
        public void TypedBuilderExpressionsAreOptimized()
        {
            Array1d<double> a = new Array1d<double>(() => new[] { 1.0, 2.0, 3.0 });
            Array1d<int> idx = new Array1d<int>(() => new[] { 0, 1 });
            Func<Expression, DartProgram> optimize = e =>
            {
                ExpressionOptimizer optimizer = new ExpressionOptimizer(e);
                optimizer.AddVisitor(new GetLengthSubarrayVisitor());
                return optimizer.Optimize();
            };

            // Math.Max(1.0, 1.5) does not depend on x, so two sequences are expected, and the
            // filter keeps the values above 1.5.
            DartProgram program = optimize(BaseOperations.Select(a, x => x.CompareTo(Math.Max(1.0, 1.5)) > 0).Expression);
            Assert.Equal(2, program.Sequences().Count());
            Assert.Equal("{2,3}", Show(program.Evaluate()));
            Assert.Equal("{3}", Show(optimize(BaseOperations.Select(a, x => x > TimeSpan.Zero.TotalHours + 2).Expression).Evaluate()));
            Assert.Equal("{1,2,3}", Show(optimize(BaseOperations.Select(a, x => Math.Max(1.0, 2.0) > 1.5).Expression).Evaluate()));

            // In both cases GetLength of a Subarray must be rewritten without the Subarray and
            // still give 2, the number of indices, even over an object array.
            foreach (Scalar<int> n in new[] {
                BaseOperations.GetLength(BaseOperations.Subarray(BaseOperations.Select(a, x => x.CompareTo(1.5) > 0), idx)),
                BaseOperations.GetLength(BaseOperations.Subarray(new Array1d<object>(() => new object[] { "a", 1.5 }), idx)) })
            {
                program = optimize(n.Expression);
                Assert.DoesNotContain("Subarray", program.Sequences().First().ToString());
                Assert.Equal(2, program.Evaluate());
            }

            // Folding p + q * max(0, 1) over {0, 1} gives 1, which selects 5.0.
            Expression<Func<object>> pick = () => new[] { 1.0, 5.0 }.GetValue(GenericFold.Fold<int>((p, q) => p + q * Math.Max(0, 1), new[] { 0, 1 }));
            Assert.Equal(5.0, optimize(pick).Evaluate());
        }

        [Fact]
        public void PrecompilerExpandsMacrosToEvaluableText()
        {
            MacroParser p = new MacroParser("def f(x) = x * 0.125 with a = unfold(2, 3, (i, j) => i * 10.0 + j) fold((x, y) => x + f(y), a[1, *])");
            p.MoveNext();
            // The asserted fragment shows a[1, *] expanded to subarray with index 1 and an unfold
            // listing every index of dimension 1, with macro a inlined at both places; the text
            // must evaluate to 11.5625.
            string text = new Precompiler().Precompile(p).ToString();
            Assert.Contains("subarray(unfold(2, 3, (i, j)=>i*10.0+j), 1, unfold(length(unfold(2, 3, (i, j)=>i*10.0+j), 1), (int i)=>i))", text);
            Assert.Equal("11.5625", Show(new DartParser(Library()).Evaluate(text)));
        }

        [Fact]
        public void ObjectGraphBecomesExpressionText()
        {
            Add graph = new Add { A = 1.5, B = new Add { A = 2, B = new[] { 1, 2 } } };
            // Fields marked OperationArgument become positional arguments, nested objects become
            // nested calls, and arrays print as {1,2}.
            Assert.Equal("add(1.5, add(2, {1,2}))", ManagedGraphExpression.BuildTree(graph).ToString());
            // Total has no attribute of its own yet prints as sum, and its argument list is spread
            // into separate arguments.
            Assert.Equal("sum(1, 2.5)", ManagedGraphExpression.BuildTree(new Total { Items = new object[] { 1, 2.5 } }).ToString());
        }

        [OperationName("add")]
        private class Add
        {
            [OperationArgument(0)] public object A;
            [OperationArgument(1)] public object B;
        }

        [OperationName("sum")]
        private class Sum
        {
            [OperationArgumentList] public object[] Items { get; set; }
        }

        private class Total : Sum
        {
        }
    }

    [OptimizationContainer]
    public static class SubarrayOfUnfold
    {
        /// <summary>
        /// Counts Pick invocations for the merge test.
        /// </summary>
        public static int Calls;

        /// <summary>
        /// Pick compiles the unfold function and evaluates it only at the requested indices.
        /// </summary>
        [OptimizationForPair("subarray", "unfold", 2, 0)]
        public static T[] Pick<T>(int n, Expression<Func<int, T>> f, int[] indices)
        {
            Calls++;
            Func<int, T> g = f.Compile();
            return indices.Select(g).ToArray();
        }
    }
}
