/*
 * Holds loaded inforce data as column names plus rows of string values.
 */
using System.Collections.Generic;

namespace DelverLoader
{
    public class LoadedInforceList
    {
        public List<string> Columns;
        public List<string[]> InforceValues;
    }
}
