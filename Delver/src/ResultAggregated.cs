/*
 * Collects, for one inforce ID, the Result of every scenario and shock pair in a two-dimensional
 * grid. The grid is indexed by each ID's offset from its start ID. CreateInitialized sizes the
 * grid from inclusive ID ranges, and SetResult fills cells by ID. ProcessResult then turns the
 * grid into a list for one OutputDefinition. It either copies every cell in the output's index
 * range, or builds one scenario-averaged Result per shock through AverageScenarios,
 * AverageRecords, AverageRecord and Record.RecordAvg.
 */
using System.Collections.Generic;
using DelverLoader;

namespace Delver
{
	/// <summary>集約したResultクラス</summary>
	public class ResultAggregated
	{
		//Result[scenarioID,shockID]
		private Result[,] _results;
		/// <summary>推計ID</summary>
		public int InforceID;
		/// <summary>始まりのシナリオID</summary>
		public int ScenarioStart;
		/// <summary>最後のシナリオID</summary>
		public int ScenarioLast;
		/// <summary>シナリオの数</summary>
		public int ScenarioCount;
		/// <summary>始まりのショックID</summary>
		public int ShockStart;
		/// <summary>最後のショックID</summary>
		public int ShockLast;
		/// <summary>ショックの数</summary>
		public int ShockCount;

		/// <summary>コンストラクタ</summary>
		/// <param name="inforceID">推計ID</param>
		/// <param name="scenarioStart">始まりのシナリオID</param>
		/// <param name="scenarioLast">最後のシナリオID</param>
		/// <param name="shockStart">始まりのショックID</param>
		/// <param name="shockLast">最後のショックID</param>
		/// <returns>初期化された結果</returns>
		public static ResultAggregated CreateInitialized(int inforceID, int scenarioStart, int scenarioLast, int shockStart, int shockLast)
		{
			ResultAggregated result = new ResultAggregated();
			// Ranges are inclusive: start 1 and last 3 give 3 scenarios.
			var scenarioCount = scenarioLast - scenarioStart + 1;
			var shockCount = shockLast - shockStart + 1;
			result.InforceID = inforceID;
			result.ScenarioStart = scenarioStart;
			result.ScenarioLast = scenarioLast;
			result.ScenarioCount = scenarioCount;
			result.ShockStart = shockStart;
			result.ShockLast = shockLast;
			result.ShockCount = shockCount;
			// Cells stay null until SetResult fills them.
			result._results = new Result[scenarioCount, shockCount];
			return result;
		}

		/// <summary>結果をセットする</summary>
		/// <param name="sr">Result値</param>
		/// <param name="scID">シナリオID</param>
		/// <param name="shID">ショックID</param>
		public void SetResult(Result sr, int scID, int shID)
		{
			// IDs become zero-based indices. For example, with ScenarioStart 5, scID 7 maps to row
			// 2. An ID outside the range throws IndexOutOfRangeException.
			int scIdx = scID - ScenarioStart;
			int shIdx = shID - ShockStart;
			_results[scIdx, shIdx] = sr;
		}

		/// <summary>結果の加工</summary>
		/// <param name="os">アウトプット結果の種類</param>
		/// <returns>加工された結果</returns>
		public List<Result> ProcessResult(OutputDefinition os)
		{
			//推計IDが、このアウトプット定義に含まれていなければ結果なし
			if (InforceID < os.InforceStart || InforceID > os.InforceLast)
			{
				// Returns an empty list, not null, so callers can always enumerate the result.
				return new List<Result>();
			}

			//平均化するか、まとめるかで、出力が異なる
			if (os.AverageScenarios)
			{
				return AverageScenarios(os);
			}
			else
			{
				return Flatten(os);
			}
		}

		/// <summary>結果の加工（平均化をしない）</summary>
		/// <param name="os">アウトプット結果の種類</param>
		/// <returns>加工された結果</returns>
		private List<Result> Flatten(OutputDefinition os)
		{
			var results = new List<Result>();
			// The output's result indices are used directly as grid indices, with inclusive
			// bounds. Scenario is the outer loop, so the order runs s0h0, s0h1, …, s1h0, and so
			// on.
			for (int si = os.ScenarioStartResultIndex; si <= os.ScenarioLastResultIndex; si++)
			{
				for (int hi = os.ShockStartResultIndex; hi <= os.ShockLastResultIndex; hi++)
				{
					results.Add(_results[si, hi]);
				}
			}
			return results;
		}

		/// <summary>結果の加工（平均化する）</summary>
		/// <param name="os">アウトプット結果の種類</param>
		/// <returns>加工された結果</returns>
		private List<Result> AverageScenarios(OutputDefinition os)
		{
			//変数の定義
			int shIdxStart = os.ShockStartResultIndex;
			int shIdxLast = os.ShockLastResultIndex;
			int scIdxStart = os.ScenarioStartResultIndex;
			int scIdxLast = os.ScenarioLastResultIndex;

			//平均化する
			var results = new List<Result>();
			for (int shIndex = shIdxStart; shIndex <= shIdxLast; shIndex++)
			{
				// When the output has no scenarios, this shock yields no Result, so the list can
				// be shorter than the shock range or empty.
				if (os.ScenarioCount > 0)
				{
					// ScenarioID -1 marks an averaged Result. The InforceID and ShockID are taken
					// from the first scenario's cell.
					var result = new Result()
					{
						ScenarioID = -1,
						InforceID =_results[scIdxStart, shIndex].InforceID,
						ShockID = _results[scIdxStart, shIndex].ShockID,
						Records = AverageRecords(scIdxStart, scIdxLast, shIndex),
					};
					results.Add(result);
				}
			}
			return results;
		}

		/// <summary>ある範囲のシナリオIDとある一つのショックを平均した結果を返す</summary>
		/// <param name="scIdxStart">始まりのシナリオID</param>
		/// <param name="scIdxLast">最後のシナリオID</param>
		/// <param name="shIndex">ショックID</param>
		/// <returns>平均されたレコードの配列</returns>
		private List<Record> AverageRecords(int scIdxStart, int scIdxLast, int shIndex)
		{
			// The variable count comes from the first scenario's Result. Records are matched
			// across scenarios by position, so every scenario must list the same variables in the
			// same order.
			var count = _results[scIdxStart, shIndex].Records.Count;
			var records = new List<Record>();
			for (int i = 0; i < count; i++)
			{
				records.Add(AverageRecord(scIdxStart, scIdxLast, shIndex, i));
			}
			return records;
		}

		/// <summary>ある範囲のシナリオIDとある一つのショックと一つの変数を平均した結果を返す</summary>
		/// <param name="scIdxStart">始まりのシナリオID</param>
		/// <param name="scIdxLast">最後のシナリオID</param>
		/// <param name="shIdx">ショックID</param>
		/// <param name="v">変数のID</param>
		/// <returns>平均されたレコードの配列</returns>
		private Record AverageRecord(int scIdxStart, int scIdxLast, int shIdx, int v)
		{
			var rs = new List<Record>();
			for (int scIdx = scIdxStart; scIdx <= scIdxLast; scIdx++)
			{
				// Collects one record per scenario in the range. RecordAvg then takes its names
				// from the first one.
				rs.Add(_results[scIdx, shIdx].Records[v]);
			}
			return Record.RecordAvg(rs);
		}

	}
}
