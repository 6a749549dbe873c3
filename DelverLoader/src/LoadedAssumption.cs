/*
 * Plain holder for loaded one- and two-dimensional assumption tables, keyed by name.
 */
using System.Collections.Generic;


namespace DelverLoader
{
    public class LoadedAssumption
    {
        public Dictionary<string, string[]> Asm1D;
        public Dictionary<string, string[,]> Asm2D;
    }
}
