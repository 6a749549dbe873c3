/*
 * Calculates every inforce of one run. It prepares an indexed result list, then calls
 * CalculateInforceAndSet for each inforce ID, either in a loop or through Parallel.ForEach capped
 * at the configured thread count. For each inforce, the first-pass RunnerCalculationSingle runs
 * first, and its ResultProcessed is handed to the second pass as its factor. Each result is stored
 * at infID minus InforceStart, so the list stays in ID order whatever order the threads finish in.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;
using DelverLoader;

namespace Delver
{
	//ある成績表について計算をする
	class RunnerCalculation
	{
		readonly int _runID;
		readonly RunInfo _runInfo;
		readonly RunSettings _runSettings;
		readonly RunDefinition _runDefinition;
		readonly ICalculationSelector _selector;
		readonly List<OutputDefinition> _outputSettings1;
		readonly List<OutputDefinition> _outputSettings2;
		readonly InforceList _inforceList;
		readonly Assumptions _asm;

		//計算結果
		List<InforceResult> _outputResults;

		//マルチスレッドの時に結果をInforce順で、スレッドセーフに格納
		readonly object _thisLock = new object();

		/// <summary>コンストラクタ</summary>
		/// <param name="runID">ランID</param>
		/// <param name="runInfo">各ランの格納先</param>
		/// <param name="runSettings">このランの情報</param>
		/// <param name="runDefinition">このランの定義</param>
		/// <param name="selector">次計算のリフレクション格納先</param>
		/// <param name="outputSettings1">最初の成績表</param>
		/// <param name="outputSettings2">２番目の成績表</param>
		/// <param name="inforceList">推計リスト</param>
		/// <param name="asm">前提条件リスト</param>
		public RunnerCalculation(
			int runID, 
			RunInfo runInfo, 
			RunSettings runSettings, 
			RunDefinition runDefinition, 
			ICalculationSelector selector, 
			List<OutputDefinition> outputSettings1, 
			List<OutputDefinition> outputSettings2, 
			InforceList inforceList, 
			Assumptions asm
			)
		{
				_runID = runID;
				_runInfo = runInfo;
				_runSettings = runSettings;
				_runDefinition = runDefinition;
				_selector = selector;
				_outputSettings1 = outputSettings1;
				_outputSettings2 = outputSettings2;
				_inforceList = inforceList;
				_asm = asm;
		}

		/// <summary>計算をして結果リストを返す</summary>
		/// <returns>推計結果リスト</returns>
		public List<InforceResult> Calculate()
		{
			Util.ConsoleWriteLineWithTime("ランを開始しました");
			// The indexed writes below need this list to already hold InforceCount entries.
			_outputResults = Util.CreateList<InforceResult>(_runDefinition.InforceCount, null);

			//プロセッサ数
			var isMultiThread = _runSettings.MultiThread;
			int cores = Environment.ProcessorCount;
			int threads = _runSettings.ParallelThreads(cores);
			int infStart = _runDefinition.InforceStart;
			int infLast = _runDefinition.InforceLast;
			int infCount = _runDefinition.InforceCount;

			//計算実行
			if (isMultiThread)
			{
				//マルチスレッド
				var op = new ParallelOptions()
				{
					MaxDegreeOfParallelism = threads,
				};
				// Range produces infCount IDs from infStart. For example, start 10 and count 3
				// give 10, 11 and 12. Each ID runs CalculateInforceAndSet on a worker thread.
				Parallel.ForEach(Enumerable.Range(infStart, infCount), op, CalculateInforceAndSet);
			}
			else
			{
				//シングルスレッド
				for (int infID = infStart; infID <= infLast; infID++)
				{
					CalculateInforceAndSet(infID);
				}
			}
			Util.ConsoleWriteLineWithTime("ランを終了しました");
			return _outputResults;
		}

		/// <summary>推計IDに対して、推計結果を計算して格納する</summary>
		/// <param name="infID">推計ID</param>
		private void CalculateInforceAndSet(int infID)
		{
			var inforceResult = CalculateInforce(infID);
			var inforceIndex = infID - _runDefinition.InforceStart;
			//10回に一回程度の頻度で出力する
			var timeInterval = 10; //Consoleへの出力する頻度の設定
			// Logs on IDs divisible by 10, not on every tenth completion. For example, IDs 1 to 25
			// log 10 and 20.
			if (infID % timeInterval == 0)
			{
				Util.ConsoleWriteLineWithTime(string.Format("InforceID:{0} の計算が終了しました", infID));
			}
			// Parallel workers share _outputResults, so writes to it are serialized by the lock.
			lock (_thisLock)
			{
				_outputResults[inforceIndex] = inforceResult;
			}
		}

		/// <summary>一つの推計について、推計にかかる処理</summary>
		/// <param name="infID">推計ID</param>
		/// <returns>一つの推計の結果</returns>
		private InforceResult CalculateInforce(int infID)
		{
			//単体計算エンジンのランクラス
			var c1 = new RunnerCalculationSingle(
				hasRun: _runDefinition.HasFirstRun,
				isFirstRun: true,
				runID: _runID,
				infID: infID,
				scenarioStart: _runDefinition.ScenarioStart,
				scenarioLast: _runDefinition.ScenarioLast,
				shockStart: _runDefinition.ShockStart,
				shockLast: _runDefinition.ShockLast,
				modelRawName: _runDefinition.ModelName,
				calculationName: _runDefinition.Calculation,
				selector: _selector,
				inforceList: _inforceList,
				asm: _asm,
				factor: null,
				outputSettings: _outputSettings1,
				runSettings: _runSettings
				);
			// The first pass must finish before the second pass because its result becomes the
			// second pass's factor. When HasFirstRun is false, this is null.
			var c1Result = c1.Run();

			//factorには最初のランの結果を渡す
			var c2 = new RunnerCalculationSingle(
				hasRun: _runDefinition.HasSecondRun,
				isFirstRun: false,
				runID: _runID,
				infID: infID,
				scenarioStart: _runDefinition.ScenarioStart2,
				scenarioLast: _runDefinition.ScenarioLast2,
				shockStart: _runDefinition.ShockStart2,
				shockLast: _runDefinition.ShockLast2,
				modelRawName: _runDefinition.ModelName,
				calculationName: _runDefinition.Calculation2,
				selector: _selector,
				inforceList: _inforceList,
				asm: _asm,
				factor: c1Result,
				outputSettings: _outputSettings2,
				runSettings: _runSettings
				);
			var c2Result = c2.Run();

			return new InforceResult()
			{
				FirstResult = c1Result,
				SecondResult = c2Result,
			};
		}


	}
}
