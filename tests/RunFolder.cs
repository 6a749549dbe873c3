using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ClosedXML.Excel;
using Delver;
using Xunit;

// The runner keeps its state in static classes and reads run_info.xml beside Delver.dll, so no
// two tests run at once.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Delver.Tests
{
    /// <summary>
    /// A run folder in the temp directory, written the way a user lays out a run: tab-separated
    /// text files, a workbook, and run_info.xml beside Delver.dll pointing at it.
    /// </summary>
    class RunFolder
    {
        public static readonly string[] RunHeader =
        {
            "name", "model", "calculation", "output", "inf_file", "inf_sheet", "asm_file", "sc_st", "sc_la", "sh_st", "sh_la",
            "inf_st", "inf_la", "calculation2", "output2", "sc_st2", "sc_la2", "sh_st2", "sh_la2", "asm_add", "SKIP",
        };

        public static readonly object[] OutputHeader = { "name", "module_name", "pivot", "avg_sc", "inf_st", "inf_la", "sc_st", "sc_la", "sh_st", "sh_la" };

        public readonly string Dir = Directory.CreateTempSubdirectory("delver").FullName;

        public string PathOf(string name)
        {
            return Path.Combine(Dir, name);
        }

        /// <summary>
        /// The standard inputs: two policies, a rate per scenario and a 2D table by shock and
        /// scenario, so the model's value is amount * rate[scenario] + table[shock, scenario].
        /// </summary>
        public static RunFolder Standard()
        {
            return new RunFolder()
                .Text("inforce.txt", "id\tamount\tSKIP", "0\t100\tFALSE", "1\t200\tfalse")
                .Text("rates.a1d.txt", "name\ta\tb\tc\tv0\tv1", "rate\t-\t-\t-\t0.5\t0.25")
                .Text("table.a2d.txt", "table\t0\t1", "r0\t1\t2", "r1\t3\t4");
        }

        public RunFolder Text(string name, params string[] lines)
        {
            File.WriteAllLines(PathOf(name), lines);
            return this;
        }

        public RunFolder Book(string name, params (string Sheet, object[][] Rows)[] sheets)
        {
            using (var wb = new XLWorkbook())
            {
                foreach (var (sheet, rows) in sheets)
                {
                    var ws = wb.AddWorksheet(sheet);
                    for (var r = 0; r < rows.Length; r++)
                    {
                        for (var c = 0; c < rows[r].Length; c++)
                        {
                            var v = rows[r][c];
                            if (v is string s && s.StartsWith("="))
                            {
                                ws.Cell(r + 1, c + 1).FormulaA1 = s;
                            }
                            else if (v != null)
                            {
                                ws.Cell(r + 1, c + 1).Value = v;
                            }
                        }
                    }
                }
                wb.SaveAs(PathOf(name));
            }
            return this;
        }

        /// <summary>
        /// run.xlsx with the run sheet "run", the output sheet, and a settings sheet when one is
        /// given.
        /// </summary>
        public RunFolder RunBook(object[][] runRows, object[][] outputRows, object[][] settingsRows = null)
        {
            var sheets = new List<(string, object[][])>
            {
                ("run", new object[][] { RunHeader }.Concat(runRows).ToArray()),
                ("output", new[] { OutputHeader }.Concat(outputRows).ToArray()),
            };
            if (settingsRows != null)
            {
                sheets.Add(("settings", new[] { new object[] { "name", "value" } }.Concat(settingsRows).ToArray()));
            }
            return Book("run.xlsx", sheets.ToArray());
        }

        /// <summary>
        /// A run row over scenarios 0-1 and shocks 0-1 of the standard inputs, with the given
        /// columns set.
        /// </summary>
        public static object[] RunRow(string name, string output, params (string Column, object Value)[] set)
        {
            var row = new object[RunHeader.Length];
            var defaults = new object[] { name, "m", "calc", output, "inforce.txt", null, "rates.a1d.txt, table.a2d.txt", 0, 1, 0, 1 };
            defaults.CopyTo(row, 0);
            foreach (var (column, value) in set)
            {
                row[Array.IndexOf(RunHeader, column)] = value;
            }
            return row;
        }

        public void Run(int runID = -1, string sheet = "run")
        {
            var xml = string.Format("<root><runfile_path>{0}</runfile_path><runfile_sheet>{1}</runfile_sheet><runid>{2}</runid><isCI>true</isCI></root>",
                PathOf("run.xlsx"), sheet, runID);
            File.WriteAllText(Path.Combine(Path.GetDirectoryName(typeof(RunnerAll).Assembly.Location), "run_info.xml"), xml);
            new RunnerAll(new TestSelector()).Run();
        }

        public string[] Result(string file)
        {
            return File.ReadAllLines(Path.Combine(Dir, "result", file));
        }

        public string[] ResultFiles()
        {
            var dir = Path.Combine(Dir, "result");
            return Directory.Exists(dir) ? Directory.GetFiles(dir).Select(Path.GetFileName).OrderBy(f => f).ToArray() : new string[0];
        }
    }

    /// <summary>
    /// The test model: value = amount * rate[scenario] + table[shock, scenario]; "call" tells
    /// which X__ method computed the step.
    /// </summary>
    class TestFirst : Calculation
    {
        string _call;
        double _value;

        void Compute(string call)
        {
            _call = call;
            _value = D__Inf__Dbl("amount") * D__Asm__Dbl("rate", I__SCENARIO) + D__Asm__Dbl2d("table", I__SHOCK, I__SCENARIO);
        }

        public override void X__Run() { Compute("Run"); }
        public override void X__ScenarioRun() { Compute("ScenarioRun"); }
        public override void X__ShockRun() { Compute("ShockRun"); }
        public override void X__ScenarioShockRun() { Compute("ScenarioShockRun"); }
        public override void X__VoidRun() { _call = "VoidRun"; _value = 0; }

        public override List<Record> X__Output(string O__Name)
        {
            return new List<Record>
            {
                Record.Create(O__Name, "value", _value),
                Record.Create(O__Name, "call", _call),
                Record.Create(O__Name, "arr", new[] { _value, _value * 2 }),
            };
        }
    }

    /// <summary>
    /// Second pass: reads the first pass's value, its array past the end, and the value averaged
    /// over scenarios.
    /// </summary>
    class TestSecond : Calculation
    {
        double _fac;
        double _last;
        double _avg;

        public override void X__Run()
        {
            _fac = D__Fac__Dbl("plain", "o", "value", I__SCENARIO, I__SHOCK, 0);
            _last = D__Fac__Dbl("plain", "o", "arr", I__SCENARIO, I__SHOCK, 9);
            _avg = D__Fac__Dbl("avg", "o", "value", -1, I__SHOCK, 0);
        }

        public override void X__ScenarioRun() { X__Run(); }
        public override void X__ShockRun() { X__Run(); }
        public override void X__ScenarioShockRun() { X__Run(); }
        public override void X__VoidRun() { }

        public override List<Record> X__Output(string O__Name)
        {
            return new List<Record>
            {
                Record.Create(O__Name, "fac", _fac),
                Record.Create(O__Name, "last", _last),
                Record.Create(O__Name, "avg", _avg),
            };
        }
    }

    class TestSelector : ICalculationSelector
    {
        public Calculation GetCalculation(string modelRawName, string calctype)
        {
            return calctype == "calc2" ? new TestSecond() : (Calculation)new TestFirst();
        }
    }
}
