/*
 * Reads the run settings sheet, a dictionary from column name to text, into build, redundancy,
 * multi-thread and thread-count settings. Every column is optional: Create falls back to
 * x64_release, false, false and half, and CreateDefault gives the same values when there is no
 * settings sheet at all. Validate returns one message per bad column; build and threads are
 * checked against fixed choices and the two flags as booleans.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace DelverLoader
{
    public class LoadedRunSettings
    {
        private const string BuildColumn = "build";
        private const string RedundancyColumn = "redundancy";
        private const string MultiThreadColumn = "multi_thread";
        private const string ThreadsColumn = "threads";

        /// <summary>
        /// These defaults are shared by Create, CreateDefault and Validate, so an absent build or
        /// threads column passes Validate.
        /// </summary>
        private static readonly string BuildDefault = "x64_release";
        private static readonly bool RedundancyDefault = false;
        private static readonly bool MultiThreadDefault = false;
        private static readonly string ThreadsDefault = "half";

        public string Build;
        public bool Redundancy;
        public bool MultiThread;
        public string Threads;

        //----------------------------------------

        #region 静的メソッド

        public static LoadedRunSettings Create(Dictionary<string, string> dic)
        {
            return new LoadedRunSettings
            {
                Build = LoadedValueConverter.ToStr(dic, BuildColumn, true, BuildDefault),
                Redundancy = LoadedValueConverter.ToBool(dic, RedundancyColumn, true, RedundancyDefault),
                MultiThread = LoadedValueConverter.ToBool(dic, MultiThreadColumn, true, MultiThreadDefault),
                Threads = LoadedValueConverter.ToStr(dic, ThreadsColumn, true, ThreadsDefault),
            };
        }

        public static LoadedRunSettings CreateDefault()
        {
            return new LoadedRunSettings
            {
                Build = BuildDefault,
                Redundancy = RedundancyDefault,
                MultiThread = MultiThreadDefault,
                Threads = ThreadsDefault,
            };
        }

        public static List<string> Validate(Dictionary<string, string> dic)
        {
            var errors = new List<string>();

            void AddError(string key)
            {
                string s = LoadedValueConverter.GetValue(dic, key, string.Empty);
                string e = $"{key}の値<{s}>が適切ではありません";
                errors.Add(e);
            }

            // An absent build becomes x64_release; the value must match one of the six names
            // exactly, case included, so "X64_Release" fails.
            string build = LoadedValueConverter.ToStrAllowNull(dic, BuildColumn, BuildDefault);

            if (new[] { "x64_release", "x64_release_optimized", "x64_debug", "x86_release", "x86_release_optimized", "x86_debug", }.Contains(build) == false)
            {
                AddError(BuildColumn);
            }
            if (LoadedValueConverter.AssertToBool(dic, RedundancyColumn, true) == false)
            {
                AddError(RedundancyColumn);
            }
            if (LoadedValueConverter.AssertToBool(dic, MultiThreadColumn, true) == false)
            {
                AddError(MultiThreadColumn);
            }

            // threads takes "full", "half" or a positive integer; e.g. "8" passes while "0", "-2"
            // and "four" fail. RunSettings.ParallelThreads parses the number without further
            // checks.
            string threads = LoadedValueConverter.ToStrAllowNull(dic, ThreadsColumn, ThreadsDefault);
            // TryParse runs for every value, but its result matters only when the text is neither
            // full nor half.
            bool isInt = int.TryParse(threads, out var num);
            if (threads != "full" && threads != "half")
            {
                if (isInt == false || num <= 0)
                {
                    AddError(ThreadsColumn);
                }
            }

            return errors;
        }

        public static string[] AllColumns()
        {
            return new string[]
            {
                BuildColumn,
                RedundancyColumn,
                MultiThreadColumn,
                ThreadsColumn,
            };
        }


        #endregion
    }
}
