/*
 * Runs one pass, first or second, of the calculation for a single inforce. Run returns null when
 * the pass is disabled. Otherwise it builds one ResultAggregated grid per output definition and
 * gets the calculation object from the selector. It initializes that object once with the inforce,
 * the assumptions and the factor, then loops over scenarios and, inside each scenario, over
 * shocks. For each pair it picks a run entry point based on which IDs changed since the previous
 * pair, then stores X__Result for every output definition. Any exception is rethrown as
 * DelverRunnerException with location details.
 */
using System;
using System.Text;
using System.Collections.Generic;
using DelverLoader;

namespace Delver
{
	/// <summary>各次計算のラン結果</summary>
	class RunnerCalculationSingle
	{
		//もし、スキップされていたらfalse
		readonly bool _hasRun;
		//ログとラン結果に必要
		readonly bool _isFirstRun;

		//ログに必要
		readonly int _runID;
		readonly int _infID;
		//シナリオ・ショックのループ
		readonly int _scenarioStart;
		readonly int _scenarioLast;
		readonly int _shockStart;
		readonly int _shockLast;
		
		readonly string _modelRawName;
		readonly string _calculationName;

		readonly ICalculationSelector _selector;
		readonly InforceList _inforceList;
		readonly Assumptions _asm;
		readonly ResultProcessed _factor;

		//結果を格納
		readonly List<OutputDefinition> _outputSettings;
		readonly RunSettings _runSettings;

		/// <summary>コンストラクタ</summary>
		/// <param name="hasRun">ランが必要であればtrue</param>
		/// <param name="isFirstRun">最初のランであればtrue</param>
		/// <param name="runID">ランID</param>
		/// <param name="infID">推計ID</param>
		/// <param name="scenarioStart">始まりのシナリオID</param>
		/// <param name="scenarioLast">最後のシナリオID</param>
		/// <param name="shockStart">始まりのショックID</param>
		/// <param name="shockLast">最後のショックID</param>
		/// <param name="modelRawName">モデル名</param>
		/// <param name="calculationName">次計算名</param>
		/// <param name="selector">次計算のリフレクション格納先</param>
		/// <param name="inforceList">推計リスト</param>
		/// <param name="asm">前提条件</param>
		/// <param name="factor">ファクターの結果</param>
		/// <param name="outputSettings">アウトプット設定</param>
		/// <param name="runSettings">ランの設定</param>
		public RunnerCalculationSingle(
			bool hasRun,
			bool isFirstRun,
			int runID, 
			int infID, 
			int scenarioStart,
			int scenarioLast,
			int shockStart,
			int shockLast,
			string modelRawName, 
			string calculationName, 
			ICalculationSelector selector, 
			InforceList inforceList, 
			Assumptions asm, 
			ResultProcessed factor, 
			List<OutputDefinition> outputSettings, 
			RunSettings runSettings
			)
		{
			_hasRun = hasRun;

			_isFirstRun = isFirstRun;

			_runID = runID;
			_infID = infID;
			_scenarioStart = scenarioStart;
			_scenarioLast = scenarioLast;
			_shockStart = shockStart;
			_shockLast = shockLast;
			_modelRawName = modelRawName;
			_calculationName = calculationName;

			_selector = selector;
			_inforceList = inforceList;
			_asm = asm;
			_factor = factor;

			_outputSettings = outputSettings;
			_runSettings = runSettings;
		}

		/// <summary>ランを行い、ResultProccessedクラスを作る</summary>
		/// <returns>ResultProccessedのインスタンス</returns>
		public ResultProcessed Run()
		{
			if (!_hasRun)
			{
				return null;
			}
			// The grids are built in _outputSettings order, which Create relies on to pair them by
			// index.
			return ResultProcessed.Create(RunResultAggregated(), _outputSettings);
		}

		/// <summary>アグリゲーションされた形のランを行う</summary>
		/// <returns>アグリゲーションされた形のラン結果</returns>
		private List<ResultAggregated> RunResultAggregated()
		{
			//結果格納領域の初期化

			//出力Settingのリストを作る
			var inforceResults = new List<ResultAggregated>();
			for (int i = 0; i < _outputSettings.Count; i++)
			{
				// Every output definition gets its own grid over the same scenario and shock
				// ranges.
				var inforceResult = ResultAggregated.CreateInitialized(_infID, _scenarioStart, _scenarioLast, _shockStart, _shockLast);
				inforceResults.Add(inforceResult);
			}

			//ランの開始
			var c = _selector.GetCalculation(_modelRawName, _calculationName);
			// Called once per pass. The per-pair state is set later through X__Initialize_ID.
			c.X__Initialize(_inforceList.GetInforce(_infID), _asm, _factor);
			// Both values stay null until the first pair completes, which forces a full X__Run.
			int? prevScenarioID = null;
			int? prevShockID = null;
			for (int scID = _scenarioStart; scID <= _scenarioLast; scID++)
			{
				for (int shID = _shockStart; shID <= _shockLast; shID++)
				{
					try
					{
						// シナリオ、ショックのインデックス
						c.X__Initialize_ID(_infID, scID, shID);

						// 前回と比べて、変わったシナリオ、ショックに応じたランを行う
						if (c.Skip())
						{
							// Skip takes precedence over every other branch, and the results are
							// still stored for a skipped pair.
							c.X__VoidRun();
						}
						else if (!prevScenarioID.HasValue || _runSettings.Redundancy)
						{
							//最初のRun
							c.X__Run();
						}
						else if(scID != prevScenarioID && shID == prevShockID)
						{
							// With shocks in the inner loop, this branch is reached only when the
							// shock range holds one ID. For scenarios 1–2 and shocks 0–1, the
							// order is: (1,0) full run, (1,1) ShockRun, (2,0) ScenarioShockRun,
							// (2,1) ShockRun. Setting Redundancy forces a full run for every pair.
							c.X__ScenarioRun();
						}
						else if(scID == prevScenarioID && shID != prevShockID)
						{
							c.X__ShockRun();
						}
						else if(scID != prevScenarioID && shID != prevShockID)
						{
							c.X__ScenarioShockRun();
						}
						else
						{
							throw new InvalidOperationException("想定外のシナリオ・ショックによるラン");
						}

						//アウトプット定義ごとに結果を格納する
						for (int i = 0; i < _outputSettings.Count; i++)
						{
							var os = _outputSettings[i];
							// Each output definition receives its own Result from the calculation
							// object for this pair.
							var sr = c.X__Result(_infID, scID, shID, os);
							inforceResults[i].SetResult(sr, scID, shID);
						}
						// Updated only after the pair's results are stored, so the next pair is
						// compared against the last completed one.
						prevScenarioID = scID;
						prevShockID = shID;
					}
					catch (Exception ex)
					{
						var sb = new StringBuilder();
						sb.AppendLine("ラン中にエラーが発生しました");
						var firstSecondRun = _isFirstRun ? string.Empty : "(Second)";
						// The "(Second)" tag appears only for the second pass. Progress is read
						// from the calculation object at the moment of failure.
						sb.AppendLine(string.Format("(RunID:{0}{1} ScenarioID:{2} ShockID:{3} InforceID:{4} Progress:{5})", _runID, firstSecondRun, scID, shID, _infID, c.Progress));
						sb.AppendLine(ex.Message);
						// The original exception is kept as the inner exception.
						throw new DelverRunnerException(sb.ToString(), ex);
					}
				}
			}

			return inforceResults;
		}

	}
}
