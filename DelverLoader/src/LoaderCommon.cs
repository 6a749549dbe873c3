/*
 * Turns worksheets and pre-split text lines into the small record types used by the loaders.
 * Sheets are read through ClosedXML using the run of filled cells in column 1 and row 1 to set the
 * table size. Every table first becomes a header plus row matrix, which is then reshaped into a
 * values list, a named 2D array or name/value lists. Dictionary-style tables skip that matrix and
 * read names from the first column and values from the fifth column on. Each shape check collects
 * what it can before throwing through ErrorBuilder.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ClosedXML.Excel;


namespace DelverLoader
{
    /// <summary>
    /// Intermediate header-plus-rows form that every matrix-based loader passes through. SheetName
    /// is null when the source is a text file.
    /// </summary>
    class LoadedMatrixTemp
    {
        public string FilePath;
        public string SheetName;
        public string[] Header;
        public List<string[]> ValuesList;

        public LoadedMatrixTemp(string filePath, string sheetName, string[] header, List<string[]> valuesList)
        {
            FilePath = filePath;
            SheetName = sheetName;
            Header = header;
            ValuesList = valuesList;
        }
    }

    /// <summary>
    /// Public-facing copy of the matrix fields, with the header and row list kept as the same
    /// references.
    /// </summary>
    class LoadedValuesList
    {
        public string FilePath;
        public string SheetName;
        public string[] Header;
        public List<string[]> ValuesList;

        public LoadedValuesList(LoadedMatrixTemp mat)
        {
            FilePath = mat.FilePath;
            SheetName = mat.SheetName;
            Header = mat.Header;
            ValuesList = mat.ValuesList;
        }
    }

    /// <summary>
    /// One named 2D table. Values excludes the first column of the source, whose header cell
    /// supplies Name.
    /// </summary>
    class Loaded2DArray
    {
        public string FilePath;
        public string SheetName;
        public string Name;
        public string[,] Values;

        public Loaded2DArray(string filePath, string sheetName, string name, string[,] values)
        {
            FilePath = filePath;
            SheetName = sheetName;
            Name = name;
            Values = values;
        }
    }

    /// <summary>
    /// Parallel lists from a two-column name/value table, where Names[i] belongs with Values[i].
    /// </summary>
    class LoadedLists
    {
        public string FilePath;
        public string SheetName;
        public List<string> Names;
        public List<string> Values;

        public LoadedLists(string filePath, string sheetName, List<string> names, List<string> values)
        {
            FilePath = filePath;
            SheetName = sheetName;
            Names = names;
            Values = values;
        }
    }
    
    /// <summary>
    /// Names[i] pairs with ValuesList[i]. Each value array holds one or more entries, because the
    /// loaders reject rows with no values.
    /// </summary>
    class LoadedDictionary
    {
        public string FilePath;
        public string SheetName;
        public List<string> Names;
        public List<string[]> ValuesList;

        public LoadedDictionary(string filePath, string sheetName, List<string> names, List<string[]> valuesList)
        {
            FilePath = filePath;
            SheetName = sheetName;
            Names = names;
            ValuesList = valuesList;
        }
    }

    static class LoaderUtil
    {
        /// <summary>
        /// Counts consecutive non-empty cells down column 1 starting at row 1, limited by the used
        /// range's row count. For example, with A1 to A3 filled, A4 empty and A5 filled, the result
        /// is 3, so later rows are ignored. An empty sheet, or an empty A1, gives 0.
        /// </summary>
        public static int GetTargetRowCount(IXLWorksheet ws)
        {
            var wr = ws.RangeUsed();
            if (wr == null)
            {
                return 0;
            }
            var ret = 0;
            var targetColumn = 1;
            for (var rr = 1; rr <= wr.RowCount(); rr++)
            {
                if (string.IsNullOrEmpty(ws.CellValue(rr, targetColumn)))
                {
                    break;
                }
                ret = rr;
            }
            return ret;
        }

        /// <summary>
        /// Same rule across row 1: the width is the run of filled header cells starting at column
        /// A.
        /// </summary>
        public static int GetTargetColumnCount(IXLWorksheet ws)
        {
            var wr = ws.RangeUsed();
            if (wr == null)
            {
                return 0;
            }
            var ret = 0;
            var targetRow = 1;
            for (var cc = 1; cc <= wr.ColumnCount(); cc++)
            {
                if (string.IsNullOrEmpty(ws.CellValue(targetRow, cc)))
                {
                    break;
                }
                ret = cc;
            }
            return ret;
        }

        /// <summary>
        /// Items of actual that are missing from expected, in actual's order and with repeats kept.
        /// </summary>
        public static List<T> UnexpectedValues<T>(IList<T> actual, IList<T> expected)
        {
            return actual.Where(v => !expected.Contains(v)).ToList();
        }

        /// <summary>
        /// Items of required that are missing from actual.
        /// </summary>
        public static List<T> InsufficientValues<T>(IList<T> actual, IList<T> required)
        {
            return required.Where(v => !actual.Contains(v)).ToList();
        }

        /// <summary>
        /// Each value that occurs more than once, listed once, in order of first appearance.
        /// </summary>
        public static List<T> Duplicates<T>(IList<T> lst)
        {
            return lst.GroupBy(x => x).Where(x => x.Count() > 1).Select(x => x.Key).ToList();
        }
    }

    static class LoaderUtilExtension
    {
        /// <summary>
        /// Prefers the cell's cached value and falls back to Value only when the cached value is
        /// null. Either way the text is trimmed, so a cell holding only spaces counts as empty.
        /// </summary>
        public static string CellValue(this IXLWorksheet ws, int rr, int cc)
        {
            return (ws.Cell(rr, cc).CachedValue?.ToString() ?? ws.Cell(rr, cc).Value.ToString()).Trim();
        }

        public static string TrimValue(this string st)
        {
            return st.Trim();
        }

        public static string[] TrimArray(this IEnumerable<string> ary)
        {
            return ary.Select(TrimValue).ToArray();
        }
    }


    static class LoaderData
    {
        public static LoadedValuesList LoadSheetAsValuesList(string filepath, IXLWorksheet ws)
        {
            return ToValuesList(LoadSheetAsMatrix(filepath, ws));
        }

        public static Loaded2DArray LoadSheetAs2DArray(string filepath, IXLWorksheet ws)
        {
            return To2DArray(LoadSheetAsMatrix(filepath, ws));
        }

        public static LoadedLists LoadSheetAsLists(string filepath, IXLWorksheet ws)
        {
            return ToLists(LoadSheetAsMatrix(filepath, ws));
        }

        public static LoadedValuesList LoadTextAsValuesList(string filepath, List<string[]> lines)
        {
            return ToValuesList(LoadTextAsMatrix(filepath, lines));
        }

        public static Loaded2DArray LoadTextAs2DArray(string filepath, List<string[]> lines)
        {
            return To2DArray(LoadTextAsMatrix(filepath, lines));
        }

        public static LoadedLists LoadTextAsLists(string filepath, List<string[]> lines)
        {
            return ToLists(LoadTextAsMatrix(filepath, lines));
        }

        /// <summary>
        /// Row 1 is the header. Rows 2 through the counted row limit are data, each read to the
        /// header width. For example, 4 filled cells in column A and 3 in row 1 give a 3-cell
        /// header and 3 data rows of 3 cells each.
        /// </summary>
        static LoadedMatrixTemp LoadSheetAsMatrix(string filepath, IXLWorksheet ws)
        {
            var target_row = LoaderUtil.GetTargetRowCount(ws);
            var target_col = LoaderUtil.GetTargetColumnCount(ws);
            if (target_row == 0 || target_col == 0)
            {
                throw ErrorBuilder.ErrorLoadSheetAsMatrixHeaderNotExists(filepath, ws.Name);
            }
            const int headerRow = 1;
            var header = Enumerable.Range(1, target_col).Select(cc => ws.CellValue(headerRow, cc)).ToArray();
            var valuesList = new List<string[]>();
            for (var rr = 2; rr <= target_row; rr++)
            {
                valuesList.Add(Enumerable.Range(1, target_col).Select(cc => ws.CellValue(rr, cc)).ToArray());
            }
            return new LoadedMatrixTemp(filepath, ws.Name, header, valuesList);
        }

        /// <summary>
        /// The first line is the header and sets the required width. Cells are trimmed here because
        /// text lines are not trimmed by CellValue.
        /// </summary>
        static LoadedMatrixTemp LoadTextAsMatrix(string filepath, List<string[]> lines)
        {
            var targetRow = lines.Count;
            if (targetRow < 1)
            {
                throw ErrorBuilder.ErrorLoadTextAsMatrixHeaderNotExists(filepath);
            }
            var targetCol = lines[0].Length;
            if (targetCol < 1)
            {
                throw ErrorBuilder.ErrorLoadTextAsMatrixHeaderNotExists(filepath);
            }
            var header = lines[0].TrimArray();
            var valuesList = new List<string[]>();
            var errorMessages = new List<string>();
            // Rows with the wrong width are still added, so the check can report every bad row in
            // one error instead of stopping at the first.
            for (var rr = 1; rr < targetRow; rr++)
            {
                if (lines[rr].Length != targetCol)
                {
                    errorMessages.Add(string.Format("{0}行目の値の列数がヘッダの列数と合っていません", rr));
                }
                valuesList.Add(lines[rr].TrimArray());
            }
            if (errorMessages.Count > 0)
            {
                throw ErrorBuilder.ErrorLoadTextAsMatrixInconsistentValueColumns(filepath, errorMessages);
            }
            // Text sources have no sheet, so SheetName is null.
            return new LoadedMatrixTemp(filepath, null, header, valuesList);
        }

        static LoadedValuesList ToValuesList(LoadedMatrixTemp mat) { return new LoadedValuesList(mat); }

        /// <summary>
        /// The top-left header cell becomes the table name, and data starts at column index 1. For
        /// example, header ["rate","a","b"] with 2 data rows gives Name "rate" and a 2×2 array. A
        /// sheet with no data rows, or a header of one column, is rejected.
        /// </summary>
        static Loaded2DArray To2DArray(LoadedMatrixTemp mat)
        {
            var name = mat.Header[0];
            var firstCol = 1;
            var rowCount = mat.ValuesList.Count;
            var colCount = mat.Header.Length - firstCol;
            if (rowCount <= 0 || colCount <= 0)
            {
                throw ErrorBuilder.ErrorTo2DArrayZeroLength(mat);
            }
            var values = new string[rowCount, colCount];
            for (var rr = 0; rr < rowCount; rr++)
            {
                for (var cc = 0; cc < colCount; cc++)
                {
                    values[rr, cc] = mat.ValuesList[rr][cc + firstCol];
                }
            }
            return new Loaded2DArray(mat.FilePath, mat.SheetName, name, values);
        }

        /// <summary>
        /// Requires the header to be exactly "name" then "value", in that order. Comparison is
        /// case-sensitive after trimming. Column 0 of each row becomes a name and column 1 its
        /// value.
        /// </summary>
        static LoadedLists ToLists(LoadedMatrixTemp mat)
        {
            if (mat.Header.Length != 2 || mat.Header[0] != "name" || mat.Header[1] != "value")
            {
                throw ErrorBuilder.ErrorToListsInvalidHeader(mat);
            }
            var names = mat.ValuesList.Select(vs => vs[0]).ToList();
            var values = mat.ValuesList.Select(vs => vs[1]).ToList();
            return new LoadedLists(mat.FilePath, mat.SheetName, names, values);
        }


        /// <summary>
        /// Row 1 is treated as a header and skipped. Each later row, up to the first empty cell in
        /// column A, yields a name from column A and values from column E onward.
        /// </summary>
        public static LoadedDictionary LoadSheetAsDictionary(string filepath, IXLWorksheet ws)
        {
            var targetRow = LoaderUtil.GetTargetRowCount(ws);
            if (targetRow == 0)
            {
                throw ErrorBuilder.ErrorLoadSheetAsDictionaryNoRows(filepath, ws.Name);
            }
            var targetRowRange = ws.RangeUsed();
            if (targetRowRange == null)
            {
                throw ErrorBuilder.ErrorLoadSheetAsDictionaryNoRows(filepath, ws.Name);
            }
            // The value scan's upper bound is the used range's width, not the header width found
            // in row 1.
            var targetCol = targetRowRange.ColumnCount();
            var names = new List<string>();
            var valuesList = new List<string[]>();
            var errorNames = new List<string>();
            for (var rr = 2; rr <= targetRow; rr++)
            {
                const int nameCC = 1;
                const int valueFirstCC = 5;

                var name = ws.CellValue(rr, nameCC);
                names.Add(name);
                var values = new List<string>();
                // Values stop at the first empty cell. For example, E="1", F="2", G empty, H="9"
                // gives ["1","2"]. A row with E empty collects its name for one combined error.
                for (var cc = valueFirstCC; cc <= targetCol; cc++)
                {
                    var value = ws.CellValue(rr, cc);
                    if (string.IsNullOrEmpty(value))
                    {
                        break;
                    }
                    values.Add(value);
                }
                if (values.Count == 0)
                {
                    errorNames.Add(name);
                }
                valuesList.Add(values.ToArray());
            }
            if (errorNames.Count > 0)
            {
                throw ErrorBuilder.ErrorLoadSheetAsDictionaryRowsWithNoValues(filepath, ws.Name, errorNames);
            }
            return new LoadedDictionary(filepath, ws.Name, names, valuesList);
        }
        
        /// <summary>
        /// The first line is skipped as a header. An input with only that line returns an empty
        /// dictionary rather than an error.
        /// </summary>
        public static LoadedDictionary LoadTextAsDictionary(string filepath, List<string[]> lines)
        {
            var targetRow = lines.Count;
            if (targetRow == 0)
            {
                throw ErrorBuilder.ErrorLoadTextAsDictionaryNoRows(filepath);
            }
            var names = new List<string>();
            var valuesList = new List<string[]>();
            var errorNames = new List<string>();
            for (var rr = 1; rr < targetRow; rr++)
            {
                const int nameColumnIndex = 0;
                const int valueFirstIndex = 4;
                
                var name = lines[rr][nameColumnIndex].TrimValue();
                names.Add(name);
                // Takes every cell from index 4 to the end of the line, with no stop at empty
                // cells. Only a line with four or fewer cells counts as having no values.
                var values = lines[rr].Skip(valueFirstIndex).TrimArray();
                if (values.Length == 0)
                {
                    errorNames.Add(name);
                }
                valuesList.Add(values);
            }
            if (errorNames.Count > 0)
            {
                throw ErrorBuilder.ErrorLoadTextAsDictionaryRowsWithNoValues(filepath, errorNames);
            }
            return new LoadedDictionary(filepath, null, names, valuesList);
        }
    }
}
