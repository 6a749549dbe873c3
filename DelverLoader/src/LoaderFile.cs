/*
 * Loads Excel workbooks and tab-separated text files from disk, storing each result in Global
 * under its file path so that later requests for the same path reuse the object instead of reading
 * the file again. Worksheet lookups go through the stored workbook: one variant throws when the
 * sheet is missing and the other returns null. Both loaders turn FileNotFoundException into the
 * error that ErrorBuilder builds for the path.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using ClosedXML.Excel;

namespace DelverLoader
{
    internal static class LoaderFile
    {
        public static XLWorkbook GetWorkbookWithCache(string filepath)
        {
            // The first call for a path loads the file and adds it, and every later call returns
            // the stored object.
            if (!Global.ContainsKey(filepath))
            {
                var workbook = GetWorkbook(filepath);
                Global.Add(filepath, workbook);
            }
            return (XLWorkbook)Global.GetItem(filepath);
        }

        private static XLWorkbook GetWorkbook(string filepath)
        {
            try
            {
                // FileShare.ReadWrite lets the open succeed while another process has the file
                // open for writing, and the stream is disposed once the constructor returns.
                using (var stream = new FileStream(filepath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    return new XLWorkbook(stream);
                }
            }
            catch (FileNotFoundException)
            {
                throw ErrorBuilder.ErrorFileNotFound(filepath);
            }
        }

        public static List<string> GetWorkSheetNames(string filepath)
        {
            return GetWorkbookWithCache(filepath)
                .Worksheets.Select(ws => ws.Name)
                .ToList();
        }

        public static IXLWorksheet LoadWorkSheet(string filepath, string sheetname)
        {
            IXLWorksheet sheet = LoadWorkSheetAllowNull(filepath, sheetname);
            if (sheet == null)
            {
                throw ErrorBuilder.ErrorSheetNotExists(filepath, sheetname);
            }
            return sheet;
        }

        public static IXLWorksheet LoadWorkSheetAllowNull(string filepath, string sheetname)
        {
            IXLWorksheet sheet;
            // The boolean result is ignored, so sheet stays null when no worksheet has that name.
            GetWorkbookWithCache(filepath).Worksheets.TryGetWorksheet(sheetname, out sheet);
            return sheet;
        }

        public static List<string[]> LoadTextWithCache(string filepath)
        {
            if (!Global.ContainsKey(filepath))
            {
                var lines = LoadText(filepath);
                Global.Add(filepath, lines);
            }
            return (List<string[]>)Global.GetItem(filepath);
        }

        private static List<string[]> LoadText(string filepath)
        {
            try
            {
                var lines = new List<string[]>();
                var encoding = Encoding.UTF8;
                using (var reader = new StreamReader(filepath, encoding))
                {
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        // Each line becomes its tab-separated fields, and an empty line becomes a
                        // single empty field.
                        lines.Add(line.Split('\t'));
                    }
                }

                // Walks back from the end, dropping blank lines until the first non-blank one, so
                // only trailing blanks go: lines "a\tb", "", "" leave just the first, while a
                // blank line between data lines stays.
                for (var i = lines.Count - 1; i >= 0; i--)
                {
                    if (lines[i].Length == 0 || lines[i].Length == 1 && string.IsNullOrEmpty(lines[i][0]))
                    {
                        lines.RemoveAt(i);
                    }
                    else
                    {
                        break;
                    }
                }
                return lines;
            }
            catch (FileNotFoundException)
            {
                throw ErrorBuilder.ErrorFileNotFound(filepath);
            }
        }
    }
}
