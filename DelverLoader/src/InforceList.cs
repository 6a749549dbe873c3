/*
 * Keeps an inforce table as a header list plus one string array per record. GetInforce wraps a
 * single row as an Inforce keyed by the shared column list, and Render writes the whole table back
 * as tab-separated text.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;



namespace DelverLoader
{
    public class InforceList
    {
        #region コンストラクタ

        public InforceList(LoadedInforceList inforceList)
        {
            Columns = inforceList.Columns;
            InforceValues = inforceList.InforceValues;
        }

        #endregion

        public int Count()
        {
            return InforceValues.Count;
        }

        public Inforce GetInforce(int i)
        {
            // Builds a fresh Inforce on each call from a list copy of the row; an index outside
            // 0..Count()-1 throws.
            return new Inforce(Columns, InforceValues[i].ToList());
        }

        public string Render()
        {
            var sb = new StringBuilder();

            // Header line first, then one line per row, e.g. columns a,b and a row 1,2 give
            // "a<tab>b" then "1<tab>2".
            sb.AppendLine(string.Join("\t", Columns));

            for (int i = 0; i < InforceValues.Count; i++)
            {
                sb.AppendLine(string.Join("\t", InforceValues[i]));
            }

            return sb.ToString();
        }

        //----------------------------------------

        #region メンバ変数

        public List<string> Columns;
        public List<string[]> InforceValues;

        #endregion
    }
}
