/*
 * Abstract base for generated calculation scripts, holding the inforce record, the assumption
 * tables and the factors from an earlier run, and reading typed values out of them. The host hands
 * over the three stores through X__Initialize and the current inforce, scenario and shock IDs
 * through X__Initialize_ID. It can then ask Skip, call the abstract run methods that derived
 * classes implement, and collect output through X__Result. The protected accessors all follow one
 * pattern: fetch a raw string from a store, parse it to double, int or bool, and throw an
 * ErrorBuilder exception naming the source and wanted type when parsing fails. X__Initialize must
 * run before Skip or any accessor, because they dereference the stored fields directly.
 */
using System;
using System.Collections.Generic;
using DelverLoader;

namespace Delver
{
    /// <summary>
    /// Calculationの派生クラスは、全てのスクリプトの計算を行います
    /// 入力となるアサンプションやファクターを取り扱うメソッドを含んだ基底クラス
    /// 独自項目:D__Inforce, D__Asm__, D__Factor__
    /// </summary>
    public abstract class Calculation
    {
        /// <summary>
        /// D__Inforce: Inforce値を格納する辞書
        /// </summary>
        protected Inforce D__Inforce;

        /// <summary>
        /// アサンプション値を格納する辞書
        /// </summary>
        protected Assumptions D__Asm;

        /// <summary>
        /// ファクターを格納する辞書
        /// </summary>
        protected ResultProcessed D__Factor;

        /// <summary>
        /// 実行中のINFORCEのID
        /// </summary>
        protected int I__INFORCE;

        /// <summary>
        /// 実行中のシナリオのID
        /// </summary>
        protected int I__SCENARIO;

        /// <summary>
        /// 実行中のショックのID
        /// </summary>
        protected int I__SHOCK;

        /// <summary>
        /// Pythonのスクリプトを実装したメソッド
        /// </summary>
        public abstract void X__Run();

        /// <summary>
        /// シナリオファクターのメインメソッド
        /// </summary>
        public abstract void X__ScenarioRun();

        /// <summary>
        /// SHOCKファクターのメインメソッド
        /// </summary>
        public abstract void X__ShockRun();

        /// <summary>
        /// SCENARIO_SHOCKファクターのメインメソッド
        /// </summary>
        public abstract void X__ScenarioShockRun();

        /// <summary>
        /// 任意の場所で実行するメソッド
        /// </summary>
        public abstract void X__VoidRun();

        /// <summary>
        /// 出力結果を与えるメソッド
        /// </summary>
        /// <returns>出力結果</returns>
        public abstract List<Record> X__Output(string O__Name);

        public string Progress = "-----";

        /// <summary>
        /// Calculationのコンストラクタ
        /// </summary>
        protected Calculation()
        {
        }

        /// <summary>
        /// C#側のみで使用。初期化用メソッド
        /// </summary>
        /// <param name="D__Inforce">初期化後のInforce</param>
        /// <param name="D__Asm">初期化後のAsm</param>
        /// <param name="D__Factor">初期化後のFactor</param>
        public void X__Initialize(Inforce D__Inforce, Assumptions D__Asm, ResultProcessed D__Factor)
        {
            // Only references are stored and shared by every accessor below; D__Factor may be
            // null, in which case every factor accessor throws an ArgumentException instead of
            // looking anything up.
            this.D__Inforce = D__Inforce;
            this.D__Asm = D__Asm;
            this.D__Factor = D__Factor;
        }

        /// <summary>
        /// C#側のみで使用。初期化用
        /// </summary>
        /// <param name="I__INFORCE">初期化後のInforceID</param>
        /// <param name="I__SCENARIO">初期化後のシナリオID</param>
        /// <param name="I__SHOCK">初期化後のショックID</param>
        public void X__Initialize_ID(int I__INFORCE, int I__SCENARIO, int I__SHOCK)
        {
            // This class never reads these IDs itself; they sit in protected fields for the run
            // methods of derived classes.
            this.I__INFORCE = I__INFORCE;
            this.I__SCENARIO = I__SCENARIO;
            this.I__SHOCK = I__SHOCK;
        }

        /// <summary>
        /// C#側のみで使用。計算をスキップするかどうか
        /// Inforceの中にSKIPフィールドがあり、Trueであればスキップ
        /// </summary>
        /// <returns>計算のスキップ要否</returns>
        public bool Skip()
        {
            string skip = "SKIP";
            // A record with no SKIP field is always calculated.
            if (!this.D__Inforce.Contains(skip)) { return false; }
            bool flg;
            // The && short-circuit means flg is only read when parsing succeeded, so an
            // unparseable SKIP value counts as not skipping, and only a value parsed as true
            // skips.
            return DelverLoader.Util.TryBoolParse(this.D__Inf__Str(skip), out flg) && flg;
        }

        /// <summary>
        /// C#側のみで使用。計算結果を与えるメソッド
        /// </summary>
        /// <param name="inforceID">指定Inforce</param>
        /// <param name="scenarioID">指定Scenario</param>
        /// <param name="shockID">指定Shock</param>
        /// <param name="os">アウトプット定義</param>
        /// <returns>出力対象であればResult、そうでなければnull</returns>
        public Result X__Result(int inforceID, int scenarioID, int shockID, OutputDefinition os)
        {
            // X__Output is only invoked for triples the output definition includes, and it
            // receives the definition's module name; for all other triples the caller gets null
            // and must handle it.
            if (os.IsInOutput(inforceID, scenarioID, shockID)) { 
                List<Record> records = X__Output(os.ModuleName);
                return new Result
                {
                    InforceID = inforceID,
                    ShockID = shockID,
                    Records = records,
                    ScenarioID = scenarioID
                };
            }

            return null;
        }

        /// <summary>
        /// MULTI PURPOSE ASSUMPTIONSをDelverで行う
        /// </summary>
        /// <param name="name">取得するアサンプション名</param>
        /// <param name="index">配列の先頭から数える（末尾を超える場合は末尾）
        ///0：最初の要素
        ///1：次の要素
        ///2：その次の要素</param>
        /// <returns>指定した配列の要素を返す</returns>
        protected string D__Asm__Value(string name, int index)
        {
            string[] ary = this.D__Asm.GetValue1D(name);
            // Indexes past the end are clamped to the last element: with three values, index 7
            // reads element 2. Negative indexes are not raised to zero, so -1 stays -1 and is
            // rejected on the next line.
            index = Math.Min(index, ary.GetLength(0) - 1);
            // An empty array also lands here, because the clamp yields Length-1 = -1; the message
            // then shows -1, not the caller's index.
            if (index < 0) { throw new ArgumentException(string.Format("インデックス{0}はアサンプション<{1}>の範囲外です", index, name)); }
            return ary[index];
        }

        /// <summary>
        /// 2次元アサンプションをDelverで行う
        /// </summary>
        protected string D__Asm__Value2d(string name, int index, int index2)
        {
            var d2 = this.D__Asm.GetValue2D(name);
            // Only the column is clamped; the row is checked strictly. For a 2x3 table, (1, 10)
            // reads [1, 2], while (2, 0) throws.
            index2 = Math.Min(index2, d2.GetLength(1) - 1);
            if (index < 0 || index >= d2.GetLength(0)) { throw new ArgumentException(string.Format("インデックス{0}はアサンプション<{1}>の範囲外の行です", index, name)); }
            // This catches a negative column and also a table with zero columns, where the clamp
            // produces -1.
            if (index2 < 0) { throw new ArgumentException(string.Format("インデックス{0}はアサンプション<{1}>の範囲外の列です", index2, name)); }
            return d2[index, index2];
        }

        /// <summary>
        /// MULTI PURPOSE ASSUMPTIONSをDelverで行う
        /// </summary>
        /// <param name="name">アサンプション名</param>
        /// <param name="index">配列の先頭から数える（末尾を超える場合は末尾）
        ///0：最初の要素
        ///1：次の要素
        ///2：その次の要素</param>
        /// <returns>指定した配列の要素{double}を返す</returns>
        protected double D__Asm__Dbl(string name, int index)
        {
            var aValue = this.D__Asm__Value(name, index);
            string objectType = "double";
            double aOut;
            // double.TryParse without a format provider uses the current thread culture, so the
            // decimal separator accepted depends on that culture; a failure is reported with the
            // assumption name, the clamped index and the raw text.
            if (!double.TryParse(aValue, out aOut)){ throw ErrorBuilder.ErrorParseAssumption(name, index, aValue, objectType); }
            return aOut;
        }

        /// <summary>
        /// MULTI PURPOSE ASSUMPTIONSをDelverで行う
        /// </summary>
        /// <param name="name">アサンプション名</param>
        /// <param name="index">配列の先頭から数える（末尾を超える場合は末尾）
        ///0：最初の要素
        ///1：次の要素
        ///2：その次の要素</param>
        /// <returns>指定した配列の要素{int}を返す</returns>
        protected int D__Asm__Int(string name, int index)
        {
            var aValue = this.D__Asm__Value(name, index);
            string objectType = "int";
            int aOut;
            // A value such as "1.5" fails here even though D__Asm__Dbl would accept it, so the
            // assumption's text must already be a whole number.
            if (!int.TryParse(aValue, out aOut)) { throw ErrorBuilder.ErrorParseAssumption(name, index, aValue, objectType); }
            return aOut;
        }

        /// <summary>
        /// MULTI PURPOSE ASSUMPTIONSをDelverで行う
        /// </summary>
        /// <param name="name">アサンプション名</param>
        /// <param name="index">配列の先頭から数える（末尾を超える場合は末尾）
        ///0：最初の要素
        ///1：次の要素
        ///2：その次の要素</param>
        /// <returns>指定した配列の要素を返す</returns>
        protected string D__Asm__Str(string name, int index)
        {
            return this.D__Asm__Value(name, index);
        }

        /// <summary>
        /// MULTI PURPOSE ASSUMPTIONSをDelverで行う
        /// </summary>
        /// <param name="name">アサンプション名</param>
        /// <param name="index">配列の先頭から数える（末尾を超える場合は末尾）
        ///0：最初の要素
        ///1：次の要素
        ///2：その次の要素</param>
        /// <returns>指定した配列の要素{bool}を返す</returns>
        protected bool D__Asm__Bool(string name, int index)
        {
            var aValue = this.D__Asm__Value(name, index);
            string objectType = "bool";
            bool aOut;
            // Same flow as the numeric readers, with DelverLoader.Util.TryBoolParse deciding which
            // strings count as true or false.
            if (!DelverLoader.Util.TryBoolParse(aValue, out aOut)) { throw ErrorBuilder.ErrorParseAssumption(name, index, aValue, objectType); }
            return aOut;
        }

        /// <summary>
        /// 2次元アサンプションをDelverで行う
        /// </summary>
        protected double D__Asm__Dbl2d(string name, int index, int index2)
        {
            var aValue = this.D__Asm__Value2d(name, index, index2);
            string objectType = "double";
            double aOut;
            // The 2D error builder receives both indices; both reflect the column clamp done in
            // D__Asm__Value2d.
            if (!double.TryParse(aValue, out aOut)) { throw ErrorBuilder.ErrorParseAssumption2D(name, index, index2, aValue, objectType); }
            return aOut;
        }

        /// <summary>
        /// 2次元アサンプションをDelverで行う
        /// </summary>
        protected int D__Asm__Int2d(string name, int index, int index2)
        {
            var aValue = this.D__Asm__Value2d(name, index, index2);
            string objectType = "int";
            int aOut;
            if (!int.TryParse(aValue, out aOut)) { throw ErrorBuilder.ErrorParseAssumption2D(name, index, index2, aValue, objectType); }
            return aOut;
        }

        /// <summary>
        /// 2次元アサンプションをDelverで行う
        /// </summary>
        /// <param name="name">アサンプション名</param>
        /// <param name="index">行のインデックス</param>
        /// <param name="index2">列のインデックス（末尾を超える場合は末尾）</param>
        /// <returns>指定した配列の要素を返す</returns>
        protected string D__Asm__Str2d(string name, int index, int index2)
        {
            return this.D__Asm__Value2d(name, index, index2);
        }

        /// <summary>
        /// 2次元アサンプションをDelverで行う
        /// </summary>
        /// <param name="name">アサンプション名</param>
        /// <param name="index">行のインデックス</param>
        /// <param name="index2">列のインデックス（末尾を超える場合は末尾）</param>
        /// <returns>指定した配列の要素{bool}を返す</returns>
        protected bool D__Asm__Bool2d(string name, int index, int index2)
        {
            var aValue = this.D__Asm__Value2d(name, index, index2);
            string objectType = "bool";
            bool aOut;
            if (!DelverLoader.Util.TryBoolParse(aValue, out aOut)) { throw ErrorBuilder.ErrorParseAssumption2D(name, index, index2, aValue, objectType); }
            return aOut;
        }

        /// <summary>
        ///  MULTI PURPOSE INFORCEをDelverで行う
        /// </summary>
        /// <param name="name">Inforce名</param>
        /// <returns>Inforceの値を浮動小数点型で返す</returns>
        protected double D__Inf__Dbl(string name)
        {
            // Inforce values are single strings looked up by name, with no index or clamping; how
            // a missing name behaves is up to Inforce.GetValue.
            var aValue = this.D__Inforce.GetValue(name);
            string objectType = "double";
            double aOut;
            // A failed parse reports the field name and raw text through ErrorParseInforce.
            if (!double.TryParse(aValue, out aOut)) { throw ErrorBuilder.ErrorParseInforce(name, aValue, objectType); }
            return aOut;
        }

        /// <summary>
        /// MULTI PURPOSE INFORCEをDelverで行う
        /// </summary>
        /// <param name="name">Inforce名</param>
        /// <returns>Inforceの値を整数型で返す</returns>
        protected int D__Inf__Int(string name)
        {
            var aValue = this.D__Inforce.GetValue(name);
            string objectType = "int";
            int aOut;
            // As with assumptions, int.TryParse rejects decimal text, so a field meant to be read
            // as int must hold a whole number.
            if (!int.TryParse(aValue, out aOut)) { throw ErrorBuilder.ErrorParseInforce(name, aValue, objectType); }
            return aOut;
        }

        /// <summary>
        ///  MULTI PURPOSE INFORCEをDelverで行う
        /// </summary>
        /// <param name="name">Inforce名</param>
        /// <returns>Inforceの値を文字列型で返す</returns>
        protected string D__Inf__Str(string name)
        {
            return this.D__Inforce.GetValue(name);
        }

        /// <summary>
        ///  MULTI PURPOSE INFORCEをDelverで行う
        /// </summary>
        /// <param name="name">Inforce名</param>
        /// <returns>Inforceの値を論理型で返す</returns>
        protected bool D__Inf__Bool(string name)
        {
            var aValue = this.D__Inforce.GetValue(name);
            string objectType = "bool";
            bool aOut;
            // TryBoolParse is the same helper Skip uses, so SKIP and any bool inforce field accept
            // the same spellings.
            if (!DelverLoader.Util.TryBoolParse(aValue, out aOut)) { throw ErrorBuilder.ErrorParseInforce(name, aValue, objectType); }
            return aOut;
        }

        /// <summary>
        /// MULTI PURPOSE FACTORを取得
        /// </summary>
        /// <param name="outputName">アウトプット名</param>
        /// <param name="moduleName">モジュール名</param>
        /// <param name="variableName">モジュール値</param>
        /// <param name="scenarioID">シナリオID</param>
        /// <param name="shockID">ショックID</param>
        /// <param name="index">配列のインデックス</param>
        /// <returns>指定した配列の要素を返す</returns>
        protected string D__Fac__Value(string outputName, string moduleName, string variableName, int scenarioID, int shockID, int index)
        {
            // The null check comes before the lookup so that a run without factors fails with a
            // readable message instead of a null dereference.
            if (this.D__Factor == null) { throw new ArgumentException("１回目のランではファクターが存在しません"); }
            var factorResult = this.D__Factor.GetFactorRecord(outputName, moduleName, variableName, scenarioID, shockID);
            // Negative indexes are rejected here; the upper bound is left to ValueToString on the
            // factor record.
            if (index < 0) { throw new ArgumentException(string.Format("インデックス{0}はファクターの範囲外です", index)); }
            var value = factorResult.ValueToString(index);
            // A null element from ValueToString becomes an ArgumentException whose message speaks
            // of an empty factor array.
            if (value == null) { throw new ArgumentException("取得したファクターの配列の要素数が0です"); }
            return value;
        }

        /// <summary>
        /// MULTI PURPOSE FACTORをDelverで行う
        /// </summary>
        /// <param name="outputName">アウトプット名</param>
        /// <param name="moduleName">モジュール名</param>
        /// <param name="variableName">モジュール値</param>
        /// <param name="scenarioID">シナリオID</param>
        /// <param name="shockID">ショックID</param>
        /// <param name="index">配列のインデックス</param>
        /// <returns>指定した配列の要素{double}を返す</returns>
        protected double D__Fac__Dbl(string outputName, string moduleName, string variableName, int scenarioID, int shockID, int index)
        {
            var aValue = this.D__Fac__Value(outputName, moduleName, variableName, scenarioID, shockID, index);
            string objectType = "double";
            double aOut;
            // ErrorParseFactor gets only the raw text and target type, so the error does not say
            // which output, module or variable was being read.
            if (!double.TryParse(aValue, out aOut)) { throw ErrorBuilder.ErrorParseFactor(aValue, objectType); }
            return aOut;
        }

        /// <summary>
        /// MULTI PURPOSE FACTORをDelverで行う
        /// </summary>
        /// <param name="outputName">アウトプット名</param>
        /// <param name="moduleName">モジュール名</param>
        /// <param name="variableName">モジュール値</param>
        /// <param name="scenarioID">シナリオID</param>
        /// <param name="shockID">ショックID</param>
        /// <param name="index">配列のインデックス</param>
        /// <returns>指定した配列の要素{int}を返す</returns>
        protected int D__Fac__Int(string outputName, string moduleName, string variableName, int scenarioID, int shockID, int index)
        {
            var aValue = this.D__Fac__Value(outputName, moduleName, variableName, scenarioID, shockID, index);
            string objectType = "int";
            int aOut;
            // Like the other int readers, decimal text fails here even if the double reader would
            // accept it.
            if (!int.TryParse(aValue, out aOut)) { throw ErrorBuilder.ErrorParseFactor(aValue, objectType); }
            return aOut;
        }

        /// <summary>
        /// MULTI PURPOSE FACTORをDelverで行う
        /// </summary>
        /// <param name="outputName">アウトプット名</param>
        /// <param name="moduleName">モジュール名</param>
        /// <param name="variableName">モジュール値</param>
        /// <param name="scenarioID">シナリオID</param>
        /// <param name="shockID">ショックID</param>
        /// <param name="index">配列のインデックス</param>
        /// <returns>指定した配列の要素を返す</returns>
        protected string D__Fac__Str(string outputName, string moduleName, string variableName, int scenarioID, int shockID, int index)
        {
            return this.D__Fac__Value(outputName, moduleName, variableName, scenarioID, shockID, index);
        }

        /// <summary>
        /// MULTI PURPOSE FACTORをDelverで行う
        /// </summary>
        /// <param name="outputName">アウトプット名</param>
        /// <param name="moduleName">モジュール名</param>
        /// <param name="variableName">モジュール値</param>
        /// <param name="scenarioID">シナリオID</param>
        /// <param name="shockID">ショックID</param>
        /// <param name="index">配列のインデックス</param>
        /// <returns>指定した配列の要素{bool}を返す</returns>
        protected bool D__Fac__Bool(string outputName, string moduleName, string variableName, int scenarioID, int shockID, int index)
        {
            var aValue = this.D__Fac__Value(outputName, moduleName, variableName, scenarioID, shockID, index);
            string objectType = "bool";
            bool aOut;
            // Bool factors go through the same TryBoolParse helper as inforce and assumption
            // values.
            if (!DelverLoader.Util.TryBoolParse(aValue, out aOut)) { throw ErrorBuilder.ErrorParseFactor(aValue, objectType); }
            return aOut;
        }

        /// <summary>
        /// スクリプトからアサンプションを取得するための補助メソッド
        /// </summary>
        protected string AssumptionValue1D(string name, int index)
        {
            // Returns the raw string with the same end clamping and exceptions as D__Asm__Value,
            // leaving any parsing to the caller.
            return this.D__Asm__Value(name, index);
        }

        /// <summary>
        /// スクリプトからアサンプションを取得するための補助メソッド
        /// </summary>
        protected string AssumptionValue2D(string name, int index, int index2)
        {
            // Same row check and column clamp as D__Asm__Value2d, returning unparsed text.
            return this.D__Asm__Value2d(name, index, index2);
        }

        /// <summary>
        /// スクリプトからインフォースを取得するための補助メソッド
        /// </summary>
        protected string InforceValue(string name)
        {
            // Goes straight to the inforce store with no parsing, so it is the only inforce reader
            // that cannot raise a parse error.
            return this.D__Inforce.GetValue(name);
        }


        /// <summary>
        /// スクリプトからファクターを取得するための補助メソッド
        /// </summary>
        protected string FactorValue(string outputName, string moduleName, string variableName, int scenarioID, int shockID, int index)
        {
            // Shares the null-factor, negative-index and null-element checks of D__Fac__Value.
            return this.D__Fac__Value(outputName, moduleName, variableName, scenarioID, shockID, index);
        }
    }
}
