/*
 * Collects assumption tables from a list of workbook and text files and merges them into one 1D
 * table and one 2D table keyed by name. Each file is routed by its extension. Workbooks contribute
 * every sheet whose name starts with "(a1d)" or "(a2d)", and text files ending in ".a1d.txt" or
 * ".a2d.txt" contribute one table each. The file list is walked twice, once for the 1D tables and
 * once for the 2D tables. A key that appears in more than one source is rejected before either
 * dictionary is built.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ClosedXML.Excel;

namespace DelverLoader
{
    public class LoaderAssumption
    {

        /// <summary>
        /// Loads the 1D tables before the 2D tables, so a 1D failure means the 2D sources are never
        /// read. Any exception from either pass is rethrown through ErrorBuilder together with the
        /// full file list.
        /// </summary>
        public static LoadedAssumption Load(List<string> filepaths)
        {
            try
            {
                var asm1d = LoadAssumption1D(filepaths);
                var asm2d = LoadAssumption2D(filepaths);
                return new LoadedAssumption { Asm1D = asm1d, Asm2D = asm2d };
            }
            catch (Exception ex)
            {
                throw ErrorBuilder.ErrorLoaderAssumptions(ex, filepaths);
            }
        }

        static Dictionary<string, string[]> LoadAssumption1D(List<string> filepaths)
        {
            return ToAssumption1D(LoadDictionaryList(filepaths));
        }

        static Dictionary<string, string[,]> LoadAssumption2D(List<string> filepaths)
        {
            return ToAssumption2D(Load2DArrayList(filepaths));
        }

        /// <summary>
        /// Keeps the order of the file list and, within a workbook, the order returned by
        /// GetWorkSheetNames, so merged keys follow that order. Files with any other extension are
        /// skipped without error.
        /// </summary>
        static List<LoadedDictionary> LoadDictionaryList(List<string> filepaths)
        {
            var ret = new List<LoadedDictionary>();
            foreach (var filepath in filepaths)
            {
                var ext = Path.GetExtension(filepath);
                // The extension is compared exactly as written, without lowering its case.
                if (ext == ".xlsx" || ext == ".xlsm")
                {
                    var wsnames = LoaderFile.GetWorkSheetNames(filepath);
                    foreach (var wsname in wsnames)
                    {
                        if (wsname.StartsWith("(a1d)"))
                        {
                            ret.Add(LoadSheetAssumption1D(filepath, wsname));
                        }
                    }
                }
                else if (ext == ".txt" && filepath.EndsWith(".a1d.txt"))
                {
                    ret.Add(LoadTextAssumption1D(filepath));
                }
            }
            return ret;
        }

        /// <summary>
        /// Mirrors the 1D pass but keeps "(a2d)" sheets and ".a2d.txt" files, giving one
        /// Loaded2DArray per source.
        /// </summary>
        static List<Loaded2DArray> Load2DArrayList(List<string> filepaths)
        {
            var ret = new List<Loaded2DArray>();
            foreach (var filepath in filepaths)
            {
                var ext = Path.GetExtension(filepath);
                if (ext == ".xlsx" || ext == ".xlsm")
                {
                    var wsnames = LoaderFile.GetWorkSheetNames(filepath);
                    foreach (var wsname in wsnames)
                    {
                        if (wsname.StartsWith("(a2d)"))
                        {
                            ret.Add(LoadSheetAssumption2D(filepath, wsname));
                        }
                    }
                }
                else if (ext == ".txt" && filepath.EndsWith(".a2d.txt"))
                {
                    ret.Add(LoadTextAssumption2D(filepath));
                }
            }
            return ret;
        }

        static LoadedDictionary LoadSheetAssumption1D(string filepath, string sheetname)
        {
            var ws = LoaderFile.LoadWorkSheet(filepath, sheetname);
            return LoaderData.LoadSheetAsDictionary(filepath, ws);
        }
        
        static Loaded2DArray LoadSheetAssumption2D(string filepath, string sheetname)
        {
            var ws = LoaderFile.LoadWorkSheet(filepath, sheetname);
            return LoaderData.LoadSheetAs2DArray(filepath, ws);
        }

        static LoadedDictionary LoadTextAssumption1D(string filepath)
        {
            var lines = LoaderFile.LoadTextWithCache(filepath);
            return LoaderData.LoadTextAsDictionary(filepath, lines);
        }

        static Loaded2DArray LoadTextAssumption2D(string filepath)
        {
            var lines = LoaderFile.LoadTextWithCache(filepath);
            return LoaderData.LoadTextAs2DArray(filepath, lines);
        }

        /// <summary>
        /// Checks for duplicates across the names of every source before inserting anything, so
        /// Dictionary.Add cannot throw here. For example, if sheet A and file B both define "x", an
        /// error naming "x" is raised. Each name is paired with the value array at the same index.
        /// </summary>
        static Dictionary<string, string[]> ToAssumption1D(List<LoadedDictionary> dics)
        {
            var keys = dics.SelectMany(d => d.Names).ToList();
            var dupKeys = LoaderUtil.Duplicates(keys);
            if (dupKeys.Count > 0)
            {
                throw ErrorBuilder.ErrorDuplicatedKeyAssumption1D(dupKeys);
            }
            var ret = new Dictionary<string, string[]>();
            foreach (var dic in dics)
            {
                for (var i = 0; i < dic.Names.Count; i++)
                {
                    ret.Add(dic.Names[i], dic.ValuesList[i]);
                }
            }
            return ret;
        }

        /// <summary>
        /// Each 2D source adds exactly one key, its Name, which To2DArray takes from the top-left
        /// header cell. Two sources sharing that name are reported together before the dictionary
        /// is built.
        /// </summary>
        static Dictionary<string, string[,]> ToAssumption2D(List<Loaded2DArray> dics)
        {
            var keys = dics.Select(d => d.Name).ToList();
            var dupKeys = LoaderUtil.Duplicates(keys);
            if (dupKeys.Count > 0)
            {
                throw ErrorBuilder.ErrorDuplicatedKeyAssumption2D(dupKeys);
            }
            var ret = new Dictionary<string, string[,]>();
            foreach (var dic in dics)
            {
                ret.Add(dic.Name, dic.Values);
            }
            return ret;
        }
    }
}
