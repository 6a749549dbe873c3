/*
 * Looks up named assumption tables: one-dimensional string arrays and two-dimensional string grids
 * taken from a LoadedAssumption, plus an optional set of added one-dimensional entries. GetValue1D
 * reads the added dictionary before the loaded one, so SetAdditional must be called before the
 * first GetValue1D, and an added name hides a loaded table with the same name. Two-dimensional
 * lookups use only the loaded tables, and an unknown name in either lookup raises an ErrorBuilder
 * exception.
 */
using System.Collections.Generic;



namespace DelverLoader
{
    public class Assumptions
    {
        #region コンストラクタ

        public Assumptions(LoadedAssumption asm)
        {
            // Both dictionaries are kept by reference, so later changes to the LoadedAssumption's
            // dictionaries show through here.
            _asm1D = asm.Asm1D;
            _asm2D = asm.Asm2D;
        }

        #endregion

        public string[] GetValue1D(string name)
        {
            if (_asm1DAdd.ContainsKey(name))
            {
                return _asm1DAdd[name];
            }
            else if (_asm1D.ContainsKey(name))
            {
                return _asm1D[name];
            }

            throw ErrorBuilder.ErrorAssumption1DKeyNotFound(name);
        }

        public string[,] GetValue2D(string name)
        {
            if (_asm2D.ContainsKey(name) == false)
            {
                throw ErrorBuilder.ErrorAssumption2DKeyNotFound(name);
            }

            return _asm2D[name];
        }

        // 追加アサンプションディクショナリを作成し、セットする
        public void SetAdditional(Dictionary<string, string[]> dicAdd)
        {
            _asm1DAdd = dicAdd;
        }

        #region メンバ変数

        private readonly Dictionary<string, string[]> _asm1D;
        private readonly Dictionary<string, string[,]> _asm2D;
        private Dictionary<string, string[]> _asm1DAdd;

        #endregion
    }
}
