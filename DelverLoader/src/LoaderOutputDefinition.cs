/*
 * Reads the output definition sheet into OutputDefinition objects keyed by name. Checks run in
 * stages: the header against the allowed and required column sets, then every row for duplicate
 * names and per-row errors, collected into one exception. Only after all checks pass are the rows
 * turned into LoadedOutputDefinition objects.
 */
using System.Collections.Generic;
using System.Linq;
using System;
using ClosedXML.Excel;
using System.IO;

namespace DelverLoader
{
    public class LoaderOutputDefinition
    {

        public static Dictionary<string, OutputDefinition> Load(string filepath, string sheetname)
        {
            // The final conversion by OutputDefinition.CreateDict runs outside _Load's try block,
            // so its errors are not wrapped with the file and sheet.
            return OutputDefinition.CreateDict(_Load(filepath, sheetname));
        }

        static Dictionary<string, LoadedOutputDefinition> _Load(string filepath, string sheetname)
        {
            try
            {
                var ws = LoaderFile.LoadWorkSheet(filepath, sheetname);
                var valuesList = LoaderData.LoadSheetAsValuesList(filepath, ws);
                Validate(valuesList);
                return CreateDict(valuesList);
            }
            catch (Exception ex)
            {
                throw ErrorBuilder.ErrorLoaderOutputDefinition(ex, filepath, sheetname);
            }
        }

        /// <summary>
        /// Rows become column-to-value dictionaries. Duplicate "name" values and every row's own
        /// validation errors are gathered together so one exception lists them all. The index i is
        /// passed to identify the row in messages.
        /// </summary>
        static Dictionary<string, LoadedOutputDefinition> CreateDict(LoadedValuesList valuesList)
        {
            var dicList = LoadedDataConverter.ValuesListToDictionaryList(valuesList);
            var errorMessages = new List<string>();
            {
                const string nameColumn = "name";

                var dupName = LoaderUtil.Duplicates(dicList.Select(dic => LoadedValueConverter.GetValue(dic, nameColumn, string.Empty)).ToList());
                if (dupName.Count > 0)
                {
                    errorMessages.Add(string.Format("出力定義の名前が重複しています [{0}]", Util.CommaSep(dupName)));
                }
            }
            for (var i = 0; i < dicList.Count; i++)
            {
                var messages = LoadedOutputDefinition.Validate(dicList[i], i);
                errorMessages.AddRange(messages);
            }
            if (errorMessages.Count > 0)
            {
                throw ErrorBuilder.ErrorOutputDefinitionValidationValues(errorMessages);
            }
            var objList = new List<LoadedOutputDefinition>();
            for (var i = 0; i < dicList.Count; i++)
            {
                var obj = LoadedOutputDefinition.Create(dicList[i]);
                objList.Add(obj);
            }
            var ret = new Dictionary<string, LoadedOutputDefinition>();
            // Keys come from each object's Name, so a duplicate here would make Add throw.
            objList.ForEach((od) => { ret.Add(od.Name, od); });
            return ret;
        }

        /// <summary>
        /// Reports unknown, missing and repeated header columns together, and throws only after all
        /// three checks have run.
        /// </summary>
        static void Validate(LoadedValuesList valuesList)
        {
            var errorMessages = new List<string>();

            var actual = valuesList.Header;
            var unexpected = LoaderUtil.UnexpectedValues(actual, LoadedOutputDefinition.AllColumns());
            var insufficient = LoaderUtil.InsufficientValues(actual, LoadedOutputDefinition.RequiredColumns());
            var duplicated = LoaderUtil.Duplicates(actual);
            if (unexpected.Count > 0)
            {
                errorMessages.Add(string.Format("想定外の列が存在します [{0}]", Util.CommaSep(unexpected)));
            }
            if (insufficient.Count > 0)
            {
                errorMessages.Add(string.Format("必要な列が存在しません [{0}]", Util.CommaSep(insufficient)));
            }
            if (duplicated.Count > 0)
            {
                errorMessages.Add(string.Format("列の重複が存在します [{0}]", Util.CommaSep(duplicated)));
            }
            if (errorMessages.Count > 0)
            {
                throw ErrorBuilder.ErrorOutputDefinitionValidationHeader(errorMessages);
            }
        }
    }
}
