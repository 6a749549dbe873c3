/*
 * Static, stateless helpers that generated scripts call instead of operators and built-in
 * functions. They cover integer and floating division, power, rounding, exp, log, abs, min, max
 * and clip, along with range-clamped sums, averages and dot products. There are also month-to-year
 * aggregation, a backward present-value recursion, the standard normal CDF and its inverse from
 * MathNet, and an IRR. The IRR finds the roots of the cash-flow polynomial as the eigenvalues of a
 * companion matrix.
 */
using System;
using System.Linq;
using System.Numerics;
using MathNet.Numerics.LinearAlgebra;
using MathNet.Numerics.LinearAlgebra.Double;
using MathNet.Numerics;
using MathNet.Numerics.Distributions;
using MathNet.Numerics.RootFinding;

namespace Delver
{
    /// <summary>
    /// 綜合的な演算を行う変数を作成する際のモジュール。Python端には出ない
    /// 基本的にUtilはスクリプトとして出力する値と強く結びついているが、こちらは新たな値を作成する
    /// </summary>
    public static class UF
    {
        /// <summary>
        /// 割り算を行う演算子「/」をDelverで表すために作る関数
        /// </summary>
        /// <param name="a">被除数</param>
        /// <param name="b">除数</param>
        /// <returns>aをbで除した商</returns>
        public static int D__DivInt(int a, int b)
        {
            // C# integer division truncates toward zero, so -7 / 2 gives -3, and b = 0 throws
            // DivideByZeroException.
            return a / b;
        }

        public static double D__DivDbl(double a, double b)
        {
            // The explicit check is needed because floating division by zero does not throw in C#;
            // it yields infinity or NaN.
            if (b == 0) { throw new DivideByZeroException(); }
            return a / b;
        }

        /// <summary>
        /// 冪乗を行う演算子「**」をDelverで表すために作る関数
        /// </summary>
        /// <param name="a">底</param>
        /// <param name="b">指数</param>
        /// <returns>aのb乗</returns>
        public static double D__Pow(double a, double b)
        {
            return Math.Pow(a, b);
        }

        /// <summary>
        /// 整数への丸め
        /// </summary>
        /// <param name="value">丸める対象</param>
        /// <returns>整数への丸め</returns>
        public static double D__Utl__Round0(double value)
        {
            return D__Utl__Round(value, 0);
        }

        /// <summary>
        /// 任意の桁に丸める処理
        /// </summary>
        public static double D__Utl__Round(double value, int digit)
        {
            // AwayFromZero sends halves outward: 2.5 becomes 3 and -2.5 becomes -3, where the
            // default banker's rounding would give 2 and -2.
            return Math.Round(value, digit, MidpointRounding.AwayFromZero);
        }

        /// <summary>
        /// Exp関数
        /// </summary>
        public static double D__Utl__Exp(double value)
        {
            return Math.Exp(value);
        }

        /// <summary>
        /// Ln関数
        /// </summary>
        public static double D__Utl__Log(double value)
        {
            // Natural logarithm: 0 gives negative infinity and negative input gives NaN, with no
            // exception.
            return Math.Log(value);
        }

        /// <summary>
        /// Abs関数（浮動小数）
        /// </summary>
        public static double D__Utl__Abs_Double(double value)
        {
            return Math.Abs(value);
        }

        /// <summary>
        /// Abs関数（整数）
        /// </summary>
        public static int D__Utl__Abs_Int(int value)
        {
            // Math.Abs on int.MinValue throws OverflowException because its positive counterpart
            // does not fit in an int.
            return Math.Abs(value);
        }

        /// <summary>
        /// Max関数(浮動小数)
        /// </summary>
        public static double D__Utl__Max_Double(double a, double b)
        {
            return Math.Max(a, b);
        }

        /// <summary>
        /// Max関数(浮動小数、3値)
        /// </summary>
        public static double D__Utl__Max_Double3(double a, double b, double c)
        {
            return Math.Max(Math.Max(a, b), c);
        }

        /// <summary>
        /// Max関数(整数)
        /// </summary>
        public static int D__Utl__Max_Int(int a, int b)
        {
            return Math.Max(a, b);
        }

        /// <summary>
        /// Max関数(整数、3値)
        /// </summary>
        public static int D__Utl__Max_Int3(int a, int b, int c)
        {
            return Math.Max(Math.Max(a, b), c);
        }

        /// <summary>
        /// Min関数(浮動小数)
        /// </summary>
        public static double D__Utl__Min_Double(double a, double b)
        {
            return Math.Min(a, b);
        }

        /// <summary>
        /// Min関数(浮動小数、3値)
        /// </summary>
        public static double D__Utl__Min_Double3(double a, double b, double c)
        {
            return Math.Min(Math.Min(a, b), c);
        }

        /// <summary>
        /// Min関数(整数)
        /// </summary>
        public static int D__Utl__Min_Int(int a, int b)
        {
            return Math.Min(a, b);
        }

        /// <summary>
        /// Min関数(整数、3値)
        /// </summary>
        public static int D__Utl__Min_Int3(int a, int b, int c)
        {
            return Math.Min(Math.Min(a, b), c);
        }

        /// <summary>
        /// Clip関数(浮動小数)
        /// </summary>
        public static double D__Utl__Clip_Double(double a, double mn, double mx)
        {
            // Bounds are checked before the value; with mn equal to mx the result is always that
            // bound, and Clip(5, 0, 3) returns 3.
            if ( mn > mx) { throw new ArgumentException("mnがmxより大きい値となっています"); }
            if (a <= mn) { return mn; }
            if (a >= mx) { return mx; }
            return a;
        }

        /// <summary>
        /// Clip関数(整数)
        /// </summary>
        public static int D__Utl__Clip_Int(int a, int mn, int mx)
        {
            if ( mn > mx) { throw new ArgumentException("mnがmxより大きい値となっています"); }
            if (a <= mn) { return mn; }
            if (a >= mx) { return mx; }
            return a;
        }

        /// <summary>
        /// 配列の和（Sum関数）。配列全てを合計する
        /// </summary>
        /// <param name="ary">double型の配列</param>
        /// <returns>配列の和</returns>
        public static double D__Utl__Sum(double[] ary)
        {
            // An empty array gives last = -1, so the range helper returns 0.
            return D__Utl__Sum_Range(ary, 0, ary.Length - 1);
        }

        /// <summary>
        /// 配列の和（Sum関数）。指定した範囲のみ配列を合計する
        /// </summary>
        /// <param name="ary">double型の配列</param>
        /// <param name="start">初めのインデックス</param>
        /// <param name="last">末尾のインデックス</param>
        /// <returns>配列の和</returns>
        public static double D__Utl__Sum_Range(double[] ary, int start, int last)
        {
            start = Math.Max(start, 0);
            // Both ends are clamped into the array: for length 5, start -2 and last 10 become 0
            // and 4.
            last = Math.Min(last, ary.Length - 1);
            if (start > last) { return 0; }
            double sum = 0;
            for (int i = start; i <= last; i++) { sum += ary[i]; }
            return sum;
        }

        /// <summary>
        /// 配列の平均（Average関数）。配列全てを平均する
        /// </summary>
        /// <param name="ary">double型の配列</param>
        /// <returns>配列の平均</returns>
        public static double D__Utl__Average(double[] ary)
        {
            return D__Utl__Average_Range(ary, 0, ary.Length - 1);
        }

        /// <summary>
        /// 配列の平均（Average関数）。指定した範囲のみ配列を平均する
        /// </summary>
        /// <param name="ary">double型の配列</param>
        /// <param name="start">初めのインデックス</param>
        /// <param name="last">末尾のインデックス</param>
        /// <returns>配列の平均</returns>
        public static double D__Utl__Average_Range(double[] ary, int start, int last)
        {
            start = Math.Max(start, 0);
            last = Math.Min(last, ary.Length - 1);
            // An empty or inverted range returns 0 instead of dividing by a zero count. For [2, 4,
            // 6] with range 1..5, the range clamps to 1..2 and the result is (4 + 6) / 2 = 5.
            if (start > last) { return 0; }
            int count = last - start + 1; double sum = 0;
            for (int i = start; i <= last; i++) { sum += ary[i]; }
            sum /= count;
            return sum;
        }


        /// <summary>
        /// 二つの配列の内積。配列全てを計算する
        /// </summary>
        /// <param name="ary1">double型の配列</param>
        /// <param name="ary2">ary1と同じ要素数を持つdouble型配列</param>
        /// <returns>内積</returns>
        public static double D__Utl__Sum_Product(double[] ary1, double[] ary2)
        {
            // The length check comes first so that differing arrays fail rather than being
            // silently cut to the shorter one.
            if (ary1.Length != ary2.Length) { throw new ArgumentException("ary1とary2の要素の数が一致しません"); }
            int length = ary1.Length;
            return D__Utl__Sum_Product_Range(ary1, ary2, 0, length - 1);
        }

        /// <summary>
        /// 二つの配列の内積。指定した範囲のみ計算する
        /// </summary>
        /// <param name="ary1">double型の配列</param>
        /// <param name="ary2">ary1と同じ次数を持つdouble型配列</param>
        /// <param name="start">初めのインデックス</param>
        /// <param name="last">末尾のインデックス</param>
        /// <returns>内積</returns>
        public static double D__Utl__Sum_Product_Range(double[] ary1, double[] ary2, int start, int last)
        {
            // Checked again because the range form can be called directly.
            if (ary1.Length != ary2.Length) { throw new ArgumentException("ary1とary2の要素の数が一致しません"); }
            start = Math.Max(start, 0);
            last = Math.Min(last, ary1.Length - 1);
            if (start > last) { return 0; }
            double sum = 0;
            for (int i = start; i <= last; i++) { sum += ary1[i] * ary2[i]; }
            return sum;
        }

        /// <summary>
        /// 月毎の配列を年次の配列にする
        /// </summary>
        /// <param name="ary">1年の長さを12倍した長さを持つ配列</param>
        /// <param name="yearsLast">最後の年</param>
        /// <returns>要素数がyearsLast+1で、その年に対応する年次として
        ///加算を行った配列</returns>
        public static double[] D__Utl__To_Annual(double[] ary, int yearsLast)
        {
            var result = new double[yearsLast + 1];
            // 最後の年をカウントする。
            for (int i = 0; i < ary.Length; i++)
            {
                // Element 0 forms year 0 by itself, then each block of 12 forms the next year: i
                // 12 gives (11 / 12) + 1 = 1, and i 13 gives 2. Months past yearsLast are dropped.
                int year = i== 0 ? 0 : (i - 1) / 12 + 1;
                if (0 <= year && year <= yearsLast)
                {
                    result[year] += ary[i];
                }                
            }
            return result;
        }

        /// <summary>
        /// 月毎の配列を年次の配列にする
        /// </summary>
        /// <param name="ary">1年の長さを12倍した長さを持つ配列</param>
        /// <param name="yearsLast">最後の年</param>
        /// <param name="years">年を格納する配列</param>
        /// <returns>要素数がyearsLast+1で、その年に対応する年次として
        ///加算を行った配列</returns>
        public static double[] D__Utl__To_Annual_With_Years(double[] ary, int yearsLast, int[] years)
        {
            if (ary.Length != years.Length) { throw new ArgumentException("aryとyearsの要素の数が一致しません"); }
            var result = new double[yearsLast + 1];
            // 最後の年をカウントする。
            for (int i = 0; i < ary.Length; i++)
            {
                int year = years[i];
                // The caller supplies each element's year; elements whose year is outside
                // 0..yearsLast are ignored, and several elements may add into the same year.
                if (0 <= year && year <= yearsLast) { result[year] += ary[i]; }
            }
            return result;
        }

        /// <summary>
        /// 現在価値を戻す
        /// </summary>
        /// <param name="cf">double配列, キャッシュフローの列</param>
        /// <param name="disc">double配列, 割引の列, ディスカウントファクター</param>
        /// <param name="cfDisc">double配列, キャッシュフローディスカウント</param>
        /// <returns>cfの長さのdouble配列、現在価値を戻す</returns>
        public static double[] D__Utl__PV(double[] cf, double[] disc, double[] cfDisc)
        {
            // The value at i is cf[i+1] * cfDisc[i+1] / disc[i] plus result[i+1] * disc[i+1] /
            // disc[i], computed from the end backward. disc and cfDisc must be at least as long as
            // cf. The last element stays 0, and so does any element whose disc[i] is not positive.
            // For cf [0, 10, 20] with disc and cfDisc both [1, 0.9, 0.8], this gives 17.78 at
            // index 1 and 9 + 16 = 25 at index 0.
            double[] result = new double[cf.Length];

            //逆の順番で現在価値を求める
            for (int i = result.Length - 1; i >= 0; i--)
            {
                //計算の必要性はないかどうか、最後期であったりデフォルトの存在
                if (i < result.Length - 1 && disc[i] > 0d)
                {
                    //最後期のPVは考え不要
                    double pvFactor = cfDisc[i + 1] / disc[i];
                    double cfFactor = disc[i + 1] / disc[i];
                    result[i] += cf[i + 1] * pvFactor;
                    result[i] += result[i + 1] * cfFactor;
                }
            }
            return result;
        }

        public static double D__Utl__NormsDist(double z)
        {
            // Cumulative probability of the standard normal, mean 0 and deviation 1, at z.
            return Normal.CDF(0, 1, z);
        }

        public static double D__Utl__NormsInv(double p)
        {
            // Inverse of the above, giving the z whose cumulative probability is p.
            return Normal.InvCDF(0, 1, p);
        }

        /// <summary>
        /// IRR (Internal Rate of Return) 計算
        /// </summary>
        /// <param name="ary">IRRを計算するキャッシュフロー列</param>
        /// <returns>キャッシュフロー列のIRR</returns>
        public static double D__Utl__IRR(double[] ary)
        {
            // Flows whose magnitude is below eps count as zero when trimming the ends.
            var eps = 0.0000000001;
            var errorNegative = -100;
            var errorPositive = 100;
            Func<double, bool> judgeEps = a => { return Math.Abs(a) < eps; };
            Func<double> checkPositiveNegative = () =>
            {
                // Fallback result: 100 when the flows sum to a positive amount, otherwise -100,
                // including a sum of exactly 0.
                if (ary.Sum() > 0) { return errorPositive; }
                return errorNegative;
            };

            //前後の０を除き、逆順にした「連続」配列を作る
            var ary2 = ary.SkipWhile(judgeEps)
                .Reverse().SkipWhile(judgeEps).ToList();
            // ary2 holds the flows with near-zero entries trimmed from both ends, in reverse
            // order. For example, [-100, 0, 110, 0] becomes [110, 0, -100], so ary2[0] is the last
            // non-zero flow and serves as the leading polynomial coefficient.
            var cfCount = ary2.Count;

            // With fewer than two non-zero-bounded flows, there is no polynomial to solve, so the
            // sign fallback is used.
            if (cfCount <= 1)
            {
                return checkPositiveNegative();
            }

            // The first row of the companion matrix holds the other coefficients divided by the
            // leading one and negated, so the eigenvalues are the discount factors x = 1/(1+r)
            // that make the flows sum to zero. For [-100, 110], the matrix is [100/110].
            var companionFirstRow = Enumerable.Range(1, cfCount - 1).Select(i => { return -ary2[i] / ary2[0]; }).ToArray();
            var companionMatrix = new double[cfCount - 1, cfCount - 1];

            for (int i = 0; i < cfCount - 1; i++)
            {
                for (int j = 0; j < cfCount - 1; j++)
                {
                    // Ones on the subdiagonal complete the companion form; every other entry below
                    // row 0 is zero.
                    if (i == 0) { companionMatrix[i, j] = companionFirstRow[j]; }
                    else if (i == j + 1) { companionMatrix[i, j] = 1; }
                    else { companionMatrix[i, j] = 0; }
                }
            }

            var eigenDec = DenseMatrix.OfArray(companionMatrix).Evd();
            // Only eigenvalues that MathNet reports as real and non-negative are kept, each turned
            // into a rate by 1/x - 1. For [-100, 110], x = 0.909 gives r = 0.1. An x of 0 becomes
            // infinity and sorts last.
            var values = eigenDec.EigenValues.ToList().Where(a => a.IsRealNonNegative()).Select(a => a.Real).Select(a => 1 / a - 1).ToList();
            // When several roots remain, the rate nearest zero is chosen.
            values.Sort((x, y) => Math.Abs(x).CompareTo(Math.Abs(y)));
            if (values.Count > 0)
            {
                var irr = values[0];
                // Even the chosen rate is rejected if its magnitude is 100 or more, and the code
                // falls back to the sign result.
                if (Math.Abs(irr) < 100) { return irr; }
            }

            return checkPositiveNegative();
        }
    }
}
