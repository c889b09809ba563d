/*
 * Tests the netCDF operations of dart.sources on a small file built once with ncgen. Run replaces
 * F in a Dart text with the quoted file path. It then precompiles and parses the text with a
 * library holding both the core and the netCDF operations. Finally it either evaluates the tree
 * directly or optimises it with a merge table first. Comparing the two paths shows that the merged
 * NetCDF operations give the same values as whole reads followed by slicing.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using Dart;
using Dart.Optimization;
using Dart.Parsing;
using dart.sources;
using Xunit;

namespace Tests.DartSources
{
    /// <summary>
    /// netCDF operations of dart.sources on a small file that ncgen writes:
    /// x[i] = i + 0.5, xi[i] = 10 (i + 1), m[i,j] = mi[i,j] = 2i + j, c = ci = cs[i,j,k] = 6i + 3j + k.
    /// </summary>
    public class NetCDFTests
    {
        /// <summary>
        /// Built once, when the class is first used, and shared by every test here.
        /// </summary>
        private static readonly string F = Make();

        private static string Make()
        {
            string cdl = Path.GetTempFileName(), nc = cdl + ".nc";
            // n10 lists 0 to 9 and n30 lists 0 to 29. Written in row-major order over the 5, 2 and
            // 3 dimensions, they give m[i,j] = 2i + j and c[i,j,k] = 6i + 3j + k.
            string n10 = string.Join(",", Enumerable.Range(0, 10)), n30 = string.Join(",", Enumerable.Range(0, 30));
            File.WriteAllText(cdl, "netcdf t { dimensions: x = 5 ; y = 2 ; z = 3 ; variables: double x(x) ; int xi(x) ;"
                + " double m(x, y) ; int mi(x, y) ; double c(x, y, z) ; int ci(x, y, z) ; short cs(x, y, z) ;"
                + " data: x = 0.5, 1.5, 2.5, 3.5, 4.5 ; xi = 10, 20, 30, 40, 50 ; m = " + n10 + " ; mi = " + n10
                + " ; c = " + n30 + " ; ci = " + n30 + " ; cs = " + n30 + " ; }");
            // ncgen must be on the path. Waiting for it to exit ensures the .nc file is written
            // before F is used.
            using (Process p = Process.Start(new ProcessStartInfo("ncgen", "-o " + nc + " " + cdl) { UseShellExecute = false }))
                p.WaitForExit();
            return nc;
        }

        /// <summary>
        /// Precompiles and parses the text as the D-ART example does; with a merge table, optimises it first.
        /// </summary>
        private static object Run(string text, MergeTable table, out string tree)
        {
            OperationLibrary library = new OperationLibrary();
            library.AddMethods(typeof(OperationLibrary).Assembly);
            library.AddMethods(typeof(netCDFOperations).Assembly);
            // Every capital F in the text is replaced, so the test texts use that letter only for
            // the file.
            MacroParser macro = new MacroParser(new StringReader(text.Replace("F", "\"" + F + "\"")));
            macro.MoveNext();
            // The precompiler's output is turned back into text and parsed again. The body of the
            // returned lambda is what gets evaluated or optimised.
            Expression body = new DartParser(library).ParseExpression(new Precompiler().Precompile(macro).ToString()).Body;
            // Holds the text of the unoptimised tree. With a table it is replaced by the optimised
            // sequences joined with "; ".
            tree = body.ToString();
            if (table == null)
                return new DartProgram(body).Evaluate();
            ExpressionOptimizer optimizer = new ExpressionOptimizer(body);
            optimizer.AddVisitor(new MergeVisitor(table));
            DartProgram program = optimizer.Optimize();
            tree = string.Join("; ", program.Sequences());
            return program.Evaluate();
        }

        [Fact]
        public void WholeReadsComputeInText()
        {
            string tree;
            // Worked values: x sums 0.5 + ... + 4.5 = 12.5 and xi sums 10 + ... + 50 = 150. m[3,1]
            // = 7, column 1 of mi is 1, 3, 5, 7, 9, and c[3,1,2] = 18 + 3 + 2 = 23. ci[3,*,2]
            // gives 20 and 23, and cs[4,1,2] = 29 as a short.
            Assert.Equal(12.5, Run("fold((double a, double b) => a + b, netcdf(F, \"x\"))", null, out tree));
            Assert.Equal(150, Run("fold((int a, int b) => a + b, netcdf_i(F, \"xi\"))", null, out tree));
            Assert.Equal(7.0, Run("netcdf2d(F, \"m\")[3, 1]", null, out tree));
            Assert.Equal(new[] { 1, 3, 5, 7, 9 }, Run("netcdf2d_i(F, \"mi\")[*, 1]", null, out tree));
            Assert.Equal(23.0, Run("netcdf3d(F, \"c\")[3, 1, 2]", null, out tree));
            Assert.Equal(new[] { 20, 23 }, Run("netcdf3d_i(F, \"ci\")[3, *, 2]", null, out tree));
            Assert.Equal((short)29, Run("netcdf3d_s(F, \"cs\")[4, 1, 2]", null, out tree));
        }

        [Fact]
        public void MergedSubarrayAndLengthReadOnlyTheirPart()
        {
            MergeTable table = new MergeTable();
            table.AddOptimizationPairs(typeof(NetCDFOptimizations).Assembly);
            foreach (string text in new[] { "subarray(netcdf_i(F, \"xi\"), {4, 0, 3})",
                "netcdf3d(F, \"c\")[*, 1, 2]", "subarray(netcdf3d_s(F, \"cs\"), {1, 3}, 0, {2, 0})",
                "length(netcdf2d(F, \"m\"), 1)", "length(netcdf3d_i(F, \"ci\"), 2)" })
            {
                string full, merged;
                // The plain tree must not call a NetCDF operation. The merged one must call one
                // and contain no lowercase netcdf whole read. Equal results then show the partial
                // read takes the place of the full read.
                object expected = Run(text, null, out full), actual = Run(text, table, out merged);
                Assert.Equal(expected, actual);
                Assert.DoesNotContain("NetCDF", full);
                Assert.Contains("NetCDF", merged);
                Assert.DoesNotContain("netcdf", merged);
            }
        }

        [Fact]
        public void IndexListsReadByStrideOrByRange()
        {
            // Partial reads are checked against slices of whole reads. The index lists are evenly
            // spaced, a single index, unsorted, and unevenly spaced.
            double[] x = netCDFOperations.netcdf(F, "x");
            double[,,] c = netCDFOperations.netcdf3d(F, "c");
            foreach (int[] ix in new[] { new[] { 0, 2, 4 }, new[] { 3 }, new[] { 4, 1, 2 }, new[] { 1, 2, 4 } })
            {
                Assert.Equal(ix.Select(i => x[i]), NetCDFOptimizations.SubarrayNetCDF(F, "x", ix));
                // The result keeps the requested order: part[i, a, b] is c[ix[i], y[a], z[b]] with
                // y = {0,1} and z = {0,2}.
                double[,,] part = NetCDFOptimizations.SubarrayNetCDF_3d<double>(F, "c", ix, new[] { 0, 1 }, new[] { 0, 2 });
                for (int i = 0; i < ix.Length; i++)
                    Assert.Equal(new[] { c[ix[i], 0, 0], c[ix[i], 0, 2], c[ix[i], 1, 0], c[ix[i], 1, 2] },
                        new[] { part[i, 0, 0], part[i, 0, 1], part[i, 1, 0], part[i, 1, 1] });
            }
        }

        [Fact]
        public void TimeRoundTrips()
        {
            DateTime t = new DateTime(2009, 7, 1, 12, 30, 15);
            // time and timeToTicks undo each other in both directions.
            Assert.Equal(t, netCDFOperations.time(netCDFOperations.timeToTicks(t)));
            Assert.Equal(36.75, netCDFOperations.timeToTicks(netCDFOperations.time(36.75)));
        }

        [Fact]
        public void MissingFileOrVariableIsRefused()
        {
            // A missing file and a missing variable are told apart by their messages.
            Assert.Equal("Cannot open NetCDF file", Assert.ThrowsAny<Exception>(() => netCDFOperations.netcdf("/no/such.nc", "x")).Message);
            Assert.Equal("Cannot read NetCDF file", Assert.ThrowsAny<Exception>(() => netCDFOperations.netcdf(F, "nope")).Message);
        }
    }
}
