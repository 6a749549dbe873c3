/*
 * Derives a model's name and its relative paths from the raw name, where a name wrapped in
 * parentheses counts as a single-file model.
 */
namespace DelverLoader
{
    public static class UtilModelName
    {
        public static bool IsSingleFile(string modelRawName)
        {
            return modelRawName.StartsWith("(") && modelRawName.EndsWith(")");
        }

        // (ﾒｯｼ) -> ﾒｯｼ
        // ()Tutorial:Clear -> Tutorial:Clear
        // Game/MapLoad -> Game/MapLoad 
        // General/:Abc -> General/enc3AAbc
        public static string GetModelName(string modelRawName)
        {
            return Encode(Strip(modelRawName));
        }

        // Game/MapLoad -> Game/MapLoad 
        // General/:Abc -> General/:Abc
        public static string DirectoryRelativePath(string modelRawName)
        {
            return modelRawName;
        }

        // (ﾒｯｼ) -> ﾒｯｼ.model
        // ()Tutorial:Clear -> Tutorial:Clear.model
        public static string SingleModelRelativePath(string modelRawName)
        {
            return string.Format("{0}.model", Strip(modelRawName));
        }

        /// <summary>
        /// Removes every parenthesis, not only the outer pair, so "(a(b))" becomes "ab".
        /// </summary>
        private static string Strip(string modelRawName)
        {
            return modelRawName.Replace("(", "").Replace(")", "");
        }

        // \ -> enc5C
        // ' ' -> enc20
        // : -> enc3A
        private static string Encode(string modelRawName)
        {
            // None of the replacement texts contains a backslash, space or colon, so the order of
            // the replacements changes nothing: "General/:A b" becomes "General/enc3AAenc20b".
            return Strip(modelRawName)
                .Replace(@"\", "enc5C")
                .Replace(" ", "enc20")
                .Replace(":", "enc3A");
        }
    }
}
