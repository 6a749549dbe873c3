/*
 * Runs whole jobs: each test writes inputs with RunFolder, runs them through RunnerAll and reads
 * the tab-separated files under result back. With the standard inputs a policy's value is amount *
 * rate[scenario] + table[shock, scenario], so over scenarios 0-1 and shocks 0-1 policy 0 (amount
 * 100) gives 51, 53, 27, 29 and policy 1 (amount 200) gives 101, 103, 52, 54. Lines run by policy,
 * then scenario, with shock innermost.
 */
using System;
using System.IO;
using System.Linq;
using DelverLoader;
using Xunit;

namespace Delver.Tests
{
    /// <summary>
    /// One test a job, each through RunnerAll on inputs written as a user writes them, reading
    /// the result files back.
    /// </summary>
    public class RunnerTests
    {
        /// <summary>
        /// An output row named plain for module o with every other column empty, which writes one
        /// line per variable per step.
        /// </summary>
        static readonly object[] Plain = { "plain", "o" };

        /// <summary>
        /// The values of one variable in a plain output, in file order.
        /// </summary>
        static string[] Values(string[] lines, string variable)
        {
            // Columns 0-4 are inforce, scenario, shock, module and variable; the rest form the
            // value, re-joined with tabs when it is an array.
            return lines.Skip(1).Select(l => l.Split('\t')).Where(c => c[4] == variable).Select(c => string.Join("\t", c.Skip(5))).ToArray();
        }

        [Fact]
        public void WholeRunWritesInforceAndPlainOutput()
        {
            var f = RunFolder.Standard().RunBook(new[] { RunFolder.RunRow("r", "plain") }, new[] { Plain });
            f.Run();

            // The text inforce file is copied unchanged, keeping FALSE and false as written.
            Assert.Equal(new[] { "r-inforce.txt", "r-plain.txt" }, f.ResultFiles());
            Assert.Equal(new[] { "id\tamount\tSKIP", "0\t100\tFALSE", "1\t200\tfalse" }, f.Result("r-inforce.txt"));
            var plain = f.Result("r-plain.txt");
            Assert.Equal("inforce\tscenario\tshock\tmodule\tvariable\tvalue", plain[0]);
            Assert.Equal("0\t0\t0\to\tvalue\t51", plain[1]);
            Assert.Equal(new[] { "51", "53", "27", "29", "101", "103", "52", "54" }, Values(plain, "value"));
            // Element 6 is policy 1, scenario 1, shock 0, where arr holds the value and twice the
            // value.
            Assert.Equal("52\t104", Values(plain, "arr")[6]);
        }

        [Fact]
        public void RunIDChoosesOneRunAndSkippedRunWritesNothing()
        {
            var f = RunFolder.Standard().RunBook(
                new[] { RunFolder.RunRow("a", "plain"), RunFolder.RunRow("b", "plain"), RunFolder.RunRow("c", "plain", ("SKIP", true)) },
                new[] { Plain });

            // runID counts run rows from 0, so 1 picks b alone.
            f.Run(1);
            Assert.Equal(new[] { "b-inforce.txt", "b-plain.txt" }, f.ResultFiles());

            // The result folder is cleared so the listing shows only the next run; c, marked SKIP,
            // leaves no files.
            Directory.Delete(f.PathOf("result"), true);
            f.Run();
            Assert.Equal(new[] { "a-inforce.txt", "a-plain.txt", "b-inforce.txt", "b-plain.txt" }, f.ResultFiles());
        }

        [Fact]
        public void InforceFromSheetWithSkippedPolicyAndRange()
        {
            var f = RunFolder.Standard()
                .Book("pol.xlsx", ("pol", new[]
                {
                    new object[] { "id", "amount", "SKIP" },
                    new object[] { 0, 100, false },
                    new object[] { 1, "=B2*2", false },
                    new object[] { 2, 300, true },
                }))
                .RunBook(
                    new[]
                    {
                        RunFolder.RunRow("x", "plain", ("inf_file", "pol.xlsx"), ("inf_sheet", "pol")),
                        RunFolder.RunRow("y", "plain", ("inf_file", "pol.xlsx"), ("inf_sheet", "pol"), ("inf_st", 1), ("inf_la", 1)),
                    },
                    new[] { Plain });
            f.Run();

            // The formula =B2*2 comes through as 200, and the sheet's boolean is written back as
            // False.
            Assert.Equal("1\t200\tFalse", f.Result("x-inforce.txt")[2]);
            var x = f.Result("x-plain.txt");
            // Policy 2, marked SKIP, still gets its four steps, each holding 0 from X__VoidRun.
            Assert.Equal(new[] { "51", "53", "27", "29", "101", "103", "52", "54", "0", "0", "0", "0" }, Values(x, "value"));
            Assert.Equal(new[] { "VoidRun", "VoidRun", "VoidRun", "VoidRun" }, Values(x, "call").Skip(8));
            var y = f.Result("y-plain.txt");
            // inf_st 1 with inf_la 1 keeps only policy 1.
            Assert.All(y.Skip(1), l => Assert.StartsWith("1\t", l));
            Assert.Equal(new[] { "101", "103", "52", "54" }, Values(y, "value"));
        }

        [Fact]
        public void AssumptionsFromSheetsAndTextWithAdditionalAndLastValue()
        {
            // Sheets prefixed (a1d) and (a2d) hold the same tables as the text files, with empty
            // cells where the text has -.
            var f = RunFolder.Standard()
                .Book("asm.xlsx",
                    ("(a1d)rates", new[] { new object[] { "name", "a", "b", "c", "v0", "v1" }, new object[] { "rate", null, null, null, 0.5, 0.25 } }),
                    ("(a2d)table", new[] { new object[] { "table", 0, 1 }, new object[] { "r0", 1, 2 }, new object[] { "r1", 3, 4 } }))
                .RunBook(
                    new[]
                    {
                        RunFolder.RunRow("s", "plain", ("asm_file", "asm.xlsx"), ("sc_la", 2)),
                        RunFolder.RunRow("add", "plain", ("asm_add", "rate=1")),
                    },
                    new[] { Plain });
            f.Run();

            // Scenario 2 takes the last rate and the last column of the table.
            Assert.Equal(new[] { "51", "53", "27", "29", "27", "29", "101", "103", "52", "54", "52", "54" }, Values(f.Result("s-plain.txt"), "value"));
            // asm_add rate=1 replaces the rate in every scenario: 100*1 + 1 = 101 at scenario 0
            // and 100*1 + 2 = 102 at scenario 1.
            Assert.Equal(new[] { "101", "103", "102", "104", "201", "203", "202", "204" }, Values(f.Result("add-plain.txt"), "value"));
        }

        [Fact]
        public void OutputLayouts()
        {
            var f = RunFolder.Standard().RunBook(
                new[] { RunFolder.RunRow("r", "var, sc, sh, inf, avg, narrow") },
                new[]
                {
                    new object[] { "var", "o", "variable" },
                    new object[] { "sc", "o", "scenario" },
                    new object[] { "sh", "o", "shock" },
                    new object[] { "inf", "o", "inforce" },
                    new object[] { "avg", "o", "scenario", true },
                    new object[] { "narrow", "o", null, null, 1, null, 1, null, null, 0 },
                });
            f.Run();

            // The variable pivot gives each variable but the array arr its own column.
            var v = f.Result("r-var.txt");
            Assert.Equal("inforce\tscenario\tshock\tvalue\tcall", v[0]);
            Assert.Equal("0\t1\t0\t27\tScenarioShockRun", v[3]);
            // Each other pivot moves its dimension into columns 0 and 1 and drops it from the key
            // columns.
            Assert.Equal(new[]
            {
                "inforce\tshock\tmodule\tvariable\t0\t1",
                "0\t0\to\tvalue\t51\t27",
                "0\t0\to\tcall\tRun\tScenarioShockRun",
                "0\t1\to\tvalue\t53\t29",
                "0\t1\to\tcall\tShockRun\tShockRun",
            }, f.Result("r-sc.txt").Take(5));
            Assert.Equal(new[] { "inforce\tscenario\tmodule\tvariable\t0\t1", "0\t0\to\tvalue\t51\t53" }, f.Result("r-sh.txt").Take(2));
            Assert.Equal(new[] { "scenario\tshock\tmodule\tvariable\t0\t1", "0\t0\to\tvalue\t51\t101" }, f.Result("r-inf.txt").Take(2));
            // With avg_sc the scenarios collapse into one column headed -1: (51+27)/2 = 39 and
            // (53+29)/2 = 41, while the string call keeps scenario 0's Run.
            Assert.Equal(new[]
            {
                "inforce\tshock\tmodule\tvariable\t-1",
                "0\t0\to\tvalue\t39",
                "0\t0\to\tcall\tRun",
                "0\t1\to\tvalue\t41",
            }, f.Result("r-avg.txt").Take(4));
            // inf_st 1, sc_st 1 and sh_la 0 leave a single step, so the file is a header plus the
            // value, call and arr lines.
            var narrow = f.Result("r-narrow.txt");
            Assert.Equal(4, narrow.Length);
            Assert.Equal("1\t1\t0\to\tvalue\t52", narrow[1]);
        }

        [Fact]
        public void SecondPassReadsFirstPassFactors()
        {
            // The second pass runs calc2 over scenario 1 and shocks 0-1 and writes the output
            // second.
            var f = RunFolder.Standard().RunBook(
                new[]
                {
                    RunFolder.RunRow("r", "plain, avg", ("calculation2", "calc2"), ("output2", "second"),
                        ("sc_st2", 1), ("sc_la2", 1), ("sh_st2", 0), ("sh_la2", 1)),
                },
                new[] { Plain, new object[] { "avg", "o", "scenario", true }, new object[] { "second", "o" } });
            f.Run();

            var second = f.Result("r-second.txt");
            // fac reads the plain value at the same step, so policy 0 gives 27 and 29.
            Assert.Equal(new[] { "27", "29", "52", "54" }, Values(second, "fac"));
            // Index 9 lies past arr's two elements and returns the last one, twice the value: 2*27
            // = 54.
            Assert.Equal(new[] { "54", "58", "104", "108" }, Values(second, "last"));
            // avg reads the scenario -1 column of output avg: (101+52)/2 = 76.5 for policy 1 at
            // shock 0.
            Assert.Equal(new[] { "39", "41", "76.5", "78.5" }, Values(second, "avg"));
            Assert.All(second.Skip(1), l => Assert.Equal("1", l.Split('\t')[1]));
        }

        [Fact]
        public void SettingsThreadsAndRedundancy()
        {
            // The same job runs three times: without a settings sheet, on two threads, and with
            // redundancy on.
            var single = RunFolder.Standard().RunBook(new[] { RunFolder.RunRow("r", "plain") }, new[] { Plain });
            single.Run();
            var multi = RunFolder.Standard().RunBook(new[] { RunFolder.RunRow("r", "plain") }, new[] { Plain },
                new[] { new object[] { "multi_thread", true }, new object[] { "threads", 2 } });
            multi.Run();
            var redundant = RunFolder.Standard().RunBook(new[] { RunFolder.RunRow("r", "plain") }, new[] { Plain },
                new[] { new object[] { "redundancy", true } });
            redundant.Run();

            // Without a settings sheet, redundancy is off and only what changed is run again.
            Assert.Equal(new[] { "Run", "ShockRun", "ScenarioShockRun", "ShockRun" }, Values(single.Result("r-plain.txt"), "call").Take(4));
            // Two threads write files identical to the single-threaded run, line order included.
            Assert.Equal(single.Result("r-plain.txt"), multi.Result("r-plain.txt"));
            Assert.Equal(single.Result("r-inforce.txt"), multi.Result("r-inforce.txt"));
            // With redundancy every step calls X__Run.
            Assert.All(Values(redundant.Result("r-plain.txt"), "call"), c => Assert.Equal("Run", c));
        }

        [Fact]
        public void BadInputStopsWithCodedErrorReportedWithoutStackTraceInCI()
        {
            // sc_la is dropped from both the header and the row, so a required column is missing.
            var header = RunFolder.RunHeader.Where(c => c != "sc_la").ToArray<object>();
            var row = RunFolder.RunRow("r", "plain").Where((v, i) => RunFolder.RunHeader[i] != "sc_la").ToArray();
            var f = RunFolder.Standard().Book("run.xlsx", ("run", new[] { header, row }), ("output", new[] { RunFolder.OutputHeader, Plain }));

            var ex = Assert.Throws<DelverLoaderException>(() => f.Run());
            Assert.StartsWith("L0400", ex.Message);
            Assert.Contains("L1060", ex.Message);
            Assert.Contains("[sc_la]", ex.Message);

            // f.Run wrote isCI true into run_info.xml; the report is expected on standard output,
            // with no stack-trace " at " line in either stream.
            var stdout = new StringWriter();
            var stderr = new StringWriter();
            var (o, e) = (Console.Out, Console.Error);
            Console.SetOut(stdout);
            Console.SetError(stderr);
            try
            {
                ErrorReporter.ErrorReport(ex);
            }
            finally
            {
                // The console writers are restored in finally, so later tests write to the real
                // console even if ErrorReport throws.
                Console.SetOut(o);
                Console.SetError(e);
            }
            Assert.Contains(ex.Message, stdout.ToString());
            Assert.DoesNotContain(" at ", stdout.ToString() + stderr);
        }
    }
}
