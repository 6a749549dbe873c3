/*
 * Drives a whole run from files. Run first sets up global state from run_info.xml, then loads the
 * shared settings, run definitions and output definitions from the run file. It then executes one
 * Runner per definition, in order, and times the load phase and the run phase. The private fields
 * are filled by these steps and stay null until Run reaches them.
 */
using System;
using System.Collections.Generic;
using DelverLoader;

namespace Delver {
    /// <summary>
    /// ファイルからランを実行するクラス
    /// </summary>
    public class RunnerAll {
        /// <summary>
        /// モジュール（計算エンジン）を選択するインターフェース
        /// </summary>
        readonly ICalculationSelector _selector;

        RunInfo _runInfo;
        RunSettings _runSettings;
        List<RunDefinition> _runDefinitions;
        Dictionary<string, OutputDefinition> _outputDefinitionDict;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="selector">
        /// モジュール（計算エンジン）を選択するインターフェース
        /// </param>
        public RunnerAll(ICalculationSelector selector) {
            _selector = selector;
        }

        /// <summary>
        /// ランを実行します。
        /// </summary>
        public void Run() {
            var timer = new Timer();
            timer.Start();

            // Must come first, because it sets Delver.Global, which the timestamped log lines and
            // run-directory paths read.
            this.Initialize();

            Util.ConsoleWriteLineWithTime("ランを開始しました");

            Util.ConsoleWriteLineWithTime("ランの共通設定の読み込みを開始しました");
            this.LoadDataAndSettingsCommon();
            Util.ConsoleWriteLineWithTime("ランの共通設定の読み込みを終了しました");

            timer.Split("共通データ読込");

            for (int i = 0; i < _runDefinitions.Count; i++) {
                var runDefinition = _runDefinitions[i];

                // Each Runner receives its zero-based position plus the shared settings, output
                // definitions and selector; runs execute one after another, and an exception from
                // one ends the loop.
                var runner = new Runner(i, _runInfo, _runSettings, runDefinition, _outputDefinitionDict, _selector);

                runner.Run();
            }

            timer.Split("ラン");

            Util.ConsoleWriteLineWithTime(timer.Render());

            Util.ConsoleWriteLineWithTime("ランを終了しました");
        }

        /// <summary>
        /// 初期化を行います。
        /// </summary>
        void Initialize() {
            DelverLoader.Global.Initialize();

            _runInfo = LoaderRunInfo.Load(Util.RunInfoPath);
            // Copies the loaded run directory and CI flag into Delver.Global after the loader's
            // own global setup.
            Delver.Global.Initialize(_runInfo.RunDirectory, _runInfo.IsCI);
        }

        /// <summary>
        /// 共通データ・オプションを読み込みます。
        /// </summary>
        void LoadDataAndSettingsCommon() {
            _runSettings = LoaderRunSettings.Load(_runInfo.RunFilePath, _runInfo.RunSettingsSheetName);

            _runDefinitions = LoaderRunDefinition.Load(_runInfo.RunFilePath, _runInfo.RunFileSheetName);
            _outputDefinitionDict = LoaderOutputDefinition.Load(_runInfo.RunFilePath, _runInfo.RunOutputSheetName);
        }
    }
}
