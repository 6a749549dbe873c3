/*
 * Turns a checked LoadedRunDefinition into the run description used while computing: names, files,
 * output lists and the scenario and shock ranges of up to two calculations. The inforce range is
 * complete only after SetInfo supplies how many inforce records were read; InforceStart and
 * InforceLast then fall back to the first and last record, and ValidateWithInfo throws when no
 * record is left. Initialize turns the asm_add pairs into a dictionary from name to one-element
 * array, the same type Assumptions.SetAdditional takes.
 */
using System;
using System.Collections.Generic;


namespace DelverLoader
{
    public class RunDefinition
    {
        #region コンストラクタ

        public RunDefinition(LoadedRunDefinition rd)
        {
            Name = rd.Name;
            ModelName = rd.ModelName;
            Calculation = rd.Calculation;
            InforceFile = rd.InforceFile;
            InforceSheet = rd.InforceSheet;
            Assumption = rd.AssumptionFiles;
            Output = rd.Output;

            _inforceStart = rd.InforceStart;
            _inforceLast = rd.InforceLast;
            ScenarioStart = rd.ScenarioStart;
            ScenarioLast = rd.ScenarioLast;
            ShockStart = rd.ShockStart;
            ShockLast = rd.ShockLast;

            _assumptionAdditional = rd.AssumptionAdditional;

            Calculation2 = rd.Calculation2;
            Output2 = rd.Output2;
            ScenarioStart2 = rd.ScenarioStart2;
            ScenarioLast2 = rd.ScenarioLast2;
            ShockStart2 = rd.ShockStart2;
            ShockLast2 = rd.ShockLast2;

            Skip = rd.Skip;

            // Builds the additional assumption dictionary; a name repeated in asm_add has already
            // been rejected by LoadedRunDefinition.Validate.
            Initialize();
        }

        /// <summary>
        /// Used by CopyBeforeInfoSet. The lists are shared with the source, but Initialize builds a
        /// fresh AssumptionAdditional, and InputInforceCount starts at zero, so each copy needs its
        /// own SetInfo.
        /// </summary>
        private RunDefinition(RunDefinition rd)
        {
            Name = rd.Name;
            ModelName = rd.ModelName;
            Calculation = rd.Calculation;
            InforceFile = rd.InforceFile;
            InforceSheet = rd.InforceSheet;
            Assumption = rd.Assumption;
            Output = rd.Output;

            _inforceStart = rd._inforceStart;
            _inforceLast = rd._inforceLast;
            ScenarioStart = rd.ScenarioStart;
            ScenarioLast = rd.ScenarioLast;
            ShockStart = rd.ShockStart;
            ShockLast = rd.ShockLast;

            _assumptionAdditional = rd._assumptionAdditional;

            Calculation2 = rd.Calculation2;
            Output2 = rd.Output2;
            ScenarioStart2 = rd.ScenarioStart2;
            ScenarioLast2 = rd.ScenarioLast2;
            ShockStart2 = rd.ShockStart2;
            ShockLast2 = rd.ShockLast2;

            Skip = rd.Skip;

            Initialize();
        }

        public RunDefinition CopyBeforeInfoSet()
        {
            return new RunDefinition(this);
        }

        /// <summary>
        /// Each pair becomes name to a one-element array, e.g. ("rate", "0.02") gives "rate" to
        /// ["0.02"], so a GetValue1D lookup of an added name returns an array of length one;
        /// Dictionary.Add throws on a repeated name.
        /// </summary>
        private void Initialize()
        {
            Dictionary<string, string[]> dicAdd = new Dictionary<string, string[]>();

            foreach (var item in _assumptionAdditional)
            {
                dicAdd.Add(item.Item1, new[] { item.Item2 });
            }

            AssumptionAdditional = dicAdd;
        }

        #endregion

        // ランの追加情報によって調整されたランの情報を取得する
        public void SetInfo(int inputInforceCount)
        {
            // InforceLast and InforceCount read this value, so SetInfo has to come before them and
            // before ValidateWithInfo.
            InputInforceCount = inputInforceCount;
        }

        // ランの追加情報を用いて整合性の確認を行う
        public void ValidateWithInfo()
        {
            List<string> errors = new List<string>();

            // インフォースケース数が正しいか
            if (InforceCount <= 0)
            {
                // Absent bounds print as empty text, so the message shows which bounds the row
                // set.
                string inforceStart = _inforceStart == null ? string.Empty : _inforceStart.ToString();
                string inforceLast = _inforceLast == null ? string.Empty : _inforceLast.ToString();

                errors.Add($"ランの対象となるインフォースがありません (インフォース件数:{InputInforceCount} - inf_st:{inforceStart} inf_la:{inforceLast})");
            }

            if (errors.Count > 0)
            {
                throw ErrorBuilder.ErrorRunDefinitionWithInfoValidation(errors);
            }
        }

        //----------------------------------------

        #region メンバ変数

        // load された値
        public string Name;
        public string ModelName;
        public string Calculation;
        public string InforceFile;
        public string InforceSheet;
        public List<string> Assumption;
        public List<string> Output;

        private readonly int? _inforceStart;
        private readonly int? _inforceLast;
        public int ScenarioStart;
        public int ScenarioLast;
        public int ShockStart;
        public int ShockLast;
        private readonly List<Tuple<string, string>> _assumptionAdditional;

        public string Calculation2;
        public List<string> Output2;
        public int ScenarioStart2;
        public int ScenarioLast2;
        public int ShockStart2;
        public int ShockLast2;

        public bool Skip;

        // init された値
        public Dictionary<string, string[]> AssumptionAdditional;

        // set された値
        public int InputInforceCount;

        #endregion

        #region プロパティ

        /// <summary>
        /// With 10 records and no bounds the range is 0..9 (count 10); inf_st 3 alone gives 3..9
        /// (count 7); with 0 records and no bounds, last is -1 and the count is 0, which
        /// ValidateWithInfo rejects.
        /// </summary>
        public int InforceStart => _inforceStart ?? 0;
        public int InforceLast => _inforceLast ?? InputInforceCount - 1;
        public int InforceCount => InforceLast - InforceStart + 1;
        public int ScenarioCount => ScenarioLast - ScenarioStart + 1;
        public int ShockCount => ShockLast - ShockStart + 1;
        /// <summary>
        /// With no second calculation the -1 sentinels give -1 - (-1) + 1 = 1, so test HasSecondRun
        /// before using these counts.
        /// </summary>
        public int ScenarioCount2 => ScenarioLast2 - ScenarioStart2 + 1;
        public int ShockCount2 => ShockLast2 - ShockStart2 + 1;

        // 1st Runは必ず行われる
        public bool HasFirstRun => true;

        // 2回目のRunの有無
        public bool HasSecondRun => !string.IsNullOrEmpty(Calculation2);

        #endregion
    }
}
