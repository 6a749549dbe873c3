/*
 * Reads the run definition sheet into a list of RunDefinition objects, one per data row, in sheet
 * order. The header is checked against the allowed and required column sets first. Each row is
 * then validated, and valid rows are built as they pass. Any row error fails the whole load.
 */
using System.Collections.Generic;
using System.Linq;
using System;
using ClosedXML.Excel;


namespace DelverLoader
{
    public class LoaderRunDefinition
    {
        public static List<RunDefinition> Load(string filepath, string sheetname)
        {
            // RunDefinition construction happens after _Load returns, outside its exception
            // wrapping.
            return _Load(filepath, sheetname).Select(rd => new RunDefinition(rd)).ToList();
        }

        static List<LoadedRunDefinition> _Load(string filepath, string sheetname)
        {
            try
            {
                var ws = LoaderFile.LoadWorkSheet(filepath, sheetname);
                var valuesList = LoaderData.LoadSheetAsValuesList(filepath, ws);
                Validate(valuesList);
                return CreateList(valuesList);
            }
            catch (Exception ex)
            {
                throw ErrorBuilder.ErrorLoaderRunDefinition(ex, filepath, sheetname);
            }
        }

        /// <summary>
        /// Valid rows are built as they are checked, but if any row fails, the exception is thrown
        /// and the partial list is discarded. The index i is passed to Validate so messages can
        /// point at the row.
        /// </summary>
        static List<LoadedRunDefinition> CreateList(LoadedValuesList valuesList)
        {
            var dicList = LoadedDataConverter.ValuesListToDictionaryList(valuesList);
            var errors = new List<string>();
            var ret = new List<LoadedRunDefinition>();
            for (var i = 0; i < dicList.Count; i++)
            {
                var rowErrors = LoadedRunDefinition.Validate(dicList[i], i);
                if (rowErrors.Count == 0)
                {
                    ret.Add(LoadedRunDefinition.Create(dicList[i]));
                }
                else
                {
                    errors.AddRange(rowErrors);
                }
            }
            if (errors.Count > 0)
            {
                throw ErrorBuilder.ErrorRunDefinitionValidationValues(errors);
            }
            return ret;
        }

        /// <summary>
        /// Same header rules as the output definition loader, using the run definition column sets.
        /// </summary>
        static void Validate(LoadedValuesList valuesList)
        {
            var errors = new List<string>();

            var actual = valuesList.Header;
            var unexpected = LoaderUtil.UnexpectedValues(actual, LoadedRunDefinition.AllColumns());
            var insufficient = LoaderUtil.InsufficientValues(actual, LoadedRunDefinition.RequiredColumns());
            var duplicated = LoaderUtil.Duplicates(actual);
            if (unexpected.Count > 0)
            {
                errors.Add(string.Format("想定外の列が存在します [{0}]", Util.CommaSep(unexpected)));
            }
            if (insufficient.Count > 0)
            {
                errors.Add(string.Format("必要な列が存在しません [{0}]", Util.CommaSep(insufficient)));
            }
            if (duplicated.Count > 0)
            {
                errors.Add(string.Format("列の重複が存在します [{0}]", Util.CommaSep(duplicated)));
            }
            if (errors.Count > 0)
            {
                throw ErrorBuilder.ErrorRunDefinitionValidationHeader(errors);
            }
        }
    }

}
