/*
 * Plain holder pairing two processed result sets, named first and second.
 */
using DelverLoader;

namespace Delver
{
    public class InforceResult
    {
        public ResultProcessed FirstResult;
        public ResultProcessed SecondResult;
    }
}
