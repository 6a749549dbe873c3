using System.Collections.Generic;

namespace DelverLoader
{
    /// <summary>
    /// Small helpers shared by the loaders, the error messages and the model base class.
    /// </summary>
    public static class Util
    {
        /// <summary>
        /// Joins with ", ", so a and b give "a, b"; the callers add the brackets around it.
        /// </summary>
        public static string CommaSep(IEnumerable<string> values)
        {
            return string.Join(", ", values);
        }

        /// <summary>
        /// Accepts true and false in any case, as an Excel boolean cell ("True") or a text file
        /// ("TRUE", "false") gives them; anything else returns false.
        /// </summary>
        public static bool TryBoolParse(string value, out bool result)
        {
            return bool.TryParse(value, out result);
        }

        /// <summary>
        /// Same rule as TryBoolParse, but a value that is not a boolean throws FormatException.
        /// </summary>
        public static bool BoolParse(string value)
        {
            return bool.Parse(value);
        }
    }
}
