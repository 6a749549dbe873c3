/*
 * Turns loaded tabular data into dictionaries: each row of a values list becomes a header-to-value
 * map, and a pair of name and value lists becomes a single map.
 */
using System.Collections.Generic;

namespace DelverLoader
{
    class LoadedDataConverter
    {
        public static List<Dictionary<string,string>> ValuesListToDictionaryList(LoadedValuesList valuesList)
        {
            List<Dictionary<string, string>> dicList = new List<Dictionary<string, string>>();
            var hd = valuesList.Header;

            for (int i = 0; i < valuesList.ValuesList.Count; i++)
            {
                Dictionary<string, string> dic = new Dictionary<string, string>();
                var vl = valuesList.ValuesList[i];

                // Values are matched to header names by position. Indexing fails on a row shorter
                // than the header, extra values are dropped, and a repeated header name makes
                // Dictionary.Add throw.
                for (int ii = 0; ii < hd.Length; ii++)
                {
                    dic.Add(hd[ii], vl[ii]);
                }

                dicList.Add(dic);
            }

            return dicList;
        }

        public static Dictionary<string,string> ListsToDictionary(LoadedLists lists)
        {
            Dictionary<string, string> dic = new Dictionary<string, string>();

            // Names[i] is paired with Values[i], and a repeated name throws ArgumentException.
            for (int i = 0; i < lists.Names.Count; i++)
            {
                dic.Add(lists.Names[i], lists.Values[i]);
            }

            return dic;
        }
    }
}
