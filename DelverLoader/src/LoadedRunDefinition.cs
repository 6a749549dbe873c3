/*
 * Checks and converts one row of the run definition sheet, given as a dictionary from column name
 * to cell text. Validate collects a message for every bad column, each prefixed with the row
 * number r, while Create turns the same dictionary into typed fields using fallbacks such as -1
 * and does no range checks of its own, so the range rules live only in Validate. The
 * second-calculation columns are read and checked only when calculation2 has a value; otherwise
 * Create sets their ranges to -1 and Output2 to null. RequiredColumns and AllColumns return the
 * header names this row format uses.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;


namespace DelverLoader
{
    public class LoadedRunDefinition
    {
        /// <summary>
        /// These strings are the keys looked up in the row dictionary; SKIP is the only upper-case
        /// one.
        /// </summary>
        private static readonly string NameColumn = "name";
        private static readonly string CalculationColumn = "calculation";
        private static readonly string ModelNameColumn = "model";
        private static readonly string OutputColumn = "output";
        private static readonly string InforceFileColumn = "inf_file";
        private static readonly string InforceSheetColumn = "inf_sheet";
        private static readonly string AssumptionFilesColumn = "asm_file";
        private static readonly string ScenarioStartColumn = "sc_st";
        private static readonly string ScenarioLastColumn = "sc_la";
        private static readonly string ShockStartColumn = "sh_st";
        private static readonly string ShockLastColumn = "sh_la";

        /// <summary>
        /// inf_st and inf_la are optional; when absent they stay null and RunDefinition later falls
        /// back to the first and last inforce record.
        /// </summary>
        private static readonly string InforceStartColumn = "inf_st";
        private static readonly string InforceLastColumn = "inf_la";

        /// <summary>
        /// Second-calculation columns, read and checked only when calculation2 holds a value.
        /// </summary>
        private static readonly string Calculation2Column = "calculation2";
        private static readonly string Output2Column = "output2";
        private static readonly string ScenarioStart2Column = "sc_st2";
        private static readonly string ScenarioLast2Column = "sc_la2";
        private static readonly string ShockStart2Column = "sh_st2";
        private static readonly string ShockLast2Column = "sh_la2";

        /// <summary>
        /// asm_add is read as a list of string pairs, which RunDefinition turns into extra
        /// one-dimensional assumptions keyed by the first item of each pair.
        /// </summary>
        private static readonly string AsmAddColumn = "asm_add";

        private static readonly string SkipColumn = "SKIP";

        #region メンバ変数

        // load された値
        public string Name;
        public string ModelName;
        public string Calculation;
        public List<string> Output;
        public string InforceFile;
        public string InforceSheet;
        public List<string> AssumptionFiles;
        /// <summary>
        /// Inclusive ranges; once a row passes Validate, both bounds are zero or more and start is
        /// not greater than last.
        /// </summary>
        public int ScenarioStart;
        public int ScenarioLast;
        public int ShockStart;
        public int ShockLast;

        /// <summary>
        /// Nullable because an absent inforce bound means the whole inforce range rather than a
        /// number.
        /// </summary>
        public int? InforceStart;
        public int? InforceLast;

        /// <summary>
        /// A null Calculation2 means no second calculation; Create then leaves Output2 null and the
        /// four ranges below at -1.
        /// </summary>
        public string Calculation2;
        public List<string> Output2;
        public int ScenarioStart2;
        public int ScenarioLast2;
        public int ShockStart2;
        public int ShockLast2;

        /// <summary>
        /// First item is the assumption name, second its value; defaults to an empty list.
        /// </summary>
        public List<Tuple<string, string>> AssumptionAdditional;

        /// <summary>
        /// Defaults to false, so a row runs unless the SKIP column says otherwise.
        /// </summary>
        public bool Skip;

        #endregion

        //----------------------------------------

        #region 静的メソッド

        public static LoadedRunDefinition Create(Dictionary<string, string> dic)
        {
            var ld = new LoadedRunDefinition();

            // Required text columns pass false with a null fallback; Validate reports them when
            // they are missing or unusable.
            ld.Name = LoadedValueConverter.ToStr(dic, NameColumn, false, null);
            ld.Calculation = LoadedValueConverter.ToStr(dic, CalculationColumn, false, null);

            // ランモデルにてモデル名を強制的に小文字で保持する
            ld.ModelName = LoadedValueConverter.ToStr(dic, ModelNameColumn, false, null).ToLowerInvariant();

            ld.Output = LoadedValueConverter.ToListString(dic, OutputColumn, false, null);
            ld.InforceFile = LoadedValueConverter.ToStr(dic, InforceFileColumn, false, null);
            // A blank sheet name becomes string.Empty rather than null.
            ld.InforceSheet = LoadedValueConverter.ToStr(dic, InforceSheetColumn, true, string.Empty);
            ld.AssumptionFiles = LoadedValueConverter.ToListString(dic, AssumptionFilesColumn, true, new List<string>());
            // -1 is the fallback for a missing integer; Validate rejects negative bounds, so a row
            // that passed never carries -1 here.
            ld.ScenarioStart = LoadedValueConverter.ToInt(dic, ScenarioStartColumn, false, -1);
            ld.ScenarioLast = LoadedValueConverter.ToInt(dic, ScenarioLastColumn, false, -1);
            ld.ShockStart = LoadedValueConverter.ToInt(dic, ShockStartColumn, false, -1);
            ld.ShockLast = LoadedValueConverter.ToInt(dic, ShockLastColumn, false, -1);

            // Left null when absent, which IsInforceValid accepts.
            ld.InforceStart = LoadedValueConverter.ToNullableInt(dic, InforceStartColumn, true, null);
            ld.InforceLast = LoadedValueConverter.ToNullableInt(dic, InforceLastColumn, true, null);

            // optional
            ld.Calculation2 = LoadedValueConverter.ToStr(dic, Calculation2Column, true, null);

            // Only a non-null calculation2 pulls in the second-run columns; Validate uses the same
            // null test before checking them.
            if (ld.Calculation2 != null)
            {
                ld.Output2 = LoadedValueConverter.ToListString(dic, Output2Column, false, null);
                ld.ScenarioStart2 = LoadedValueConverter.ToInt(dic, ScenarioStart2Column, false, -1);
                ld.ScenarioLast2 = LoadedValueConverter.ToInt(dic, ScenarioLast2Column, false, -1);
                ld.ShockStart2 = LoadedValueConverter.ToInt(dic, ShockStart2Column, false, -1);
                ld.ShockLast2 = LoadedValueConverter.ToInt(dic, ShockLast2Column, false, -1);
            }
            else
            {
                // Sentinel values for no second calculation; RunDefinition.HasSecondRun decides
                // from Calculation2, not from these.
                ld.Output2 = null;
                ld.ScenarioStart2 = -1;
                ld.ScenarioLast2 = -1;
                ld.ShockStart2 = -1;
                ld.ShockLast2 = -1;
            }

            // An empty list is the default, so a row with no asm_add adds no assumptions.
            ld.AssumptionAdditional = LoadedValueConverter.ToTupleList(dic, AsmAddColumn, true, new List<Tuple<string, string>>());
            ld.Skip = LoadedValueConverter.ToBool(dic, SkipColumn, true, false);

            return ld;
        }

        /// <summary>
        /// Returns every problem in the row instead of stopping at the first; an empty list means
        /// the row can be passed to Create. r is used only in the messages.
        /// </summary>
        public static List<string> Validate(Dictionary<string, string> dic, int r)
        {
            var errors = new List<string>();

            // The message names the column and echoes its raw text, with string.Empty as the
            // fallback text.
            void AddError(string key)
            {
                string s = LoadedValueConverter.GetValue(dic, key, string.Empty);
                string e = $"{r}行目: {key}の値<{s}>が適切ではありません";
                errors.Add(e);
            }

            // Range problems are reported against both columns of the pair, since the fault may
            // lie in either cell or in their order.
            void AddError2(string key1, string key2)
            {
                string s1 = LoadedValueConverter.GetValue(dic, key1, string.Empty);
                string s2 = LoadedValueConverter.GetValue(dic, key2, string.Empty);
                string e = $"{r}行目: {key1}, {key2}の値<{s1}>, <{s2}>が適切ではありません";
                errors.Add(e);
            }

            // The inforce file must be named and end in .xlsx, .xlsm or .txt, in either case.
            bool IsInfFileValid()
            {
                // TXT または エクセル
                if (LoadedValueConverter.AssertToStr(dic, InforceFileColumn, false) == false)
                {
                    return false;
                }

                // Path.GetExtension keeps only the last extension with its dot, so "data.v2.TXT"
                // gives ".TXT", which is lowered to ".txt" and accepted.
                string extension = Path.GetExtension(LoadedValueConverter.ToStr(dic, InforceFileColumn, false, null)).ToLowerInvariant();

                if (new[] { ".xlsx", ".xlsm", ".txt" }.Contains(extension) == false)
                {
                    return false;
                }

                return true;
            }

            // Each listed assumption file needs one of four suffixes and a blank entry fails,
            // while a list with no entries passes because the loop has nothing to check.
            bool IsAsmFilesValid()
            {
                foreach (string fileName in LoadedValueConverter.ToListStringAllowNull(dic, AssumptionFilesColumn, new List<string>()))
                {
                    // EndsWith here compares case-sensitively, unlike the lowered inforce check,
                    // so "rates.XLSX" fails while "rates.xlsx" passes.
                    if (string.IsNullOrEmpty(fileName) || (fileName.EndsWith(".a1d.txt") == false && fileName.EndsWith(".a2d.txt") == false && fileName.EndsWith(".xlsx") == false && fileName.EndsWith(".xlsm") == false))
                    {
                        return false;
                    }
                }

                return true;
            }

            // Both bounds must parse as integers and be zero or more, and start may not exceed
            // last; e.g. sc_st 0 with sc_la 999 passes, sc_st 5 with sc_la 4 fails, and equal
            // bounds select a single scenario.
            bool IsScenarioValid()
            {
                if (LoadedValueConverter.AssertToInt(dic, ScenarioStartColumn, false) == false)
                {
                    return false;
                }

                if (LoadedValueConverter.AssertToInt(dic, ScenarioLastColumn, false) == false)
                {
                    return false;
                }

                // Read only after both assert checks succeed, so the -1 fallback does not come
                // into play here.
                int start = LoadedValueConverter.ToInt(dic, ScenarioStartColumn, false, -1);
                int last = LoadedValueConverter.ToInt(dic, ScenarioLastColumn, false, -1);

                if (start < 0)
                {
                    return false;
                }

                if (last < 0)
                {
                    return false;
                }

                if (start > last)
                {
                    return false;
                }

                return true;
            }

            // Same rules as the scenario range, applied to sh_st and sh_la; e.g. sh_st 2 with
            // sh_la 2 selects one shock.
            bool IsShockValid()
            {
                if (LoadedValueConverter.AssertToInt(dic, ShockStartColumn, false) == false)
                {
                    return false;
                }

                if (LoadedValueConverter.AssertToInt(dic, ShockLastColumn, false) == false)
                {
                    return false;
                }

                int start = LoadedValueConverter.ToInt(dic, ShockStartColumn, false, -1);
                int last = LoadedValueConverter.ToInt(dic, ShockLastColumn, false, -1);

                if (start < 0)
                {
                    return false;
                }

                if (last < 0)
                {
                    return false;
                }

                if (start > last)
                {
                    return false;
                }

                return true;
            }

            //----------------------------------------

            bool IsInforceValid()
            {
                // 指定なしは適正とし、指定があれば0以上であれば適正とする

                if (LoadedValueConverter.AssertToInt(dic, InforceStartColumn, true) == false)
                {
                    return false;
                }

                if (LoadedValueConverter.AssertToInt(dic, InforceLastColumn, true) == false)
                {
                    return false;
                }

                int? infST = LoadedValueConverter.ToNullableInt(dic, InforceStartColumn, true, null);
                int? infLA = LoadedValueConverter.ToNullableInt(dic, InforceLastColumn, true, null);

                // A given bound below zero fails; an absent one is skipped.
                if (infST != null && infST.Value < 0)
                {
                    return false;
                }

                if (infLA != null && infLA.Value < 0)
                {
                    return false;
                }

                // Order is checked only when both bounds are given; e.g. inf_st 10 with no inf_la
                // passes here, and the upper bound comes later from the inforce count.
                if (infST != null && infLA != null)
                {
                    if (infST.Value > infLA.Value)
                    {
                        return false;
                    }
                }

                return true;
            }

            //----------------------------------------

            bool IsScenario2Valid()
            {
                // Second-run copy of the scenario check, used only when calculation2 is set.
                if (LoadedValueConverter.AssertToInt(dic, ScenarioStart2Column, false) == false)
                {
                    return false;
                }

                if (LoadedValueConverter.AssertToInt(dic, ScenarioLast2Column, false) == false)
                {
                    return false;
                }

                int start = LoadedValueConverter.ToInt(dic, ScenarioStart2Column, false, -1);
                int last = LoadedValueConverter.ToInt(dic, ScenarioLast2Column, false, -1);

                if (start < 0)
                {
                    return false;
                }

                if (last < 0)
                {
                    return false;
                }

                if (start > last)
                {
                    return false;
                }

                return true;
            }

            bool IsShock2Valid()
            {
                // Second-run copy of the shock check, used only when calculation2 is set.
                if (LoadedValueConverter.AssertToInt(dic, ShockStart2Column, false) == false)
                {
                    return false;
                }

                if (LoadedValueConverter.AssertToInt(dic, ShockLast2Column, false) == false)
                {
                    return false;
                }


                int start = LoadedValueConverter.ToInt(dic, ShockStart2Column, false, -1);
                int last = LoadedValueConverter.ToInt(dic, ShockLast2Column, false, -1);

                if (start < 0)
                {
                    return false;
                }

                if (last < 0)
                {
                    return false;
                }

                if (start > last)
                {
                    return false;
                }

                return true;
            }

            //----------------------------------------

            if (LoadedValueConverter.AssertToStr(dic, NameColumn, false) == false)
            {
                AddError(NameColumn);
            }

            // Every check runs regardless of earlier failures, so the messages come out in this
            // fixed column order.
            if (LoadedValueConverter.AssertToStr(dic, ModelNameColumn, false) == false)
            {
                AddError(ModelNameColumn);
            }

            if (LoadedValueConverter.AssertToStr(dic, CalculationColumn, false) == false)
            {
                AddError(CalculationColumn);
            }

            if (LoadedValueConverter.AssertToListString(dic, OutputColumn, false) == false)
            {
                AddError(OutputColumn);
            }

            // Only the file name and extension are checked here, not whether the file exists.
            if (IsInfFileValid() == false)
            {
                AddError(InforceFileColumn);
            }

            if (IsAsmFilesValid() == false)
            {
                AddError(AssumptionFilesColumn);
            }

            if (IsScenarioValid() == false)
            {
                AddError2(ScenarioStartColumn, ScenarioLastColumn);
            }

            if (IsShockValid() == false)
            {
                AddError2(ShockStartColumn, ShockLastColumn);
            }

            if (IsInforceValid() == false)
            {
                AddError2(InforceStartColumn, InforceLastColumn);
            }

            // Same null test as Create, so the second-run checks cover the columns Create reads
            // when calculation2 is set.
            if (LoadedValueConverter.ToStrAllowNull(dic, Calculation2Column, null) != null)
            {
                if (LoadedValueConverter.AssertToListString(dic, Output2Column, false) == false)
                {
                    AddError(Output2Column);
                }

                if (IsScenario2Valid() == false)
                {
                    AddError2(ScenarioStart2Column, ScenarioLast2Column);
                }

                if (IsShock2Valid() == false)
                {
                    AddError2(ShockStart2Column, ShockLast2Column);
                }
            }

            // asm_add and SKIP are optional, so they are checked with true.
            if (LoadedValueConverter.AssertToTupleList(dic, AsmAddColumn, true) == false)
            {
                AddError(AsmAddColumn);
            }

            if (LoadedValueConverter.AssertToBool(dic, SkipColumn, true) == false)
            {
                AddError(SkipColumn);
            }

            return errors;
        }


        /// <summary>
        /// The eleven base columns; AllColumns returns these plus ten optional ones, 21 in all.
        /// </summary>
        public static string[] RequiredColumns()
        {
            return new string[]
            {
                NameColumn,
                CalculationColumn,
                ModelNameColumn,
                OutputColumn,
                InforceFileColumn,
                InforceSheetColumn,
                AssumptionFilesColumn,
                ScenarioStartColumn,
                ScenarioLastColumn,
                ShockStartColumn,
                ShockLastColumn,
            };
        }

        public static string[] AllColumns()
        {
            return new string[]
            {
                NameColumn,
                CalculationColumn,
                ModelNameColumn,
                OutputColumn,
                InforceFileColumn,
                InforceSheetColumn,
                AssumptionFilesColumn,
                ScenarioStartColumn,
                ScenarioLastColumn,
                ShockStartColumn,
                ShockLastColumn,
                InforceStartColumn,
                InforceLastColumn,

                Calculation2Column,
                Output2Column,
                ScenarioStart2Column,
                ScenarioLast2Column,
                ShockStart2Column,
                ShockLast2Column,

                AsmAddColumn,
                SkipColumn,
            };
        }

        #endregion
    }
}
