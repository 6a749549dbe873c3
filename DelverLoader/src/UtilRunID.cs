/*
 * A run ID of Default (-1) matches any target; otherwise the two IDs must be equal.
 */
namespace DelverLoader
{
    public static class UtilRunID
    {
        public static readonly int Default = -1;

        public static bool IsTargetRun(int targetRunID, int runInfoRunID)
        {
            return runInfoRunID == Default || targetRunID == runInfoRunID;
        }
    }
}
