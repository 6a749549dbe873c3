/*
 * Loads optional run settings from a name/value sheet. A missing sheet yields the defaults instead
 * of an error. The names are checked against the allowed set and for duplicates before the pairs
 * become a dictionary. The dictionary's values are then validated before the settings object is
 * created.
 */
using System.Collections.Generic;
using System;
using System.Linq;
using ClosedXML.Excel;


namespace DelverLoader
{
    public class LoaderRunSettings
    {

        public static RunSettings Load(string filepath, string sheetname)
        {
            return new RunSettings(_Load(filepath, sheetname));
        }

        static LoadedRunSettings _Load(string filepath, string sheetname)
        {
            try
            {
                // This loader variant returns null when the sheet is absent, which selects the
                // defaults below.
                var ws = LoaderFile.LoadWorkSheetAllowNull(filepath, sheetname);
                if (ws == null)
                {
                    return LoadedRunSettings.CreateDefault();
                }
                var lists = LoaderData.LoadSheetAsLists(filepath, ws);
                Validate(lists);
                var dict = LoadedDataConverter.ListsToDictionary(lists);
                var errs = LoadedRunSettings.Validate(dict);
                if (errs.Count > 0)
                {
                    throw ErrorBuilder.ErrorRunSettingsValidationValues(errs);
                }
                return LoadedRunSettings.Create(dict);
            }
            catch (Exception ex)
            {
                throw ErrorBuilder.ErrorLoaderRunSettings(ex, filepath, sheetname);
            }
        }

        /// <summary>
        /// Here the "columns" checked are the names in the name column, one per row. Unknown and
        /// repeated names are reported together, but no required names are enforced at this stage.
        /// </summary>
        static void Validate(LoadedLists lists)
        {
            var errors = new List<string>();

            var actual = lists.Names.ToArray();
            var unexpected = LoaderUtil.UnexpectedValues(actual, LoadedRunSettings.AllColumns());
            var duplicated = LoaderUtil.Duplicates(actual);
            if (unexpected.Count > 0)
            {
                errors.Add(string.Format("想定外の列が存在します [{0}]", Util.CommaSep(unexpected)));
            }
            if (duplicated.Count > 0)
            {
                errors.Add(string.Format("列の重複が存在します [{0}]", Util.CommaSep(duplicated)));
            }
            if (errors.Count > 0)
            {
                throw ErrorBuilder.ErrorRunSettingsValidationHeader(errors);
            }
        }
    }
}
