/*
 * Loads the inforce table from either a worksheet or a whole text file. The result is a column
 * list plus the raw data rows. The only content check is that header names are unique. Any
 * failure, including an unsupported extension, is rethrown with the file path and sheet name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ClosedXML.Excel;


namespace DelverLoader
{
    public class LoaderInforce
    {
        public static LoadedInforceList Load(string filepath, string sheetname)
        {

            try
            {
                // The extension is lowered first, so ".XLSX" and ".Txt" are accepted.
                var ext = Path.GetExtension(filepath).ToLowerInvariant();
                if (ext == ".xlsx" || ext == ".xlsm")
                {
                    return LoadSheet(filepath, sheetname);
                }
                if (ext == ".txt")
                {
                    // Text input is one table per file, so sheetname is not used on this path.
                    return LoadText(filepath);
                }
                // Thrown inside the try, so it reaches the caller wrapped like any other load
                // failure.
                throw new InvalidOperationException("想定外のインフォースの拡張子");
            }
            catch (Exception ex)
            {
                throw ErrorBuilder.ErrorLoaderInforce(ex, filepath, sheetname);
            }
        }

        static LoadedInforceList LoadSheet(string filepath, string sheetname)
        {
            var ws = LoaderFile.LoadWorkSheet(filepath, sheetname);
            var valuesList = LoaderData.LoadSheetAsValuesList(filepath, ws);
            Validate(valuesList);
            return CreateInforces(valuesList);
        }

        static LoadedInforceList LoadText(string filepath)
        {
            var lines = LoaderFile.LoadTextWithCache(filepath);
            var valuesList = LoaderData.LoadTextAsValuesList(filepath, lines);
            Validate(valuesList);
            return CreateInforces(valuesList);
        }

        static LoadedInforceList CreateInforces(LoadedValuesList valuesList)
        {
            return new LoadedInforceList
            {
                Columns = valuesList.Header.ToList(),
                InforceValues = valuesList.ValuesList,
            };
        }

        /// <summary>
        /// Checks only for duplicate header names. Row widths are already handled by the matrix
        /// reader for text input.
        /// </summary>
        static void Validate(LoadedValuesList valuesList)
        {
            var errorMessages = new List<string>();
            // ヘッダ列に重複があるかどうか
            var dupColumns = LoaderUtil.Duplicates(valuesList.Header);
            if (dupColumns.Count > 0)
            {
                errorMessages.Add(string.Format("列の重複が存在します [{0}]", Util.CommaSep(dupColumns)));
            }
            if (errorMessages.Count > 0)
            {
                throw ErrorBuilder.ErrorInforceValidationHeader(errorMessages);
            }
        }
    }
}
