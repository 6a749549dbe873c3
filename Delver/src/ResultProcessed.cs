/*
 * Holds the results of one calculation pass for one inforce, with one list per output definition,
 * plus a dictionary for looking up any Record by name. Create asks each ResultAggregated to
 * process itself with the OutputDefinition at the same index. It then indexes every record by
 * output name, module, variable, scenario ID and shock ID. GetFactorRecord reads from that
 * dictionary. FlattenTargetResults concatenates one output's lists across many ResultProcessed
 * objects for writing.
 */
using System.Linq;
using System.Collections.Generic;
using DelverLoader;

namespace Delver
{
	/// <summary>
	/// 変数参照Dictionary付きの、推計結果のパスリストのリスト
	/// </summary>
	public class ResultProcessed
	{
		//成績表の数だけListが入っているList
		private List<List<Result>> _results;
		private Dictionary<string, Record> _recordDictionary;

		//Dictionary
		private static string InforceResultKey(string outputName, string moduleName, string variableName, int scenarioID, int shockID)
		{
			// Parts are joined with double underscores. For example, ("out","m","v",3,0) gives
			// "out__m__v__3__0". Averaged results carry ScenarioID -1, so they are found with -1.
			return string.Format("{0}__{1}__{2}__{3}__{4}",
				outputName,
				moduleName,
				variableName,
				scenarioID,
				shockID
				);
		}

		/// <summary>各変数へアクセスする</summary>
		/// <param name="outputName">成績表名</param>
		/// <param name="moduleName">モデル名</param>
		/// <param name="variableName">変数名</param>
		/// <param name="scenarioID">シナリオID</param>
		/// <param name="shockID">ショックID</param>
		/// <returns>値</returns>
		public Record GetFactorRecord(string outputName, string moduleName, string variableName, int scenarioID, int shockID)
		{
			var key = InforceResultKey(outputName, moduleName, variableName, scenarioID, shockID);
			// A missing key raises the exception built by ErrorBuilder instead of
			// KeyNotFoundException.
			if (!_recordDictionary.ContainsKey(key))
			{
				throw ErrorBuilder.ErrorFactorKeyNotFound(outputName, moduleName, variableName, scenarioID, shockID);
			}
			return _recordDictionary[key];
		}

		/// <summary>InforceResultからResultProcessedに変換する</summary>
		/// <param name="inforceResults">推計結果</param>
		/// <param name="outputSettings">成績表の型</param>
		/// <returns>処理された結果</returns>
		public static ResultProcessed Create(List<ResultAggregated> inforceResults, List<OutputDefinition> outputSettings)
		{
			//結果をフラットなリストにしてまとめる
			var results = new List<List<Result>>();
			for (int i = 0; i < inforceResults.Count; i++)
			{
				// Aggregated results and output settings are paired by index, so both lists must
				// have the same order. If outputSettings is shorter, this throws.
				results.Add(inforceResults[i].ProcessResult(outputSettings[i]));
			}

			//参照用辞書の作成
			var recordDictionary = new Dictionary<string, Record>();
			for (int iO = 0; iO < results.Count; iO++)
			{
				var os = outputSettings[iO];
				var rs = results[iO];
				for (int iR = 0; iR < rs.Count; iR++)
				{
					var r = rs[iR];
					for (int iM = 0; iM < r.Records.Count; iM++)
					{
						var record = r.Records[iM];
						var key = InforceResultKey(os.Name, record.ModuleName, record.Name, r.ScenarioID, r.ShockID);
						// Dictionary.Add throws ArgumentException on a duplicate key, for example
						// when the same module and variable appear twice in one Result.
						recordDictionary.Add(key, record);
					}
				}
			}

			var outputProcessed = new ResultProcessed()
			{
				_results = results,
				_recordDictionary = recordDictionary,
			};
			return outputProcessed;
		}

		/// <summary>
		/// 送り出し用のリストを作る。
		/// 変数の順番は、ResultAggregated.ProcessResult<>関数の出力順
		/// </summary>
		/// <param name="inforceResults">アウトプット</param>
		/// <param name="outputIndex">結果のインデックス</param>
		/// <returns>扱いやすくした結果</returns>
		public static List<Result> FlattenTargetResults(List<ResultProcessed> inforceResults, int outputIndex)
		{
			// The order follows the list of ResultProcessed, then each one's results for that
			// output.
			return inforceResults.SelectMany(r => r._results[outputIndex]).ToList();
		}
	}
}
