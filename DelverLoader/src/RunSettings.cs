/*
 * Holds the run settings and turns the threads text into a thread count for a given number of
 * logical cores.
 */
namespace DelverLoader
{
    public class RunSettings
    {
        #region コンストラクタ

        public RunSettings(LoadedRunSettings rs)
        {
            Redundancy = rs.Redundancy;
            MultiThread = rs.MultiThread;
            Threads = rs.Threads;
            Build = rs.Build;
        }

        #endregion

        /// <summary>
        /// "full" uses every core and "half" rounds up, e.g. 7 cores give 4 and 1 core gives 1; any
        /// other text goes to int.Parse, which throws unless the text is a number, as
        /// LoadedRunSettings.Validate requires.
        /// </summary>
        public int ParallelThreads(int logicalCores)
        {
            switch (Threads)
            {
                case "full":
                    return logicalCores;
                case "half":
                    return (logicalCores + 1) / 2;
                default:
                    return int.Parse(Threads);
            }
        }

        //----------------------------------------

        #region メンバ変数

        public bool Redundancy;
        public bool MultiThread;
        public string Threads;
        public string Build;

        #endregion
    }
}
