/*
 * Writes inforce lists and calculation results as tab-separated text files under Util.ResultDir.
 * WriteResult chooses a layout from OutputDefinition.Pivot. With no pivot, each record becomes one
 * row. With "variable", each result becomes one row with its scalar variables as columns. With
 * "scenario", "shock" or "inforce", the chosen ID runs across the columns: RenderPivotOthers works
 * out a grid position for each scalar value from ID offsets, RenderPivotByFunction fills two
 * string matrices, and StringFromArrays prints them. Any other pivot value throws
 * InvalidOperationException.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Linq;
using System.IO;
using DelverLoader;

namespace Delver
{
    class ResultManager
    {
        public static void WriteInforces(InforceList inforceList, string filename)
        {
            // Path.Combine ignores Util.ResultDir if filename is itself an absolute path.
            var fullOutPath = Path.Combine(Util.ResultDir, filename);
            var output = inforceList.Render();
            // StreamWriter(string) creates the file or overwrites an existing one, so each call
            // replaces earlier output under the same name.
            using (var sw = new StreamWriter(fullOutPath))
            {
                sw.Write(output);
            }
        }

        public static void WriteResult(List<Result> results, OutputDefinition od, string filename)
        {
            var fullOutPath = Path.Combine(Util.ResultDir, filename);
            var output = RenderResult(results, od);
            using (var sw = new StreamWriter(fullOutPath))
            {
                sw.Write(output);
            }
        }

        private static string RenderResult(List<Result> results, OutputDefinition od)
        {
            // Null is tested first because it selects the plain layout; the other comparisons are
            // exact and case-sensitive, so "Variable" falls through to the exception.
            if (od.Pivot == null)
            {
                return RenderPivotNormal(results, od);
            }
            else if(od.Pivot == "variable")
            {
                return RenderPivotVariable(results, od);
            }
            else if(od.Pivot == "scenario" || od.Pivot == "shock" || od.Pivot == "inforce")
            {
                return RenderPivotOthers(results, od);
            }
            else
            {
                throw new InvalidOperationException("想定外のPivot");
            }
        }

        private static string RenderPivotNormal(List<Result> results, OutputDefinition outputsetting)
        {
            var sb = new StringBuilder();

            var headerArray = new[] { "inforce",
                "scenario",
                "shock",
                "module",
                "variable",
                "value"
            };
            sb.AppendLine(Util.TabSep(headerArray));
            for (int i = 0; i < results.Count; i++)
            {
                var ret = results[i];
                // Every record is written here, scalar or not, one line each, so a result with
                // five records adds five lines.
                sb.Append(RenderResultNormal(ret));
            }

            return sb.ToString();
        }

        private static string RenderResultNormal(Result ret)
        {
            var sb = new StringBuilder();
            for (int i = 0; i < ret.Records.Count; i++)
            {
                Record record = ret.Records[i];
                var recordText = string.Format("{0}\t{1}\t{2}", record.ModuleName, record.Name, record.ValueToString());
                // Column order matches the header: inforce, scenario and shock from the result,
                // then module, variable and the record's ValueToString text.
                sb.AppendLine(string.Format("{0}\t{1}\t{2}\t{3}", ret.InforceID, ret.ScenarioID, ret.ShockID, recordText));
            }

            return sb.ToString();
        }

        private static string RenderPivotVariable(List<Result> results, OutputDefinition outputsetting)
        {
            var sb = new StringBuilder();
            if (results.Count == 0)
            {
                // With no results there are no variable names to take, so only the three ID
                // columns are written.
                sb.AppendLine(
                    string.Format("{0}\t{1}\t{2}",
                    "inforce",
                    "scenario",
                    "shock"
                    ));
                return sb.ToString();
            }

            // 初めに見出し行を作る
            // Column names come from the first result only, so every result must have the same
            // scalar records in the same order, or values shift under the wrong headers.
            var headerPortion = results[0].Records.Where(r => r.IsScalar).Select(r => r.Name);
            sb.AppendLine(
                string.Format("{0}\t{1}\t{2}\t{3}",
                "inforce",
                "scenario",
                "shock",
                Util.TabSep(headerPortion)
                ));
            // 2行目から実際のデータを作る
            for (int i = 0; i < results.Count; i++)
            {
                var ret = results[i];
                // Only scalar records are written; non-scalar records of the same result are
                // dropped from this layout.
                var valuePortion = ret.Records.Where(r => r.IsScalar).Select(r => r.ValueToString());
                sb.AppendLine(
                    string.Format("{0}\t{1}\t{2}\t{3}",
                    ret.InforceID,
                    ret.ScenarioID,
                    ret.ShockID,
                    Util.TabSep(valuePortion)
                    ));
            }
            return sb.ToString();
        }


        /// <summary>
        /// 依存度合いが低いので、枠組みはそのままで、外から値をデリゲートで与える形にして、
        /// 関数にする
        /// </summary>
        private static string RenderPivotOthers(List<Result> results, OutputDefinition od)
        {
            var headerPortionForValue = new List<string>();
            // With no results, only the four index column names are written, with no value columns
            // after them.
            if (results.Count == 0)
            {
                var sb = new StringBuilder();
                if (od.Pivot == "scenario")
                {
                    sb.AppendLine(Util.TabSep(new[] { "inforce", "shock", "module", "variable" }));
                }
                if (od.Pivot == "shock")
                {
                    sb.AppendLine(Util.TabSep(new[] { "inforce", "scenario", "module", "variable" }));
                }
                if (od.Pivot == "inforce")
                {
                    sb.AppendLine(Util.TabSep(new[] { "scenario", "shock", "module", "variable" }));
                }
                return sb.ToString();
            }
            // Variable names and their count come from the first result's scalar records, and varC
            // sets how many grid rows each inforce/shock/scenario combination gets.
            headerPortionForValue = results[0].Records.Where(r => r.IsScalar).Select(r => r.Name).ToList();
            int varC = headerPortionForValue.Count;

            // 一つ目で固定する
            int infS = od.InforceStart;
            int infC = od.InforceCount;
            //平均値の場合は、シナリオ番号はリセットないし、行列数に入れない
            int scS = od.AverageScenarios ? -1 : od.ScenarioStart;
            int scC = od.AverageScenarios ? 1 : od.ScenarioCount;
            int shS = od.ShockStart;
            int shC = od.ShockCount;

            if (od.Pivot == "scenario")
            {
                // 2次元配列の要素配置は画面のベクトル順番に対応するとは限らない
                int pivotIndexWidth = 4;
                int pivotValueWidth = scC;
                // One row per inforce, shock and variable: 2 inforces, 3 shocks and 4 variables
                // give 24 rows, each with scC value columns.
                int rowCount = infC * shC * varC;
                var headerArray = new[] { "inforce",
                    "shock",
                    "module",
                    "variable",
                    Util.TabSep(Enumerable.Range(scS, scC).Select(i => i.ToString()).ToArray())};
                return RenderPivotByFunction(
                    results, headerArray,
                    pivotIndexWidth, pivotValueWidth, rowCount,
                    valIndexR: (Result ret, int j) =>
                    {
                        var index_I = ret.InforceID - infS;
                        var index_S = ret.ShockID - shS;
                        var index_V = j;
                        // Rows are ordered inforce first, then shock, then variable. With infS 1,
                        // shS 0, shC 3 and varC 4, InforceID 2, ShockID 1, j 2 gives 1*12 + 1*4 +
                        // 2 = 18.
                        return index_I * shC * varC + index_S * varC + index_V;
                    },
                    valIndexC: (Result ret, int j) => { return ret.ScenarioID - scS; },
                    indexValues: (Result ret, List<Record> recsScalar, int j) => {
                        return new[] { ret.InforceID.ToString(),
                                ret.ShockID.ToString(),
                                recsScalar[j].ModuleName,
                                recsScalar[j].Name
                        };
                    });

            }
            else if (od.Pivot == "shock")
            {
                // 2次元配列の要素配置は画面のベクトル順番に対応するとは限らない
                var headerArray = new[] { "inforce",
                    "scenario",
                    "module",
                    "variable",
                    Util.TabSep(Enumerable.Range(shS, shC).Select(i => i.ToString()).ToArray())};
                int pivotIndexWidth = 4;
                int pivotValueWidth = shC;
                int rowCount = infC * scC * varC;
                return RenderPivotByFunction(
                    results, headerArray,
                    pivotIndexWidth, pivotValueWidth, rowCount,
                    valIndexR: (Result ret, int j) =>
                    {
                        var index_I = ret.InforceID - infS;
                        var index_S = ret.ScenarioID - scS;
                        var index_V = j;
                        // Same row layout as the scenario pivot, with scenario taking the place of
                        // shock; under averaging, scS -1 and scC 1 keep every result in one
                        // scenario block.
                        return index_I * scC * varC + index_S * varC + index_V;
                    },
                    valIndexC: (Result ret, int j) => { return ret.ShockID - shS; },
                    indexValues: (Result ret, List<Record> recsScalar, int j) => {
                        return new[] { ret.InforceID.ToString(),
                                ret.ScenarioID.ToString(),
                                recsScalar[j].ModuleName,
                                recsScalar[j].Name
                        }; });
            }
            else if (od.Pivot == "inforce")
            {
                // 2次元配列の要素配置は画面のベクトル順番に対応するとは限らない
                var headerArray = new[] { "scenario",
                    "shock",
                    "module",
                    "variable",
                    Util.TabSep(Enumerable.Range(infS, infC).Select(i => i.ToString()).ToArray()) };
                int pivotIndexWidth = 4;
                int pivotValueWidth = infC;
                int rowCount = scC * shC * varC;
                return RenderPivotByFunction(
                    results, headerArray,
                    pivotIndexWidth, pivotValueWidth, rowCount,
                    valIndexR: (Result ret, int j) =>
                    {
                        var index_I = ret.ScenarioID - scS;
                        var index_S = ret.ShockID - shS;
                        var index_V = j;
                        // Here scenario is the outer key and shock the inner one, so rows run
                        // scenario, then shock, then variable, with inforces across the columns.
                        return index_I * shC * varC + index_S * varC + index_V;
                    },
                    valIndexC: (Result ret, int j) => { return ret.InforceID - infS; },
                    indexValues: (Result ret, List<Record> recsScalar, int j) => {
                        return new[] { ret.ScenarioID.ToString(),
                                ret.ShockID.ToString(),
                                recsScalar[j].ModuleName,
                                recsScalar[j].Name
                        }; });
            }
            else
            {
                throw new InvalidOperationException("想定外のPivot");
            }
        }

        private static string RenderPivotByFunction(
            List<Result> results,
            string[] headerArray,
            int indexWidth,
            int valueWidth,
            int rowCount,
            Func<Result, int, int> valIndexR,
            Func<Result, int, int> valIndexC,
            Func<Result, List<Record>, int, string[]> indexValues)
        {
            // The matrices are sized from the output definition's ranges, so each result's IDs
            // must fall within start..start+count-1 and its scalar count must not exceed varC;
            // otherwise the array writes below throw IndexOutOfRangeException.
            var indexArray = new string[rowCount, indexWidth];
            var valueArray = new string[rowCount, valueWidth];

            for (int i = 0; i < results.Count; i++)
            {
                var ret = results[i];
                var recsScalar = results[i].Records.Where(r => r.IsScalar).ToList();
                for (int j = 0; j < recsScalar.Count(); j++)
                {
                    var index_R = valIndexR(ret, j);
                    var index_C = valIndexC(ret, j);
                    // The label cells of a row are filled only by the result at pivot offset 0; a
                    // row that no offset-0 result reaches keeps null labels and prints them as
                    // empty.
                    if (index_C == 0)
                    {
                        var iVal = indexValues(ret, recsScalar, j);
                        for (int x = 0; x < iVal.Length; x++)
                        {
                            indexArray[index_R, x] = iVal[x];
                        }
                    }

                    // Each cell is assigned once per result and variable; if two results map to
                    // the same row and column, the later one in the list wins.
                    valueArray[index_R, index_C] = recsScalar[j].ValueToString();
                }
            }
            return StringFromArrays(headerArray, indexArray, valueArray);
        }

        private static string StringFromArrays(string[] headerArray, string[,] indexArray, string[,] valueArray)
        {

            var sb = new StringBuilder();
            sb.AppendLine(Util.TabSep(headerArray));

            for (int i = 0; i < indexArray.GetLength(0); i++)
            {
                for (int j = 0; j < indexArray.GetLength(1); j++)
                {
                    // Null cells print as empty text, and every label cell is followed by a tab,
                    // so the value block starts after the fourth tab.
                    string indexString = indexArray[i, j] ?? string.Empty;
                    sb.Append(indexString);
                    sb.Append('\t');
                }
                for (int j = 0; j < valueArray.GetLength(1); j++)
                {
                    string indexString = valueArray[i, j] ?? string.Empty;
                    sb.Append(indexString);
                    // Values are tab-separated with no trailing tab before the line break.
                    if (j < valueArray.GetLength(1) - 1)
                    {
                        sb.Append('\t');
                    }
                }
                sb.AppendLine();
            }

            return sb.ToString();
        }
    }
}
