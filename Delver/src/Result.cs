using System.Collections.Generic;

namespace Delver
{
	/// <summary>推計結果クラス</summary>
	public class Result
	{
		/// <summary>シナリオID</summary>
		public int ScenarioID;

		/// <summary>推計ID</summary>
		public int InforceID;

		/// <summary>ショックID</summary>
		public int ShockID;

		/// <summary>変数の結果リスト</summary>
		public List<Record> Records;
	}
}
