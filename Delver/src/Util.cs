/*
 * Path, list, string and console helpers; the run-directory paths and timestamps depend on
 * Delver.Global having been initialized.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using DelverLoader;

namespace Delver {
    static class Util {
        /// <summary>
        /// 実行ファイルのディレクトリを返す
        /// </summary>
        public static string GetExecutingDir {
            get {
                return Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            }
        }

        /// <summary>
        /// run_info.xmlのパスを返す
        /// </summary>
        public static string RunInfoPath {
            get {
                // run_info.xml is looked up beside the executing assembly, not in the current
                // working directory.
                return Path.Combine(GetExecutingDir, "run_info.xml");
            }
        }

        /// <summary>
        /// インフォースファイルのパスを返す
        /// </summary>
        /// <param name="path">相対パス</param>
        /// <returns>絶対パス</returns>
        public static string InforcePath(string path) {
            // Path.Combine returns path unchanged when it is absolute; otherwise it is resolved
            // under the run directory.
            return Path.Combine(Global.RunDirectory, path);
        }

        /// <summary>
        /// アサンプションのパスを返す
        /// </summary>
        /// <param name="paths">相対パス（複数）</param>
        /// <returns>絶対パス（複数）</returns>
        public static List<string> AsmPaths(List<string> paths) {
            return paths.Select(p => Path.Combine(Global.RunDirectory, p)).ToList();
        }

        public static string ResultDir {
            get {
                return Path.Combine(Global.RunDirectory, "result");
            }
        }

        /// <summary>
        /// リストを生成する
        /// </summary>
        /// <typeparam name="T">型</typeparam>
        /// <param name="count">個数</param>
        /// <param name="value">値</param>
        /// <returns>リスト</returns>
        public static List<T> CreateList<T>(int count, T value) {
            // Every element is the same value; for a reference type all entries point to one
            // object. A count of zero gives an empty list, and a negative count makes
            // Enumerable.Range throw.
            return Enumerable.Range(0, count).Select(i => value).ToList();
        }

        /// <summary>
        /// タブにより文字列を結合する
        /// </summary>
        /// <param name="elements">文字列</param>
        public static string TabSep(this IEnumerable<string> elements) {
            // Nulls become empty fields, so {"a", null, "b"} joins to a, tab, tab, b.
            return String.Join("\t", elements.Select(s => s ?? String.Empty));
        }

        public static void ConsoleWriteLineWithTime(string message) {
            Console.WriteLine(string.Format("({0}) {1}", NowString(), message));
        }

        public static string NowString() {
            // In CI mode a fixed placeholder replaces the clock, so console output stays identical
            // between runs.
            if (Global.IsCI) {
                return "xxxx-xx-xx xx:xx:xx";
            } else {
                return DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            }
        }
    }
}
