/*
 * Builds exceptions with Japanese messages for lookup and conversion failures but does not throw
 * them; callers throw the returned object. A missing factor gives a KeyNotFoundException whose
 * message embeds the key text from FactorKeyExpression. Every parse failure gives an
 * ArgumentException naming the item, its position where one applies, the raw value and the target
 * type name.
 */
using System;
using System.Collections.Generic;

namespace Delver {
    /// <summary>
    /// エラーを生成するクラス
    /// </summary>
    class ErrorBuilder {
        /// <summary>
        /// 存在しないファクターキーが指定されたときの例外を生成する
        /// </summary>
        /// <param name="outputName">出力名文字</param>
        /// <param name="moduleName">モジュール名</param>
        /// <param name="variableName">変数名</param>
        /// <param name="scenarioID">シナリオID</param>
        /// <param name="shockID">ショックID</param>
        /// <returns>例外</returns>
        public static Exception ErrorFactorKeyNotFound(string outputName, string moduleName, string variableName, int scenarioID, int shockID) {
            // For example, output A, module M, variable V, scenario 1 and shock 2 become the key
            // text 出力定義:A モジュール:M 変数:V ScenarioID:1 ShockID:2 inside the message.
            string factorKey = FactorKeyExpression(outputName, moduleName, variableName, scenarioID, shockID);
            return new KeyNotFoundException(String.Format("ファクター<{0}>が見つかりません", factorKey));
        }

        /// <summary>
        /// ファクターキーを文字列化して返す
        /// </summary>
        /// <param name="outputName">出力名文字</param>
        /// <param name="moduleName">モジュール名</param>
        /// <param name="variableName">変数名</param>
        /// <param name="scenarioID">シナリオID</param>
        /// <param name="shockID">ショックID</param>
        /// <returns>ファクターキー表記文字</returns>
        public static string FactorKeyExpression(string outputName, string moduleName, string variableName, int scenarioID, int shockID) {
            // Null strings format as empty text, so each label still appears with nothing after
            // it.
            return String.Format("出力定義:{0} モジュール:{1} 変数:{2} ScenarioID:{3} ShockID:{4}", outputName, moduleName, variableName, scenarioID, shockID);
        }

        /// <summary>
        /// For a one-dimensional assumption, index is the position of the element whose text could
        /// not be converted to the type named by typeStr.
        /// </summary>
        public static Exception ErrorParseAssumption(string name, int index, string value, string typeStr) {
            return new ArgumentException(
                string.Format(
                    "アサンプション<{0}>のインデックス<{1}>の値<{2}>を{3}型に変換できませんでした",
                    name,
                    index,
                    value,
                    typeStr
                )
            );
        }

        /// <summary>
        /// Works like the one-dimensional form but reports both indices of the failing cell, shown
        /// as &lt;index, index2&gt;.
        /// </summary>
        public static Exception ErrorParseAssumption2D(string name, int index, int index2, string value, string typeStr) {
            return new ArgumentException(
                string.Format(
                    "アサンプション（２次元配列）<{0}>のインデックス<{1}, {2}>の値<{3}>を{4}型に変換できませんでした",
                    name,
                    index,
                    index2,
                    value,
                    typeStr
                )
            );
        }

        /// <summary>
        /// Inforce and factor values carry no index, so only the name (for inforce) and the raw
        /// value are reported.
        /// </summary>
        public static Exception ErrorParseInforce(string name, string value, string typeStr) {
            return new ArgumentException(
                string.Format(
                    "インフォース<{0}>の値<{1}>を{2}型に変換できませんでした",
                    name,
                    value,
                    typeStr
                )
            );
        }

        public static Exception ErrorParseFactor(string value, string typeStr) {
            return new ArgumentException(
                string.Format(
                    "ファクターの値<{0}>を{1}型に変換できませんでした",
                    value,
                    typeStr
                )
            );
        }
    }
}
