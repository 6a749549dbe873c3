/*
 * Describes which part of a run's results one output covers: optional inforce, scenario and shock
 * bounds from the output sheet, clipped to the ranges of the run being computed. CreateDict builds
 * one per named loaded definition; a caller copies one with CopyBeforeInfoSet, calls SetInfo with
 * the run definition and whether it is the first or second calculation, and only then reads the
 * ranges. The range properties clip each bound to the run's range, the ResultIndex properties turn
 * them into offsets from the run's first case, and IsInOutput tests a single case against the
 * clipped ranges.
 */
using System;
using System.Collections.Generic;
using System.Linq;



namespace DelverLoader
{
    public class OutputDefinition
    {
        #region 静的メソッド

        /// <summary>
        /// Keys are carried over unchanged; each value gets its own OutputDefinition whose Run
        /// fields are still zero.
        /// </summary>
        public static Dictionary<string, OutputDefinition> CreateDict(Dictionary<string, LoadedOutputDefinition> odDict)
        {
            var odInfoDict = new Dictionary<string, OutputDefinition>();

            foreach (var item in odDict)
            {
                odInfoDict.Add(item.Key, new OutputDefinition(item.Value));
            }

            return odInfoDict;
        }

        #endregion

        #region コンストラクタ

        /// <summary>
        /// The bounds stay nullable: null means no limit beyond the run's own range.
        /// </summary>
        public OutputDefinition(LoadedOutputDefinition od)
        {
            Name = od.Name;
            ModuleName = od.ModuleName;
            Pivot = od.Pivot;
            AverageScenarios = od.AverageScenarios;

            _scenarioStart = od.ScenarioStart;
            _scenarioLast = od.ScenarioLast;
            _inforceStart = od.InforceStart;
            _inforceLast = od.InforceLast;
            _shockStart = od.ShockStart;
            _shockLast = od.ShockLast;
        }

        /// <summary>
        /// Copies the labels and the output's own bounds but not the Run fields, which start at
        /// zero, so the copy needs its own SetInfo.
        /// </summary>
        private OutputDefinition(OutputDefinition od)
        {
            Name = od.Name;
            ModuleName = od.ModuleName;
            Pivot = od.Pivot;
            AverageScenarios = od.AverageScenarios;

            _scenarioStart = od._scenarioStart;
            _scenarioLast = od._scenarioLast;
            _inforceStart = od._inforceStart;
            _inforceLast = od._inforceLast;
            _shockStart = od._shockStart;
            _shockLast = od._shockLast;
        }

        /// <summary>
        /// Gives each run a separate object, so one run's SetInfo does not change the ranges
        /// another run reads.
        /// </summary>
        public OutputDefinition CopyBeforeInfoSet()
        {
            return new OutputDefinition(this);
        }

        #endregion

        /// <summary>
        /// The inforce range is the same for both calculations; only the scenario and shock ranges
        /// switch to the second-calculation fields when isFirstRun is false.
        /// </summary>
        public void SetInfo(RunDefinition runDefinition, bool isFirstRun)
        {
            if (isFirstRun)
            {
                RunInforceStart = runDefinition.InforceStart;
                RunInforceLast = runDefinition.InforceLast;
                RunScenariosStart = runDefinition.ScenarioStart;
                RunScenariosLast = runDefinition.ScenarioLast;
                RunShocksStart = runDefinition.ShockStart;
                RunShocksLast = runDefinition.ShockLast;
            }
            else
            {
                RunInforceStart = runDefinition.InforceStart;
                RunInforceLast = runDefinition.InforceLast;
                RunScenariosStart = runDefinition.ScenarioStart2;
                RunScenariosLast = runDefinition.ScenarioLast2;
                RunShocksStart = runDefinition.ShockStart2;
                RunShocksLast = runDefinition.ShockLast2;
            }
        }

        // 該当ケースの結果を出力対象にするか判定
        public bool IsInOutput(int inforceID, int scenarioID, int shockID)
        {
            // Bounds are inclusive, e.g. with clipped scenarios 10..99, scenarioID 99 is in and
            // 100 is out.
            if (inforceID < InforceStart || inforceID > InforceLast)
            {
                return false;
            }

            if (scenarioID < ScenarioStart || scenarioID > ScenarioLast)
            {
                return false;
            }

            if (shockID < ShockStart || shockID > ShockLast)
            {
                return false;
            }

            return true;
        }

        public void ValidateWithInfo()
        {
            List<string> errors = new List<string>();

            if (errors.Count > 0)
            {
                throw new InvalidOperationException("出力定義とランの情報が整合しなかった");
            }
        }

        //----------------------------------------

        #region メンバ変数

        public string Name;
        public string ModuleName;
        public string Pivot;
        public bool AverageScenarios;

        /// <summary>
        /// Bounds from the output definition itself; null means the run's bound is used unchanged.
        /// </summary>
        private readonly int? _scenarioStart;
        private readonly int? _scenarioLast;
        private readonly int? _inforceStart;
        private readonly int? _inforceLast;
        private readonly int? _shockStart;
        private readonly int? _shockLast;

        // run情報に合わせて調整する前の値
        public int RunInforceStart;
        public int RunInforceLast;
        public int RunScenariosStart;
        public int RunScenariosLast;
        public int RunShocksStart;
        public int RunShocksLast;

        #endregion

        #region プロパティ

        /// <summary>
        /// Start bounds use Math.Max and last bounds use Math.Min, so an output can only narrow the
        /// run's range; e.g. run scenarios 0..99 with output scenarios 10..200 give 10..99.
        /// </summary>
        public int InforceStart
        {
            get
            {
                if (_inforceStart == null)
                {
                    return RunInforceStart;
                }
                else
                {
                    return Math.Max(_inforceStart.Value, RunInforceStart);
                }
            }
        }

        public int InforceLast
        {
            get
            {
                if (_inforceLast == null)
                {
                    return RunInforceLast;
                }
                else
                {
                    return Math.Min(_inforceLast.Value, RunInforceLast);
                }
            }
        }

        public int ScenarioStart
        {
            get
            {
                if (_scenarioStart == null)
                {
                    return RunScenariosStart;
                }
                else
                {
                    return Math.Max(_scenarioStart.Value, RunScenariosStart);
                }
            }
        }

        public int ScenarioLast
        {
            get
            {
                if (_scenarioLast == null)
                {
                    return RunScenariosLast;
                }
                else
                {
                    return Math.Min(_scenarioLast.Value, RunScenariosLast);
                }
            }
        }

        public int ShockStart
        {
            get
            {
                if (_shockStart == null)
                {
                    return RunShocksStart;
                }
                else
                {
                    return Math.Max(_shockStart.Value, RunShocksStart);
                }
            }
        }

        public int ShockLast
        {
            get
            {
                if (_shockLast == null)
                {
                    return RunShocksLast;
                }
                else
                {
                    return Math.Min(_shockLast.Value, RunShocksLast);
                }
            }
        }

        /// <summary>
        /// Offsets from the run's first case, e.g. a run inforce start of 5 and an InforceStart of
        /// 8 give index 3.
        /// </summary>
        public int InforceStartResultIndex => InforceStart - RunInforceStart;
        public int InforceLastResultIndex => InforceLast - RunInforceStart;
        public int ScenarioStartResultIndex => ScenarioStart - RunScenariosStart;
        public int ScenarioLastResultIndex => ScenarioLast - RunScenariosStart;
        public int ShockStartResultIndex => ShockStart - RunShocksStart;
        public int ShockLastResultIndex => ShockLast - RunShocksStart;

        /// <summary>
        /// Inclusive counts; when the output range and the run range do not overlap, e.g. output
        /// scenarios 150..200 against a run of 0..99, start 150 and last 99 give a count of -50.
        /// </summary>
        public int InforceCount => InforceLastResultIndex - InforceStartResultIndex + 1;
        public int ScenarioCount => ScenarioLastResultIndex - ScenarioStartResultIndex + 1;
        public int ShockCount => ShockLastResultIndex - ShockStartResultIndex + 1;

        #endregion
    }
}
