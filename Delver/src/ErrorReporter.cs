/*
 * Reports an exception to the console: the message always goes to standard output, and the full
 * ToString text with its stack trace goes to standard error only outside CI mode.
 */
using System;

namespace Delver {
    /// <summary>
    /// エラーレポーター
    /// </summary>
    public class ErrorReporter {
        /// <summary>
        /// エラーレポート
        /// </summary>
        /// <param name="ex">例外</param>
        public static void ErrorReport(Exception ex) {
            // Any failure while writing is swallowed, so reporting itself never throws.
            try {
                Console.WriteLine("");
                Console.WriteLine("----- エラーレポート（ラン） -----");
                Console.WriteLine(ex.Message);
                Console.Out.Flush();

                if (!Global.IsCI) {
                    Console.Error.WriteLine("");
                    Console.Error.WriteLine("***** デバッグ情報（ラン） *****");
                    Console.Error.WriteLine(ex.ToString());
                }

                Console.Error.Flush();
            } catch {
                /* Ignore */
            }
        }
    }
}
