/*
 * Process-wide run directory and CI flag, set through Initialize before the path or timestamp
 * helpers run.
 */
namespace Delver {
    class Global {
        public static string RunDirectory;
        public static bool IsCI = false;

        public static void Initialize(string runDirectory, bool isCI) {
            RunDirectory = runDirectory;
            IsCI = isCI;
        }
    }
}
