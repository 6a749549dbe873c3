/*
 * Builds the exceptions raised while loading and validating input files. Each message starts with
 * a code such as L0100, followed by Japanese text. The L0xxx methods wrap a caught exception in a
 * DelverLoaderException, keep it as the cause, and write three lines: the code and stage, the file
 * (plus the sheet when one is given), and the inner message. The L1xxx and L2000 methods return
 * plain Exceptions for file, sheet, duplicate-key, shape and validation problems, and the
 * key-not-found methods return KeyNotFoundException. All of them return the exception for the
 * caller to throw, except ErrorAssumptionValidation.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Linq;

namespace DelverLoader
{
    class ErrorBuilder
    {
        /// <summary>
        /// Each path is wrapped in angle brackets and then joined by Util.CommaSep, so [a.csv,
        /// b.csv] reaches the file line as &lt;a.csv&gt; and &lt;b.csv&gt;.
        /// </summary>
        public static DelverLoaderException ErrorLoaderAssumptions(Exception ex, List<string> filepaths)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("L0100: アサンプションの読込中にエラーが発生しました");
            sb.AppendLine(string.Format("(ファイル: {0})", Util.CommaSep(filepaths.Select(s => string.Format("<{0}>", s)))));
            sb.AppendLine(string.Format("{0}", ex.Message));
            return new DelverLoaderException(sb.ToString(), ex);
        }

        public static DelverLoaderException ErrorLoaderInforce(Exception ex, string filepath, string sheetname)
        {
            // A null or empty sheet name leaves the sheet part blank, so a text file gives a file
            // line such as (ファイル: <in.csv> ) with a trailing space.
            string sh = string.IsNullOrEmpty(sheetname) ? "" : string.Format("シート: <{0}>", sheetname);
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("L0200: インフォースの読込中にエラーが発生しました");
            sb.AppendLine(string.Format("(ファイル: <{0}> {1})", filepath, sh));
            sb.AppendLine(string.Format("{0}", ex.Message));
            return new DelverLoaderException(sb.ToString(), ex);
        }

        /// <summary>
        /// ErrorLoaderOutputDefinition, ErrorLoaderRunDefinition and ErrorLoaderRunSettings share
        /// ErrorLoaderInforce's three-line layout and differ only in the code (L0300, L0400, L0500)
        /// and the stage text.
        /// </summary>
        public static DelverLoaderException ErrorLoaderOutputDefinition(Exception ex, string filepath,string sheetname)
        {
            string sh = string.IsNullOrEmpty(sheetname) ? "" : string.Format("シート: <{0}>", sheetname);
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("L0300: 出力定義の読み込み中にエラーが発生しました");
            sb.AppendLine(string.Format("(ファイル: <{0}> {1})", filepath,sh));
            sb.AppendLine(string.Format("{0}", ex.Message));
            return new DelverLoaderException(sb.ToString(), ex);
        }

        public static DelverLoaderException ErrorLoaderRunDefinition(Exception ex, string filepath, string sheetname)
        {
            string sh = string.IsNullOrEmpty(sheetname) ? "" : string.Format("シート: <{0}>", sheetname);
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("L0400: ラン定義の読込中にエラーが発生しました");
            sb.AppendLine(string.Format("(ファイル: <{0}> {1})", filepath, sh));
            sb.AppendLine(string.Format("{0}", ex.Message));
            return new DelverLoaderException(sb.ToString(), ex);
        }

        public static DelverLoaderException ErrorLoaderRunSettings(Exception ex, string filepath, string sheetname)
        {
            string sh = string.IsNullOrEmpty(sheetname) ? "" : string.Format("シート: <{0}>", sheetname);
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("L0500: ラン設定の読込中にエラーが発生しました");
            sb.AppendLine(string.Format("(ファイル: <{0}> {1})", filepath, sh));
            sb.AppendLine(string.Format("{0}", ex.Message));
            return new DelverLoaderException(sb.ToString(), ex);
        }

        /// <summary>
        /// Returns the exception for a missing file (L1010); the caller decides when to throw it.
        /// </summary>
        public static Exception ErrorFileNotFound(string filepath)
        {
            return new Exception(string.Format("L1010: ファイル<{0}>が存在しません", filepath));
        }

        /// <summary>
        /// Names both the file and the sheet that could not be found (L1020).
        /// </summary>
        public static Exception ErrorSheetNotExists(string filepath, string sheetname)
        {
            return new Exception(string.Format("L1020: ファイル<{0}>にシート<{1}>が存在しません", filepath, sheetname));
        }

        /// <summary>
        /// Throws InvalidOperationException itself instead of returning an exception, so any call
        /// ends the caller with that exception. Its message states that assumption validation
        /// produces no errors.
        /// </summary>
        public static Exception ErrorAssumptionValidation(List<string> errors)
        {
            throw new InvalidOperationException("AssumptionのValidationでのエラーは発生しない");
        }

        /// <summary>
        /// The validation builders write the code line first and then one line per collected
        /// message, so an empty list yields only the code line. The header variants (L1040, L1050,
        /// L1060, L1070) and the value variants (L1051, L1061, L1071) all share this layout.
        /// </summary>
        public static Exception ErrorInforceValidationHeader(List<string> errors)
        {
            StringBuilder msg = new StringBuilder();
            msg.AppendLine("L1040: インフォースの検証中にエラーが発生しました");

            foreach (string err in errors)
            {
                msg.AppendLine(err);
            }
            return new Exception(msg.ToString());
        }

        public static Exception ErrorOutputDefinitionValidationHeader(List<string> errors)
        {
            StringBuilder msg = new StringBuilder();
            msg.AppendLine("L1050: 出力定義の検証中にエラーが発生しました");

            foreach (string err in errors)
            {
                msg.AppendLine(err);
            }
            return new Exception(msg.ToString());
        }

        public static Exception ErrorOutputDefinitionValidationValues(List<string> errors)
        {
            StringBuilder msg = new StringBuilder();
            msg.AppendLine("L1051: 出力定義の検証中にエラーが発生しました");

            foreach (string err in errors)
            {
                msg.AppendLine(err);
            }
            return new Exception(msg.ToString());
        }

        public static Exception ErrorRunDefinitionValidationHeader(List<string> errors)
        {
            StringBuilder msg = new StringBuilder();
            msg.AppendLine("L1060: ラン定義の検証中にエラーが発生しました");
            foreach (string err in errors)
            {
                msg.AppendLine(err);
            }
            return new Exception(msg.ToString());
        }

        public static Exception ErrorRunDefinitionValidationValues(List<string> errors)
        {
            StringBuilder msg = new StringBuilder();
            msg.AppendLine("L1061: ラン定義の検証中にエラーが発生しました");
            foreach (string err in errors)
            {
                msg.AppendLine(err);
            }
            return new Exception(msg.ToString());
        }

        public static Exception ErrorRunSettingsValidationHeader(List<string> errors)
        {
            StringBuilder msg = new StringBuilder();
            msg.AppendLine("L1070: ラン設定の検証中にエラーが発生しました");
            foreach (string err in errors)
            {
                msg.AppendLine(err);
            }
            return new Exception(msg.ToString());
        }

        public static Exception ErrorRunSettingsValidationValues(List<string> errors)
        {
            StringBuilder msg = new StringBuilder();
            msg.AppendLine("L1071: ラン設定の検証中にエラーが発生しました");
            foreach (string err in errors)
            {
                msg.AppendLine(err);
            }
            return new Exception(msg.ToString());
        }

        /// <summary>
        /// Lists the duplicate keys inside square brackets, joined by Util.CommaSep (L1100); L1110
        /// below does the same for two-dimensional assumptions.
        /// </summary>
        public static Exception ErrorDuplicatedKeyAssumption1D(List<string> duplicates)
        {
            return new Exception(string.Format("L1100: アサンプションのキーが重複しています [{0}]", Util.CommaSep(duplicates)));
        }

        public static Exception ErrorDuplicatedKeyAssumption2D(List<string> duplicates)
        {
            return new Exception(string.Format("L1110: アサンプション(２次元配列)のキーが重複しています [{0}]", Util.CommaSep(duplicates)));
        }

        /// <summary>
        /// L1120 and L1130 report a sheet or a text file that has no header row to read.
        /// </summary>
        public static Exception ErrorLoadSheetAsMatrixHeaderNotExists(string filepath,string sheetName)
        {
            return new Exception(string.Format("L1120: ファイル<{0}> シート<{1}>にはヘッダ行が必要です",filepath,sheetName));
        }

        public static Exception ErrorLoadTextAsMatrixHeaderNotExists(string filepath)
        {
            return new Exception(string.Format("L1130: ファイル<{0}>にはヘッダ行が必要です", filepath));
        }

        /// <summary>
        /// Starts with a line naming the file and then appends each per-row error on its own line
        /// (L1140).
        /// </summary>
        public static Exception ErrorLoadTextAsMatrixInconsistentValueColumns(string filepath,List<string> errors)
        {
            StringBuilder msg = new StringBuilder();
            msg.AppendLine(string.Format("L1140: ファイル<{0}>の読込中に適切でない行がありました",filepath));
            foreach(string err in errors)
            {
                msg.AppendLine(err);
            }
            return new Exception(msg.ToString());
        }

        /// <summary>
        /// Reads FilePath and SheetName from the matrix. Only a null SheetName drops the sheet
        /// part, so an empty string still prints シート&lt;&gt;.
        /// </summary>
        public static Exception ErrorTo2DArrayZeroLength( LoadedMatrixTemp mat)
        {
            var fp = string.Format("ファイル<{0}>", mat.FilePath);
            var sh = mat.SheetName == null ? string.Empty : string.Format(" シート<{0}>", mat.SheetName);

            return new Exception(string.Format("L1150: {0}{1}において、２次元配列の長さまたは幅が０となっています", fp, sh));
        }

        /// <summary>
        /// L1160 uses the same file and sheet prefix, for a header that is not the name, value
        /// pair.
        /// </summary>
        public static Exception ErrorToListsInvalidHeader(LoadedMatrixTemp mat)
        {
            var fp = string.Format("ファイル<{0}>", mat.FilePath);
            var sh = mat.SheetName == null ? string.Empty : string.Format(" シート<{0}>", mat.SheetName);

            return new Exception(string.Format("L1160: {0}{1}において、ヘッダはname, valueである必要があります", fp, sh));
        }

        /// <summary>
        /// L1170 and L1190 give the header-row message for a dictionary load that found no rows,
        /// one for a sheet and one for a text file.
        /// </summary>
        public static Exception ErrorLoadSheetAsDictionaryNoRows(string filepath, string sheetName)
        {
            return new Exception(string.Format("L1170: ファイル<{0}> シート<{1}>にはヘッダ行が必要です", filepath, sheetName));
        }

        /// <summary>
        /// Lists the assumption names whose value cell is empty, joined by Util.CommaSep (L1180 for
        /// a sheet, L1200 for a text file).
        /// </summary>
        public static Exception ErrorLoadSheetAsDictionaryRowsWithNoValues(string filepath,string sheetName,List<string> errorNames)
        {
            return new Exception(string.Format("L1180: ファイル<{0}> シート<{1}>において、アサンプション[{2}]の値がありません",
                filepath,sheetName,Util.CommaSep(errorNames)));
        }

        public static Exception ErrorLoadTextAsDictionaryNoRows(string filepath)
        {
            return new Exception(string.Format("L1190: ファイル<{0}>にはヘッダ行が必要です", filepath));
        }

        public static Exception ErrorLoadTextAsDictionaryRowsWithNoValues(string filepath,List<string> errorNames)
        {
            return new Exception(string.Format("L1200: ファイル<{0}>において、アサンプション[{1}]の値がありません",
                filepath, Util.CommaSep(errorNames)));
        }

        /// <summary>
        /// The key-not-found builders return KeyNotFoundException with no L code, so a caller
        /// catching that type can tell a failed lookup apart from a load error.
        /// </summary>
        public static Exception ErrorAssumption1DKeyNotFound(string name)
        {
            return new KeyNotFoundException(string.Format("アサンプションのキー<{0}>が見つかりません", name));
        }

        public static Exception ErrorAssumption2DKeyNotFound(string name)
        {
            return new KeyNotFoundException(string.Format("アサンプション(２次元配列)のキー<{0}>が見つかりません", name));
        }

        public static Exception ErrorInforceKeyNotFound(string name)
        {
            return new KeyNotFoundException(string.Format("インフォースのキー<{0}>が見つかりません", name));
        }

        /// <summary>
        /// L2000 lists, one per line after the code line, each mismatch found when a run definition
        /// is checked against the run's information.
        /// </summary>
        public static Exception ErrorRunDefinitionWithInfoValidation(List<string> errors)
        {
            StringBuilder msg = new StringBuilder();
            msg.AppendLine("L2000: ラン定義とランの情報が整合しません");
            foreach (string err in errors)
            {
                msg.AppendLine(err);
            }
            return new Exception(msg.ToString());
        }
    }
}
