/*
 * Carries the run file path, the sheet and run ID to use, and whether the run is a CI run; the
 * settings and output sheet names default to "settings" and "output", and RunDirectory is derived
 * from RunFilePath.
 */
using System.IO;


namespace DelverLoader
{
    public class RunInfo
    {
        public string RunFilePath;
        public string RunFileSheetName;
        public int RunID;
        public bool IsCI;
        public string RunDirectory => Path.GetDirectoryName(RunFilePath);
        public bool IsRunIDDesignated => RunID != UtilRunID.Default;

        public string RunSettingsSheetName = "settings";
        public string RunOutputSheetName = "output";
    }
}
