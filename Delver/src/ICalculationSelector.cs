namespace Delver {
    /// <summary>
    /// モジュール（計算エンジン）を選択するインターフェース
    /// </summary>
    public interface ICalculationSelector {
        /// <summary>
        /// 計算エンジンを取得します。
        /// </summary>
        /// <param name="modelRawName">モデル名（ゲート前）</param>
        /// <param name="calctype">計算タイプ</param>
        /// <returns>計算エンジン</returns>
        Calculation GetCalculation(string modelRawName, string calctype);
    }
}
