/*
 * Drives each loader on small files written by RunFolder and checks the coded message of the
 * DelverLoaderException it throws, plus the model-name and thread-count rules. The first code
 * names the input kind (L0100 assumptions, L0200 inforce, L0300 output, L0400 run, L0500 settings)
 * and a second code the fault, and the tests match both with fragments of the text. Several faults
 * are set up in one input to show that a single load reports them all together.
 */
using System;
using System.Linq;
using DelverLoader;
using Xunit;

namespace Delver.Tests
{
    /// <summary>
    /// The loader's checks of the run workbook, inforce and assumption files, and its small rules.
    /// </summary>
    public class LoaderTests
    {
        public LoaderTests()
        {
            // xUnit builds a new instance for each test, so the loader's global setup runs before
            // every one.
            DelverLoader.Global.Initialize();
        }

        static void AssertMessage(Exception ex, params string[] parts)
        {
            // Each fragment must appear somewhere in the message; their order is not checked.
            Assert.All(parts, p => Assert.Contains(p, ex.Message));
        }

        [Fact]
        public void HeaderChecks()
        {
            // The run header loses sh_la and gains foo, qux and a second model, so one load
            // reports an unexpected, a missing and a duplicate column.
            var runHeader = RunFolder.RunHeader.Where(c => c != "sh_la").Concat(new[] { "foo", "model", "qux" }).ToArray<object>();
            var f = RunFolder.Standard()
                .Text("dup.txt", "id\tid", "0\t1")
                .Book("run.xlsx",
                    ("run", new[] { runHeader }),
                    ("output", new[] { RunFolder.OutputHeader.Concat(new object[] { "bar", "name" }).ToArray() }),
                    ("settings", new[] { new object[] { "name", "value" }, new object[] { "baz", 1 }, new object[] { "threads", 1 }, new object[] { "threads", 2 } }),
                    ("bad", new[] { new object[] { "key", "value" } }));
            var book = f.PathOf("run.xlsx");

            AssertMessage(Assert.Throws<DelverLoaderException>(() => LoaderRunDefinition.Load(book, "run")),
                "L0400", "L1060", "想定外の列が存在します [foo, qux]", "必要な列が存在しません [sh_la]", "列の重複が存在します [model]");
            AssertMessage(Assert.Throws<DelverLoaderException>(() => LoaderOutputDefinition.Load(book, "output")),
                "L0300", "L1050", "想定外の列が存在します [bar]", "列の重複が存在します [name]");
            // Settings are rows of name and value, so the unknown baz and the repeated threads
            // come from the name column; the sheet headed key and value fails with L1160 instead.
            AssertMessage(Assert.Throws<DelverLoaderException>(() => LoaderRunSettings.Load(book, "settings")),
                "L0500", "L1070", "想定外の列が存在します [baz]", "列の重複が存在します [threads]");
            AssertMessage(Assert.Throws<DelverLoaderException>(() => LoaderRunSettings.Load(book, "bad")), "L0500", "L1160");
            // A text inforce file takes an empty sheet name; a header naming id twice gives L1040.
            AssertMessage(Assert.Throws<DelverLoaderException>(() => LoaderInforce.Load(f.PathOf("dup.txt"), "")), "L0200", "L1040", "[id]");
        }

        [Fact]
        public void RunRowValueChecks()
        {
            var f = RunFolder.Standard().RunBook(
                new[]
                {
                    RunFolder.RunRow("a", "plain", ("sc_st", 2)),
                    RunFolder.RunRow("b", "plain", ("sh_st", -1), ("inf_file", "pol.csv"), ("asm_file", "a.doc")),
                    RunFolder.RunRow("c", "plain", ("asm_add", "x=1, x=2"), ("SKIP", "maybe"), ("inf_st", 3), ("inf_la", 1)),
                    RunFolder.RunRow("d", "plain", ("asm_add", "x"), ("calculation2", "calc2")),
                    RunFolder.RunRow("ok", "plain", ("asm_add", "x=1, y=2"), ("SKIP", "TRUE")),
                },
                new object[0][]);

            var ex = Assert.Throws<DelverLoaderException>(() => LoaderRunDefinition.Load(f.PathOf("run.xlsx"), "run"));
            // Messages number rows from 0 below the header. Start and last values are reported as
            // a pair, and a calculation2 without output2 or second-pass scenario bounds reports
            // those as empty values.
            AssertMessage(ex, "L0400", "L1061",
                "0行目: sc_st, sc_laの値<2>, <1>が適切ではありません",
                "1行目: sh_st, sh_laの値<-1>, <1>が適切ではありません",
                "1行目: inf_fileの値<pol.csv>",
                "1行目: asm_fileの値<a.doc>",
                "2行目: asm_addの値<x=1, x=2>",
                "2行目: SKIPの値<maybe>",
                "2行目: inf_st, inf_laの値<3>, <1>",
                "3行目: asm_addの値<x>",
                "3行目: output2の値<>",
                "3行目: sc_st2, sc_la2の値<>, <>");
            // Row 4 uses distinct name=value pairs and a SKIP of TRUE in capitals, both accepted,
            // so it adds nothing.
            Assert.DoesNotContain("4行目", ex.Message);
        }

        [Fact]
        public void OutputAndSettingsValueChecks()
        {
            // Output rows fill columns in OutputHeader order, so the -1 in the third row is sc_st,
            // with sc_la left empty.
            var f = RunFolder.Standard().RunBook(new object[0][],
                new[]
                {
                    new object[] { "a", "o", "row" },
                    new object[] { "a", "o", null, "yes" },
                    new object[] { "b", "o", null, null, null, null, -1 },
                },
                new[] { new object[] { "build", "arm64" }, new object[] { "multi_thread", "1" }, new object[] { "threads", 0 } });
            var book = f.PathOf("run.xlsx");

            // A name used twice, pivot row, avg_sc yes, build arm64, multi_thread 1 and threads 0
            // are each rejected.
            AssertMessage(Assert.Throws<DelverLoaderException>(() => LoaderOutputDefinition.Load(book, "output")),
                "L0300", "L1051", "出力定義の名前が重複しています [a]", "0行目: pivotの値<row>", "1行目: avg_scの値<yes>", "2行目: sc_st, sc_laの値<-1>, <>");
            AssertMessage(Assert.Throws<DelverLoaderException>(() => LoaderRunSettings.Load(book, "settings")),
                "L0500", "L1071", "buildの値<arm64>", "multi_threadの値<1>", "threadsの値<0>");

            // The book is rewritten with only a non-numeric threads value, and global setup runs
            // again before it is loaded.
            f.RunBook(new object[0][], new object[0][], new[] { new object[] { "threads", "many" } });
            DelverLoader.Global.Initialize();
            AssertMessage(Assert.Throws<DelverLoaderException>(() => LoaderRunSettings.Load(book, "settings")), "threadsの値<many>");
        }

        [Fact]
        public void FileChecks()
        {
            // rates2 defines rate a second time, table2 defines table again, and wide.txt has one
            // row with three values under a two-column header.
            var f = RunFolder.Standard()
                .Text("rates2.a1d.txt", "name\ta\tb\tc\tv0", "rate\t-\t-\t-\t1", "other\t-\t-\t-\t2")
                .Text("table2.a2d.txt", "table\t0", "r0\t1")
                .Text("wide.txt", "id\tamount", "0\t1", "1\t2\t3", "2\t3")
                .RunBook(new[] { RunFolder.RunRow("r", "plain", ("inf_st", 5)) }, new object[0][]);

            // A name defined in two assumption files is reported with the name and the path of the
            // second file.
            AssertMessage(Assert.Throws<DelverLoaderException>(() => LoaderAssumption.Load(new[] { "rates.a1d.txt", "rates2.a1d.txt" }.Select(f.PathOf).ToList())),
                "L0100", "L1100", "[rate]", "<" + f.PathOf("rates2.a1d.txt") + ">");
            AssertMessage(Assert.Throws<DelverLoaderException>(() => LoaderAssumption.Load(new[] { "table.a2d.txt", "table2.a2d.txt" }.Select(f.PathOf).ToList())),
                "L0100", "L1110", "[table]");
            AssertMessage(Assert.Throws<DelverLoaderException>(() => LoaderInforce.Load(f.PathOf("wide.txt"), "")),
                "L0200", "L1140", "2行目の値の列数がヘッダの列数と合っていません");
            // A missing text or workbook file gives L1010; an existing workbook without the
            // requested sheet gives L1020.
            AssertMessage(Assert.Throws<DelverLoaderException>(() => LoaderInforce.Load(f.PathOf("none.txt"), "")), "L0200", "L1010");
            AssertMessage(Assert.Throws<DelverLoaderException>(() => LoaderInforce.Load(f.PathOf("none.xlsx"), "pol")), "L0200", "L1010");
            AssertMessage(Assert.Throws<DelverLoaderException>(() => LoaderInforce.Load(f.PathOf("run.xlsx"), "pol")), "L0200", "L1020");

            // Two policies and inf_st 5 leave no policy to run.
            var rd = LoaderRunDefinition.Load(f.PathOf("run.xlsx"), "run")[0];
            // Loading accepts inf_st 5 since the policy count is not yet known; SetInfo supplies
            // the count 2, and ValidateWithInfo then throws a plain Exception coded L2000 naming
            // the count, inf_st and the empty inf_la.
            rd.SetInfo(2);
            AssertMessage(Assert.Throws<Exception>(() => rd.ValidateWithInfo()), "L2000", "インフォース件数:2 - inf_st:5 inf_la:");
        }

        [Fact]
        public void ModelNamesAndThreads()
        {
            // A name in parentheses marks a single-file model and GetModelName drops the
            // parentheses; in other names / is kept while :, space and backslash each become enc
            // plus a two-character code.
            Assert.True(UtilModelName.IsSingleFile("(ﾒｯｼ)"));
            Assert.False(UtilModelName.IsSingleFile("Game/MapLoad"));
            Assert.Equal("ﾒｯｼ", UtilModelName.GetModelName("(ﾒｯｼ)"));
            Assert.Equal("General/enc3AAbc", UtilModelName.GetModelName("General/:Abc"));
            Assert.Equal("aenc20benc5Cc", UtilModelName.GetModelName(@"a b\c"));
            // The single-file path drops the empty parentheses, leaves : as it is and appends
            // .model.
            Assert.Equal("Tutorial:Clear.model", UtilModelName.SingleModelRelativePath("()Tutorial:Clear"));

            int Threads(string threads, int cores)
            {
                return new RunSettings(new LoadedRunSettings { Threads = threads }).ParallelThreads(cores);
            }
            // full uses every core, half rounds up (7 cores give 4, 1 gives 1), and a number is
            // taken as given whatever the core count.
            Assert.Equal(8, Threads("full", 8));
            Assert.Equal(4, Threads("half", 7));
            Assert.Equal(1, Threads("half", 1));
            Assert.Equal(3, Threads("3", 8));
        }
    }
}
