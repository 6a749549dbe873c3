/*
 * Runs one run. Run returns early when the run ID is not targeted or the definition is marked
 * Skip. Otherwise it calls LoadDataAndSettings, Calculate and Output in that order, timing each
 * step. Each step reads fields filled by the one before it: inforce list, assumptions, prepared
 * run and output definitions, then per-inforce results. Output writes an inforce file and one file
 * per output definition for the first and second passes.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.IO;
using DelverLoader;

namespace Delver
{
	/// <summary>ランを一つ行う</summary>
	class Runner
	{
		readonly int _runID;
		readonly RunInfo _runInfo;
		readonly RunSettings _runSettings;

		RunDefinition _runDefinition;
		Dictionary<string, OutputDefinition> _outputDefinitionDict;
		readonly ICalculationSelector _selector;

		//書き出しに必要
		List<OutputDefinition> _outputSettings1;
		List<OutputDefinition> _outputSettings2;

		InforceList _inforceList;
		Assumptions _asm;

		List<InforceResult> _outputResults;


		// 計算のコンストラクタ
		/// <summary>コンストラクタ</summary>
		/// <param name="runID">ランID</param>
		/// <param name="runInfo">各ランの格納先</param>
		/// <param name="runSettings">このランの情報</param>
		/// <param name="runDefinition">このランの定義</param>
		/// <param name="outputDefinitionDict">アウトプット定義</param>
		/// <param name="selector">次計算のリフレクション格納先</param>
		public Runner(
			int runID,
			RunInfo runInfo,
			RunSettings runSettings,
			RunDefinition runDefinition,
			Dictionary<string, OutputDefinition> outputDefinitionDict,
			ICalculationSelector selector
			)
		{
			_runID = runID;
			_runInfo = runInfo;
			_runSettings = runSettings;

			_runDefinition = runDefinition;
			_outputDefinitionDict = outputDefinitionDict;
			_selector = selector;
		}

		#region API
		/// <summary>書式に従ったログ出力＋計算を行って、出力最終計算以前の時点で、エラーがあれば例外</summary>
		public void Run()
		{
			//ラン対象でなければ、何もしない
			if (!UtilRunID.IsTargetRun(_runID, _runInfo.RunID))
			{
				return;
			}

			//スキップ指定であれば、ログを出して、計算を行わない
			if (_runDefinition.Skip)
			{
				// A skipped run logs and returns before any data is loaded.
				Util.ConsoleWriteLineWithTime(string.Format("----- ラン(RunID:{0} - {1})をスキップしました -----", _runID, _runDefinition.Name));
				return;
			}

			// ログの出力
			Util.ConsoleWriteLineWithTime(string.Format("----- ラン(RunID:{0} - {1})を開始しました -----", _runID, _runDefinition.Name));

			//工程別の時間計算
			var timer = new Timer();
			timer.Start();

			Util.ConsoleWriteLineWithTime("データの読み込みを開始しました");
			// Must come before Calculate, which reads _inforceList, _asm and both output setting
			// lists.
			LoadDataAndSettings();
			Util.ConsoleWriteLineWithTime("データの読み込みを終了しました");

			timer.Split("データ読込");

			// ランの実行
			Calculate();

			timer.Split("ラン");

			// 出力
			Util.ConsoleWriteLineWithTime("出力を開始しました");
			Output();

			timer.Split("出力");
			Util.ConsoleWriteLineWithTime("出力を終了しました");

			Util.ConsoleWriteLineWithTime(timer.Render());
			// ログの出力
			Util.ConsoleWriteLineWithTime(string.Format("----- ラン(RunID:{0} - {1})を終了しました -----", _runID, _runDefinition.Name));
		}

		/// <summary>ファイルまわりの操作を行う</summary>
		public void LoadDataAndSettings()
		{
			// 推計データの読み込み
			var inforceDataFilePath = Util.InforcePath(_runDefinition.InforceFile);
			var inforceDataSheet = _runDefinition.InforceSheet;
			var ls = LoaderInforce.Load(inforceDataFilePath, inforceDataSheet);
			_inforceList = new InforceList(ls);

			// 前提条件の読み込み
			var asmData = LoaderAssumption.Load(Util.AsmPaths(_runDefinition.Assumption));
			_asm = new Assumptions(asmData);
			_asm.SetAdditional(_runDefinition.AssumptionAdditional);

			// ランの情報、成績表の情報の引き渡し
			_runDefinition = _runDefinition.CopyBeforeInfoSet();
			// SetInfo and ValidateWithInfo run on the object returned by CopyBeforeInfoSet, using
			// the number of loaded inforces.
			_runDefinition.SetInfo(_inforceList.Count());
			_runDefinition.ValidateWithInfo();

			// Returns null when that pass is not configured. Otherwise each name in Output or
			// Output2 is looked up in _outputDefinitionDict, where an unknown name throws
			// KeyNotFoundException. Each resulting definition is then filled with the run
			// definition and the pass flag, and validated.
			List<OutputDefinition> CreateOutputSettingList(bool isFirst)
			{
				//CreateOutputSetting
				if (isFirst && !_runDefinition.HasFirstRun)
				{
					return null;
				}
				if (!isFirst && !_runDefinition.HasSecondRun)
				{
					return null;
				}
				var outputSettings = (isFirst ? _runDefinition.Output : _runDefinition.Output2)
					.Select(o => _outputDefinitionDict[o].CopyBeforeInfoSet()).ToList();
				foreach (var os in outputSettings)
				{
					os.SetInfo(_runDefinition, isFirst);
					os.ValidateWithInfo();
				}
				return outputSettings;
			}

			// Depends on the run definition already having its info set, because HasFirstRun and
			// HasSecondRun are read here.
			_outputSettings1 = CreateOutputSettingList(true);
			_outputSettings2 = CreateOutputSettingList(false);
		}

		/// <summary>RunnerCalculationを使って計算する</summary>
		private void Calculate()
		{
			var rc = new RunnerCalculation(
				_runID, _runInfo, _runSettings, _runDefinition, _selector, _outputSettings1, _outputSettings2, _inforceList, _asm
			);
			// Holds one InforceResult per inforce, in inforce ID order.
			_outputResults = rc.Calculate();
		}

		/// <summary>ファイル周りの操作を行う</summary>
		public void Output()
		{
			//　推計データの出力
			if (!Directory.Exists(Util.ResultDir))
			{
				Directory.CreateDirectory(Util.ResultDir);
			}

			//推計出力の名称
			var runName = _runDefinition.Name;
			var outputName = "inforce";
			// For example, a run named "base" writes "base-inforce.txt".
			var inforceOutputFile = string.Format("{0}-{1}.txt", runName, outputName);
			ResultManager.WriteInforces(_inforceList, inforceOutputFile);

			//成績表の出力
			if (_runDefinition.HasFirstRun)
			{
				// Guarded by HasFirstRun, the same flag that decided whether _outputSettings1 was
				// built.
				var outputResults = _outputResults.Select(r => r.FirstResult).ToList();
				OutputFactor(outputResults, _outputSettings1);
			}
			if (_runDefinition.HasSecondRun)
			{
				var outputResults = _outputResults.Select(r => r.SecondResult).ToList();
				OutputFactor(outputResults, _outputSettings2);
			}
		}

		//結果の出力
		private void OutputFactor(List<ResultProcessed> outputResults, List<OutputDefinition> outputSettings)
		{
			//結果の出力
			for (int i = 0; i < outputSettings.Count; i++)
			{
				// Index i selects both the output definition and the matching result list inside
				// each ResultProcessed. This works because Create built those lists in the same
				// order as the settings.
				var runName = _runDefinition.Name; var outputName = outputSettings[i].Name;
				var outputFile = string.Format("{0}-{1}.txt", runName, outputName);
				var os = outputSettings[i];
				ResultManager.WriteResult(ResultProcessed.FlattenTargetResults(outputResults, i),os, outputFile);
			}
		}
		#endregion
	}
}
