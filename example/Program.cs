using System;
using Delver;
using DelverLoader;

namespace Example
{
    /// <summary>
    /// Plays the part of the program that calls the runtime: it hands in the selector, runs every
    /// run of run_info.xml and reports a failure with exit code 1.
    /// </summary>
    class Program
    {
        static int Main()
        {
            try
            {
                new RunnerAll(new Selector()).Run();
            }
            catch (Exception ex)
            {
                ErrorReporter.ErrorReport(ex);
                return 1;
            }
            return 0;
        }
    }

    /// <summary>
    /// Picks the model class by the run sheet's model and calculation names.
    /// </summary>
    public class Selector : ICalculationSelector
    {
        public Calculation GetCalculation(string modelRawName, string calctype)
        {
            var modelName = UtilModelName.GetModelName(modelRawName);
            if (modelName == "term" && calctype == "first")
            {
                return new TermFirst();
            }
            if (modelName == "term" && calctype == "second")
            {
                return new TermSecond();
            }
            throw new ArgumentException(string.Format("モデル<{0}>の計算<{1}>が存在しません", modelRawName, calctype));
        }
    }
}
