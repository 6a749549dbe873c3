/*
 * Holds one inforce record as a map from column name to raw cell text, pairing the i-th column
 * with the i-th value; values stay strings and callers convert them. GetValue throws for an
 * unknown column, so Contains lets callers test first.
 */
using System.Collections.Generic;



namespace DelverLoader
{
    public class Inforce
    {
        #region コンストラクタ

        public Inforce(List<string> columns, List<string> values)
        {
            _columns = columns;
            _values = values;

            _dic = new Dictionary<string, string>();
            // values needs at least as many items as columns, and a repeated column name makes
            // Dictionary.Add throw.
            for (int i = 0; i < columns.Count; i++)
            {
                _dic.Add(columns[i], values[i]);
            }
        }

        #endregion

        // 型変換は行わないため、後で行うこと

        public string GetValue(string key)
        {
            if (_dic.ContainsKey(key) == false)
            {
                throw ErrorBuilder.ErrorInforceKeyNotFound(key);
            }

            return _dic[key];
        }

        public bool Contains(string key)
        {
            return _dic.ContainsKey(key);
        }

        #region メンバ変数

        private List<string> _columns;
        private List<string> _values;
        private readonly Dictionary<string, string> _dic;

        #endregion
    }
}
