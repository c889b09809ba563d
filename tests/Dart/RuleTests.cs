/*
 * Checks the rules of the Dart expression language that the job tests depend on: operation lookup
 * and overloads, the shape of subarray results, which parts the merge optimiser hoists or
 * rewrites, the scope of with names, macro expansion, and the text of syntax errors. Library,
 * Optimize and Show are reached through the static import of JobTests. Each test builds its own
 * parser, precompiler or merge table, so the tests share no state.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using Dart;
using Dart.Optimization;
using Dart.Parsing;
using Xunit;
using static Tests.Dart.JobTests;

namespace Tests.Dart
{
    /// <summary>
    /// The rules and error paths the jobs rest on
    /// </summary>
    public class RuleTests
    {
        [Fact]
        public void LookupIsCaseInsensitiveAndPicksOverloadByArgumentTypes()
        {
            OperationLibrary lib = Library();
            // Lookup ignores the case of the name and picks the overload from the argument types.
            // A double and an int together match no overload of max, so the call throws
            // ArgumentException rather than converting one argument. The Pick signature shown is
            // also expected to match nothing.
            Assert.Equal(typeof(int), lib.GetMethod("MAX", new[] { typeof(int), typeof(int) }).ReturnType);
            Assert.Equal(typeof(double), lib.GetMethod("max", new[] { typeof(double), typeof(double) }).ReturnType);
            Assert.Throws<ArgumentException>(() => lib.GetMethod("max", new[] { typeof(double), typeof(int) }));
            Assert.Throws<ArgumentException>(() => lib.GetMethod("Pick", new[] { typeof(int), typeof(Expression<Func<int, int>>), typeof(int[]) }));
        }

        [Fact]
        public void SubarrayKeepsOneDimensionPerIndexArray()
        {
            // unfold(3, 4, ...) gives a 3 by 4 array whose element at i, j is i*10+j. Rows {0,2}
            // and columns {1,3} select 1, 3 and 21, 23, so the result keeps one dimension for each
            // index array.
            Assert.Equal("{{1,3},{21,23}}", Show(new DartParser(Library()).Evaluate(
                "subarray(unfold(3, 4, (i, j) => i * 10 + j), {0, 2}, {1, 3})")));
        }

        [Fact]
        public void OnlyIndependentNonConstantPartsAreHoisted()
        {
            // The lambda body uses both parameters, and its constant 2.0 alone is not hoisted, so
            // one sequence remains. In the select, max(2.0, 0.0) does not depend on x and becomes
            // a second sequence. The result is still the items no greater than 2: {1,2}.
            Assert.Single(Optimize("apply((x, y) => x * y + 2.0, {1.0}, {3.0})", new MergeTable()).Sequences());
            DartProgram program = Optimize("select({1.0, 5.0, 2.0}, (x) => x <= max(2.0, 0.0))", new MergeTable());
            Assert.Equal(2, program.Sequences().Count());
            Assert.Equal("{1,2}", Show(program.Evaluate()));
        }

        [Fact]
        public void LengthOfSubarrayIsRewrittenToLengthOfIndices()
        {
            // The length of a subarray is rewritten to the length of its index array, so no
            // Subarray call remains. The result, 2, is the count of {0, 2}.
            DartProgram program = Optimize("getlength(subarray({1.0, 2.0, 3.0}, {0, 2}))", new MergeTable());
            Assert.DoesNotContain("Subarray", program.Sequences().First().ToString());
            Assert.Equal(2, program.Evaluate());
        }

        [Fact]
        public void MergeTableRejectsClassesWithoutContainerAttribute()
        {
            // RuleTests has no container attribute, so it serves as the rejected type.
            Assert.Throws<ApplicationException>(() => new MergeTable().AddOptimizationPairs(typeof(RuleTests)));
        }

        [Fact]
        public void WithNamesEndWithTheirScope()
        {
            DartParser parser = new DartParser(Library());
            // A with name is bound only for the expression after it. A bare a on the same parser
            // then throws, so names do not carry over from one Evaluate call to the next.
            Assert.Equal(9, parser.Evaluate("with a = 3 a * a"));
            Assert.Equal(4, parser.Evaluate("with a = 4 a"));
            Assert.Throws<SyntaxErrorException>(() => parser.Evaluate("a"));
        }

        [Theory]
        [InlineData("def f(x) = with k(z) = z + x k(1) f(2)", "1+2")]
        [InlineData("def g(a) = a * 2 g(g(1.5))", "1.5*2*2")]
        [InlineData("(double x) => x + 0.1", "(double x)=>x+0.1")]
        [InlineData("@\"1d 2h 3m 4s\"", "@\"1d 2h 3m 4s\"")]
        [InlineData("def f(x) = x != 2 f(1)", "1!=2")]
        public void PrecompilerExpandsDefinitions(string macro, string expected)
        {
            // MoveNext reads the first token before Precompile can start. Definitions are expanded
            // by substituting the arguments: f(2) turns k(1) into 1+2, and g(g(1.5)) nests to
            // 1.5*2*2. Lambdas, @ time strings and != pass through with only their spacing
            // changed.
            MacroParser p = new MacroParser(macro);
            p.MoveNext();
            Assert.Equal(expected, new Precompiler().Precompile(p).ToString());
        }

        [Theory]
        [InlineData("1 +", "at 3")]
        [InlineData("(1 + 2", "missing closing brace")]
        [InlineData("foo(1)", "cannot parse primary token")]
        [InlineData("\"abc", "cannot parse the token")]
        public void SyntaxErrorsTellWhere(string text, string message)
        {
            // Each malformed text throws SyntaxErrorException, and its text must name the place or
            // the cause. For "1 +" it names position 3.
            Exception ex = Assert.Throws<SyntaxErrorException>(() => new DartParser(Library()).Evaluate(text));
            Assert.Contains(message, ex.ToString());
        }

        [Fact]
        public void MacroSyntaxErrorsTellWhere()
        {
            // The missing equal sign is caught by the precompiler, before any parsing by
            // DartParser.
            MacroParser p = new MacroParser("def f(x) x");
            p.MoveNext();
            Exception ex = Assert.Throws<SyntaxErrorException>(() => new Precompiler().Precompile(p));
            Assert.Contains("expecting equal sign", ex.Message);
        }

        [Fact]
        public void StringsKeepSlashesAndCommentsAreSkipped()
        {
            Assert.Equal("file:///a/*b*/.nc", new DartParser(Library()).Evaluate("/* c */ \"file:///a/*b*/.nc\" // x"));
            Assert.Equal("file:///a/*b*/.nc", new DartParser(Library()).Evaluate("/** c **/ \"file:///a/*b*/.nc\""));
        }

        [Fact]
        public void TokensEndWithEof()
        {
            // After the last token, MoveNext keeps returning Eof instead of failing, so asking for
            // one token too many is allowed.
            Parser p = new Parser("x + 12");
            Assert.Equal(new[] { TokenType.Ident, TokenType.Operator, TokenType.Integer, TokenType.Eof, TokenType.Eof },
                Enumerable.Range(0, 5).Select(i => p.MoveNext()).ToArray());
        }
    }
}
