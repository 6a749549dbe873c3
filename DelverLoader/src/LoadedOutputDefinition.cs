/*
 * Turns one row of an output definition, given as a map from column name to string, into typed
 * fields, and checks such a row beforehand. Validate collects one message per bad field or pair of
 * fields, tagged with the row number; an empty list means the row can be converted. Create depends
 * on that check, because its integer and bool conversions throw on malformed text. RequiredColumns
 * and AllColumns return the column names the row is read with.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace DelverLoader
{
    public class LoadedOutputDefinition
    {
        private static readonly string NameColumn = "name";
        private static readonly string ModuleNameColumn = "module_name";
        private static readonly string PivotColumn = "pivot";
        private static readonly string AverageScenariosColumn = "avg_sc";
        private static readonly string InforceStartColumn = "inf_st";
        private static readonly string InforceLastColumn = "inf_la";
        private static readonly string ScenarioStartColumn = "sc_st";
        private static readonly string ScenarioLastColumn = "sc_la";
        private static readonly string ShockStartColumn = "sh_st";
        private static readonly string ShockLastColumn = "sh_la";

        /// <summary>
        /// These defaults apply when an optional column is missing, empty or none: a null pivot, no
        /// scenario averaging, and null range bounds.
        /// </summary>
        private static readonly string PivotDefault = null;
        private static readonly bool AverageScenariosDefault = false;
        private static readonly int? InforceStartDefault = null;
        private static readonly int? InforceLastDefault = null;
        private static readonly int? ScenarioStartDefault = null;
        private static readonly int? ScenarioLastDefault = null;
        private static readonly int? ShockStartDefault = null;
        private static readonly int? ShockLastDefault = null;

        public string Name;
        public string ModuleName;
        public string Pivot;
        public bool AverageScenarios;
        public int? InforceStart;
        public int? InforceLast;
        public int? ScenarioStart;
        public int? ScenarioLast;
        public int? ShockStart;
        public int? ShockLast;

        /// <summary>
        /// A missing or none value gives null for name and module_name; rejecting such rows is left
        /// to Validate. A non-numeric range value such as inf_st = abc makes int.Parse throw here.
        /// </summary>
        public static LoadedOutputDefinition Create(Dictionary<string,string> dic)
        {
            return new LoadedOutputDefinition()
            {
                Name = LoadedValueConverter.ToStr(dic, NameColumn, false),
                ModuleName = LoadedValueConverter.ToStr(dic, ModuleNameColumn, false),
                Pivot = LoadedValueConverter.ToStr(dic, PivotColumn, true, PivotDefault),
                AverageScenarios = LoadedValueConverter.ToBool(dic, AverageScenariosColumn, true, AverageScenariosDefault),
                InforceStart = LoadedValueConverter.ToNullableInt(dic, InforceStartColumn, true, InforceStartDefault),
                InforceLast = LoadedValueConverter.ToNullableInt(dic, InforceLastColumn, true, InforceLastDefault),
                ScenarioStart = LoadedValueConverter.ToNullableInt(dic, ScenarioStartColumn, true, ScenarioStartDefault),
                ScenarioLast = LoadedValueConverter.ToNullableInt( dic, ScenarioLastColumn, true, ScenarioLastDefault),
                ShockStart = LoadedValueConverter.ToNullableInt(dic, ShockStartColumn, true, ShockStartDefault),
                ShockLast= LoadedValueConverter.ToNullableInt( dic, ShockLastColumn, true, ShockLastDefault),
            };
        }

        /// <summary>
        /// r appears only as the row number in messages. Every check runs, so one row can report
        /// several problems at once.
        /// </summary>
        public static List<string> Validate(Dictionary<string, string> dic, int r)
        {
            List<string> errors = new List<string>();

            // A missing column is shown as an empty value, for example <> in the message.
            void AddError(string key)
            {
                string value = LoadedValueConverter.GetValue(dic, key, string.Empty);
                string msg = string.Format("{0}行目: {1}の値<{2}>が適切ではありません", r, key, value);
                errors.Add(msg);
            }

            // The start and last columns are reported together, so a bad inf_st also shows the
            // inf_la value beside it.
            void AddError2(string key1,string key2)
            {
                string value1 = LoadedValueConverter.GetValue(dic, key1, string.Empty);
                string value2 = LoadedValueConverter.GetValue(dic, key2, string.Empty);
                string msg = string.Format("{0}行目: {1}, {2}の値<{3}>, <{4}>が適切ではありません", r, key1, key2, value1,value2);
                errors.Add(msg);
            }

            // Each bound must be empty, none or an int, and must not be negative. For example,
            // inf_st = -1 parses but fails, and both inforce columns are reported.
            bool IsInforceValid()
            {
                if (!LoadedValueConverter.AssertToNullableInt(dic, InforceStartColumn, true)) { return false; }
                if (!LoadedValueConverter.AssertToNullableInt(dic, InforceLastColumn, true)) { return false; }

                var inforceStart = LoadedValueConverter.ToNullableInt(dic, InforceStartColumn, true, null);
                var inforceLast = LoadedValueConverter.ToNullableInt(dic, InforceLastColumn, true, null);

                if (inforceStart != null && inforceStart < 0) { return false; }
                if (inforceLast != null && inforceLast < 0) { return false; }

                return true;
            }

            // Applies the same rule as IsInforceValid to sc_st and sc_la; IsShockValid below
            // repeats it for sh_st and sh_la.
            bool IsScenarioValid()
            {
                if (!LoadedValueConverter.AssertToNullableInt(dic, ScenarioStartColumn, true)) { return false; }
                if (!LoadedValueConverter.AssertToNullableInt(dic, ScenarioLastColumn, true)) { return false; }

                var sStart = LoadedValueConverter.ToNullableInt(dic, ScenarioStartColumn, true, null);
                var sLast = LoadedValueConverter.ToNullableInt(dic, ScenarioLastColumn, true, null);

                if (sStart != null && sStart < 0) { return false; }
                if (sLast != null && sLast < 0) { return false; }

                return true;
            }

            bool IsShockValid()
            {
                if (!LoadedValueConverter.AssertToNullableInt(dic, ShockStartColumn, true)) { return false; }
                if (!LoadedValueConverter.AssertToNullableInt(dic, ShockLastColumn, true)) { return false; }

                var sStart = LoadedValueConverter.ToNullableInt(dic, ShockStartColumn, true, null);
                var sLast = LoadedValueConverter.ToNullableInt(dic, ShockLastColumn, true, null);

                if (sStart != null && sStart < 0) { return false; }
                if (sLast != null && sLast < 0) { return false; }

                return true;
            }

            // allowNull is false, so the name must be present and must not be none.
            if (!LoadedValueConverter.AssertToStr(dic, NameColumn, false))
            {
                AddError(NameColumn);
            }

            if (!LoadedValueConverter.AssertToStr(dic, ModuleNameColumn, false))
            {
                AddError(ModuleNameColumn);
            }

            // Empty and none map to null, which is in the accepted set, so a missing pivot passes.
            // The match is case-sensitive, so variable is accepted while Variable is rejected.
            string pivot = LoadedValueConverter.ToStrAllowNull(dic, PivotColumn, PivotDefault);
            if (!(new string[] { null,"variable","scenario","shock","inforce"}).Contains(pivot))
            {
                AddError(PivotColumn);
            }

            // avg_sc may be empty; otherwise Util.TryBoolParse decides whether the text is
            // accepted.
            if (!LoadedValueConverter.AssertToBool(dic, AverageScenariosColumn, true))
            {
                AddError(AverageScenariosColumn);
            }

            if(!IsInforceValid())
            {
                AddError2(InforceStartColumn,InforceLastColumn);
            }

            if (!IsScenarioValid())
            {
                AddError2(ScenarioStartColumn,ScenarioLastColumn);
            }

            if(!IsShockValid())
            {
                AddError2(ShockStartColumn,ShockLastColumn);
            }

            return errors;
        }

        /// <summary>
        /// Only name and module_name are required; the other eight columns are optional.
        /// </summary>
        public static string[] RequiredColumns()
        {
            return new string[] { NameColumn, ModuleNameColumn };
        }

        /// <summary>
        /// Lists every column read by Create and Validate, with the required ones first.
        /// </summary>
        public static string[] AllColumns()
        {
            return new string[] { NameColumn, ModuleNameColumn, PivotColumn, AverageScenariosColumn, InforceStartColumn, InforceLastColumn,
                ScenarioStartColumn,ScenarioLastColumn,ShockStartColumn,ShockLastColumn
            };
        }

    }

    
}
