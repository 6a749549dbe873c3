/*
 * Reads a key from a row map and converts its text to a string, a list, an int, a bool or
 * key=value pairs. A value counts as null when the key is missing, the text is empty, or it equals
 * none in any case. In that case the converters return the supplied default, and the int, bool and
 * pair converters throw InvalidOperationException when allowNull is false. Each converter has an
 * Assert counterpart that returns false where conversion would fail, and callers are expected to
 * run it first.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace DelverLoader
{
    static class LoadedValueConverter
    {
        public static string GetValue(Dictionary<string, string> dic, string key, string _default = null)
        {
            // A missing key yields _default, which is null unless one is given, so the converters
            // treat a missing key like an empty cell.
            if (!dic.ContainsKey(key)) { return _default; }
            return dic[key];
        }

        public static bool IsNullValue(string value)
        {
            // NONE, None and none all count as null; whitespace, such as a single space, does not.
            return string.IsNullOrEmpty(value) || value.ToLowerInvariant() == "none";
        }

        /// <summary>
        /// 読み込まれた値をstringに変換する
        /// </summary>
        public static string ToStr(Dictionary<string, string> dic, string key, bool allowNull, string _default = null)
        {
            // Returns the raw text when it is present and otherwise returns _default, so none
            // gives _default.
            string value = GetValue(dic, key);
            if (!IsNullValue(value))
            {
                return value;
            }
            else
            {
                return _default;
            }
        }

        public static string ToStrAllowNull(Dictionary<string,string> dic,string key,string _default)
        {
            return ToStr(dic, key, true, _default);
        }

        public static bool AssertToStr(Dictionary<string, string> dic, string key, bool allowNull)
        {
            // True when the value is present, and always true when allowNull is true.
            return !IsNullValue(GetValue(dic, key)) | allowNull;
        }

        /// <summary>
        /// 読み込まれた値をListのstringに変換する
        /// </summary>
        public static List<string> ToListString(Dictionary<string, string> dic, string key, bool allowNull, List<string> _default = null)
        {
            string value = GetValue(dic, key);
            if (IsNullValue(value))
            {
                return _default;
            }
            else
            {
                // Splits on commas and trims each part, so a, b ,c gives a, b and c, while a,,b
                // keeps an empty entry in the middle.
                return value.Split(',').Select(s => s.Trim()).ToList();
            }
        }

        public static List<string> ToListStringAllowNull(Dictionary<string, string> dic, string key, List<string> _default)
        {
            return ToListString(dic, key, true, _default);
        }

        public static bool AssertToListString(Dictionary<string, string> dic, string key, bool allowNull)
        {
            // Checks only that a value is present, exactly as AssertToStr does; the list items
            // themselves are not inspected.
            return AssertToStr(dic, key, allowNull);
        }

        /// <summary>
        /// 読み込まれた値をintに変換する
        /// </summary>
        public static int ToInt(Dictionary<string, string> dic, string key, bool allowNull, int _default = -1)
        {
            // Meant to follow AssertToInt. A null value with allowNull false throws
            // InvalidOperationException, and int.Parse throws on text such as 1.5.
            string value = GetValue(dic, key);
            if (IsNullValue(value))
            {
                if (allowNull) { return _default; }
                else { throw new InvalidOperationException("Assertに失敗している"); }
            }
            else
            {
                return int.Parse(value);
            }
        }

        public static bool AssertToInt(Dictionary<string, string> dic, string key, bool allowNull)
        {
            string value = GetValue(dic, key);
            if (IsNullValue(value))
            {
                return allowNull;
            }
            else
            {
                // TryParse rejects text that is not an integer and values beyond the int range,
                // such as 3000000000.
                return int.TryParse(value, out _);
            }
        }

        /// <summary>
        /// 読み込まれた値をintに変換する
        /// </summary>
        public static int? ToNullableInt(Dictionary<string, string> dic, string key, bool allowNull, int? _default)
        {
            // Works like ToInt but returns int?, so a null default yields null.
            string value = GetValue(dic, key);
            if (IsNullValue(value))
            {
                if (allowNull) { return _default; }
                else { throw new InvalidOperationException("Assertに失敗している"); }
            }
            else
            {
                return int.Parse(value);
            }
        }

        public static bool AssertToNullableInt(Dictionary<string, string> dic, string key, bool allowNull)
        {
            return AssertToInt(dic, key, allowNull);
        }

        /// <summary>
        /// 読み込まれた値をboolに変換する
        /// </summary>
        public static bool ToBool(Dictionary<string, string> dic, string key, bool allowNull, bool _default = false)
        {
            // Parsing is handed to Util.BoolParse; AssertToBool below checks the same text with
            // Util.TryBoolParse.
            var value = GetValue(dic, key);
            if (IsNullValue(value))
            {
                if (allowNull) { return _default; }
                else { throw new InvalidOperationException("Assertに失敗している"); }
            }
            else
            {
                return Util.BoolParse(value);
            }
        }

        public static bool AssertToBool(Dictionary<string, string> dic, string key, bool allowNull)
        {
            var value = GetValue(dic, key);
            if (IsNullValue(value))
            {
                return allowNull;
            }
            else
            {
               return Util.TryBoolParse(value, out bool _);
            }
        }

        /// <summary>
        /// 読み込まれた値をListのTupleに変換する
        /// </summary>
        public static List<Tuple<string, string>> ToTupleList(Dictionary<string, string> dic, string key, bool allowNull, List<Tuple<string, string>> _default)
        {
            // Text such as a=1, b=2 becomes (a, 1) and (b, 2). Indexing fails on an entry that has
            // no =, and any part after a second = is dropped, so run AssertToTupleList first.
            var value = GetValue(dic, key);
            if (IsNullValue(value))
            {
                if (allowNull) { return _default; }
                else { throw new InvalidOperationException("Assertに失敗している"); }
            }
            else
            {
                var ret = new List<Tuple<string, string>>();
                foreach (var str in value.Split(','))
                {
                    var values = str.Split('=');
                    ret.Add(Tuple.Create(values[0].Trim(), values[1].Trim()));
                }

                return ret;
            }
        }

        // Tupleの書き方の場合かつ重複しないことを確認する  
        public static bool AssertToTupleList(Dictionary<string, string> dic, string key, bool allowNull)
        {
            var value = GetValue(dic, key);
            if (IsNullValue(value))
            {
                return allowNull;
            }
            else
            {
                var list = new List<string>();
                foreach (var str in value.Split(','))
                {
                    var values = str.Split('=');
                    // Each entry needs exactly one =, so a=1=2 is rejected here even though
                    // ToTupleList would read it as (a, 1).
                    if (values.Length != 2) { return false; }

                    var key1 = values[0].Trim();
                    // Keys must be non-empty after trimming; an empty value, as in a=, still
                    // passes.
                    if (string.IsNullOrEmpty(key1)) { return false; }
                    list.Add(key1);
                }

                // Keys are compared case-sensitively, so a=1,A=2 passes while a=1,a=2 fails.
                if (list.Count != list.Distinct().Count()) { return false; } // 重複

                return true;
            }
        }
    }
}
