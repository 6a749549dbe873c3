/*
 * Stores the result of one calculated variable, tagged with its module name and variable name. A
 * RecordScalar<T> holds one value and a RecordArray<T> holds a series indexed by time step. The
 * static Create overloads pick the subclass from the argument type, for int, double, string and
 * bool. RecordAvg collapses the records of one variable from several scenarios into one new
 * record. It dispatches on the runtime type of the first record, casts the whole list to that
 * type, and averages int, double and bool values into double. For strings it keeps the first
 * record's value.
 */
using System.Collections.Generic;
using System.Linq;

namespace Delver
{
	/// <summary>
	/// Recordクラスは、一つの変数の結果を格納するためのクラス。
	/// 連続した値を持つ場合は、RecordArrayを使う。
	/// </summary>
	public abstract class Record
	{
		/// <summary>モジュール名</summary>
		public string ModuleName;

		/// <summary>変数名</summary>
		public string Name;

		/// <summary>ScalarかArrayか</summary>
		public abstract bool IsScalar { get; }

		/// <summary>値の文字列表現</summary>
		/// <returns>値の文字列表現</returns>
		public abstract string ValueToString();

		/// <summary>値の文字列表現</summary>
		/// <param name="index">値の時系列</param>
		/// <returns>値の文字列表現</returns>
		public abstract string ValueToString(int index);

		/// <summary>配列をクローンする</summary>
		/// <typeparam name="T">本来の配列型</typeparam>
		/// <param name="ary">クローン対象</param>
		/// <returns>クローンの配列</returns>
		public static T[] Clone<T>(T[] ary)
		{
			// Array.Clone makes a shallow copy and returns object, so the cast restores the
			// element type. The record then never shares its array with the caller.
			return (T[])ary.Clone();
		}

		//Create
		/// <summary>整数の配列からRecordを作成する</summary>
		/// <param name="moduleName">モジュール名</param>
		/// <param name="name">変数名</param>
		/// <param name="values">値</param>
		/// <returns>Record</returns>
		public static Record Create(string moduleName, string name, int[] values)
		{
			// Values receives a copy, so later writes to the caller's array do not change the
			// record.
			var record = new RecordArray<int>()
			{
				ModuleName = moduleName,
				Name = name,
				Values = Clone(values),
			};
			return record;
		}

		/// <summary>実数の配列からRecordを作成する</summary>
		/// <param name="moduleName">モジュール名</param>
		/// <param name="name">変数名</param>
		/// <param name="values">値</param>
		/// <returns>Record</returns>
		public static Record Create(string moduleName, string name, double[] values)
		{
			var record = new RecordArray<double>()
			{
				ModuleName = moduleName,
				Name = name,
				Values = Clone(values),
			};
			return record;
		}

		/// <summary>文字列の配列からRecordを作成する</summary>
		/// <param name="moduleName">モジュール名</param>
		/// <param name="name">変数名</param>
		/// <param name="values">値</param>
		/// <returns>Record</returns>
		public static Record Create(string moduleName, string name, string[] values)
		{
			var record = new RecordArray<string>()
			{
				ModuleName = moduleName,
				Name = name,
				Values = Clone(values),
			};
			return record;
		}

		/// <summary>真偽値の配列からRecordを作成する</summary>
		/// <param name="moduleName">モジュール名</param>
		/// <param name="name">変数名</param>
		/// <param name="values">値</param>
		/// <returns>Record</returns>
		public static Record Create(string moduleName, string name, bool[] values)
		{
			var record = new RecordArray<bool>()
			{
				ModuleName = moduleName,
				Name = name,
				Values = Clone(values),
			};
			return record;
		}

		/// <summary>整数からRecordを作成する</summary>
		/// <param name="moduleName">モジュール名</param>
		/// <param name="name">変数名</param>
		/// <param name="value">値</param>
		/// <returns>Record</returns>
		public static Record Create(string moduleName, string name, int value)
		{
			var record = new RecordScalar<int>()
			{
				ModuleName = moduleName,
				Name = name,
				Value = value,
			};
			return record;
		}

		/// <summary>実数からRecordを作成する</summary>
		/// <param name="moduleName">モジュール名</param>
		/// <param name="name">変数名</param>
		/// <param name="value">値</param>
		/// <returns>Record</returns>
		public static Record Create(string moduleName, string name, double value)
		{
			var record = new RecordScalar<double>()
			{
				ModuleName = moduleName,
				Name = name,
				Value = value,
			};
			return record;
		}

		/// <summary>文字列からRecordを作成する</summary>
		/// <param name="moduleName">モジュール名</param>
		/// <param name="name">変数名</param>
		/// <param name="value">値</param>
		/// <returns>Record</returns>
		public static Record Create(string moduleName, string name, string value)
		{
			var record = new RecordScalar<string>()
			{
				ModuleName = moduleName,
				Name = name,
				Value = value,
			};
			return record;
		}

		/// <summary>真偽値からRecordを作成する</summary>
		/// <param name="moduleName">モジュール名</param>
		/// <param name="name">変数名</param>
		/// <param name="value">値</param>
		/// <returns>Record</returns>
		public static Record Create(string moduleName, string name, bool value)
		{
			var record = new RecordScalar<bool>()
			{
				ModuleName = moduleName,
				Name = name,
				Value = value,
			};
			return record;
		}

		//平均
		/// <summary>平均に変換したRecordを作る</summary>
		/// <param name="records">入力</param>
		/// <returns>1つに平均化されたRecord</returns>
		public static Record RecordAvg(List<Record> records)
		{
			// Only the first record's type is tested. Every other record must have the same
			// concrete type, or CastAll throws InvalidCastException. An empty list fails here with
			// ArgumentOutOfRangeException.
			var head = records[0];
			if (head is RecordScalar<string>)
			{
				return RecordAvg(CastAll<RecordScalar<string>>(records));
			}
			else if (head is RecordScalar<bool>)
			{
				return RecordAvg(CastAll<RecordScalar<bool>>(records));
			}
			else if (head is RecordScalar<int>)
			{
				return RecordAvg(CastAll<RecordScalar<int>>(records));
			}
			else if (head is RecordScalar<double>)
			{
				return RecordAvg(CastAll<RecordScalar<double>>(records));
			}

			else if (head is RecordArray<string>)
			{
				return RecordAvg(CastAll<RecordArray<string>>(records));
			}
			else if (head is RecordArray<bool>)
			{
				return RecordAvg(CastAll<RecordArray<bool>>(records));
			}
			else if (head is RecordArray<int>)
			{
				return RecordAvg(CastAll<RecordArray<int>>(records));
			}
			else if (head is RecordArray<double>)
			{
				return RecordAvg(CastAll<RecordArray<double>>(records));
			}
			else
			{
				// Reached for any element type other than string, bool, int or double, in either
				// the scalar or the array form.
				throw new System.InvalidOperationException("想定外のRecord型");
			}
		}

		/// <summary>平均に変換したRecordを作る</summary>
		/// <param name="records">入力</param>
		/// <returns>1つに平均化されたRecord</returns>
		public static Record RecordAvg(List<RecordScalar<int>> records)
		{
			var head = records[0];
			// Values are widened to double before averaging, so the result is a double record. For
			// example, 1, 2 and 2 give 5/3 ≈ 1.667. The module and variable names come from the
			// first record.
			var avg = System.Linq.Enumerable.Average(records.Select(r => (double)r.Value));
			return Create(head.ModuleName, head.Name, avg);
		}

		/// <summary>平均に変換したRecordを作る</summary>
		/// <param name="records">入力</param>
		/// <returns>1つに平均化されたRecord</returns>
		public static Record RecordAvg(List<RecordScalar<double>> records)
		{
			var head = records[0];
			var avg = System.Linq.Enumerable.Average(records.Select(r => r.Value));
			return Create(head.ModuleName, head.Name, avg);
		}

		/// <summary>平均に変換したRecordを作る</summary>
		/// <param name="records">入力</param>
		/// <returns>1つに平均化されたRecord</returns>
		public static Record RecordAvg(List<RecordScalar<string>> records)
		{
			//平均ができないので、最初のものをそのまま返す
			var head = records[0];
			// No average exists for text, so the result is a new record carrying only the first
			// record's value. All other records are ignored.
			return Create(head.ModuleName, head.Name, head.Value);
		}

		/// <summary>平均に変換したRecordを作る</summary>
		/// <param name="records">入力</param>
		/// <returns>1つに平均化されたRecord</returns>
		public static Record RecordAvg(List<RecordScalar<bool>> records)
		{
			//真偽値を実数に変換して平均
			var head = records[0];
			// true counts as 1.0 and false as 0.0, so the result is the fraction of true values.
			// For example, true, false, true, true gives 0.75.
			var avg = System.Linq.Enumerable.Average(records.Select(r => r.Value ? 1.0 : 0.0));
			return Create(head.ModuleName, head.Name, avg);
		}

		/// <summary>平均に変換したRecordを作る</summary>
		/// <param name="records">入力</param>
		/// <returns>1つに平均化されたRecord</returns>
		public static Record RecordAvg(List<RecordArray<int>> records)
		{
			var head = records[0];
			// The output length follows the first record. Element i is read from every record, so
			// a shorter record throws IndexOutOfRangeException, and a longer record's extra steps
			// are dropped. For example, [1,2] and [3,4] give [2.0,3.0].
			var avg = new double[head.Values.Length];
			for (int i = 0; i < avg.Length; i++)
			{
				// Average runs immediately inside each pass of the loop, so the lambda always sees
				// the current value of i.
				avg[i] = System.Linq.Enumerable.Average(records.Select(r => (double)r.Values[i]));
			}
			return Create(head.ModuleName, head.Name, avg);
		}

		/// <summary>平均に変換したRecordを作る</summary>
		/// <param name="records">入力</param>
		/// <returns>1つに平均化されたRecord</returns>
		public static Record RecordAvg(List<RecordArray<double>> records)
		{
			var head = records[0];
			var avg = new double[head.Values.Length];
			for (int i = 0; i < avg.Length; i++)
			{
				avg[i] = System.Linq.Enumerable.Average(records.Select(r => r.Values[i]));
			}
			return Create(head.ModuleName, head.Name, avg);
		}

		/// <summary>平均に変換したRecordを作る</summary>
		/// <param name="records">入力</param>
		/// <returns>1つに平均化されたRecord</returns>
		public static Record RecordAvg(List<RecordArray<string>> records)
		{
			//平均ができないので、最初のものをそのまま返す
			var head = records[0];
			// Create clones head.Values, so the result does not share its array with the first
			// record.
			return Create(head.ModuleName, head.Name, head.Values);
		}

		/// <summary>平均に変換したRecordを作る</summary>
		/// <param name="records">入力</param>
		/// <returns>1つに平均化されたRecord</returns>
		public static Record RecordAvg(List<RecordArray<bool>> records)
		{
			//真偽値を実数に変換して平均
			var head = records[0];
			var avg = new double[head.Values.Length];
			for (int i = 0; i < avg.Length; i++)
			{
				// Each time step becomes the fraction of records that are true at that step.
				avg[i] = System.Linq.Enumerable.Average(records.Select(r => r.Values[i] ? 1.0 : 0.0));
			}
			return Create(head.ModuleName, head.Name, avg);
		}

		/// <summary>キャストする</summary>
		/// <typeparam name="T">最後の型</typeparam>
		/// <param name="rs">Record型の配列</param>
		/// <returns>最後の型の配列</returns>
		internal static List<T> CastAll<T>(List<Record> rs)
		{
			// Cast checks each element as ToList enumerates it, so a mismatch throws
			// InvalidCastException before the list is returned.
			return rs.Cast<T>().ToList();
		}
	}

	/// <summary>単値に対して、値を格納するRecordのクラス</summary>
	/// <typeparam name="T">値が実数か、整数か、文字列か、真偽値か</typeparam>
	public class RecordScalar<T>
		:Record
		{
		/// <summary>値</summary>
		public T Value;

		/// <summary>ScalarかArrayか</summary>
		public override bool IsScalar
		{
			get
			{
				return true;
			}
		}

		/// <summary>値の文字列表現</summary>
		/// <returns>値の文字列表現</returns>
		public override string ValueToString()
		{
			// Only a reference type such as string can be null here. A null value prints as an
			// empty string.
			if (Value != null)
			{
				return Value.ToString();
			}
			else
			{
				return string.Empty;
			}
		}

		/// <summary>値の文字列表現</summary>
		/// <param name="index">値の時系列</param>
		/// <returns>値の文字列表現</returns>
		public override string ValueToString(int index)
		{
			// The index is ignored because a scalar has the same value at every time step.
			return Value.ToString();
		}
	}

	/// <summary>連続した値に対して、値を格納するRecordのクラス</summary>
	/// <typeparam name="T">値が実数か、整数か、文字列か、真偽値か</typeparam>
	public class RecordArray<T>
		:Record
	{
		/// <summary>値</summary>
		public T[] Values;
		
		/// <summary>ScalarかArrayか</summary>
		public override bool IsScalar
		{
			get
			{
				return false;
			}
		}

		/// <summary>値の文字列表現</summary>
		/// <returns>値の文字列表現</returns>
		public override string ValueToString()
		{
			// Each element becomes its ToString text, with null shown as an empty string, and the
			// sequence is passed to Util.TabSep.
			return Util.TabSep(System.Linq.Enumerable.Select(Values, v => v == null ? string.Empty : v.ToString()));
		}

		/// <summary>値の文字列表現</summary>
		/// <param name="index">値の時系列</param>
		/// <returns>値の文字列表現</returns>
		public override string ValueToString(int index)
		{
			// An empty series returns null rather than an empty string.
			if (Values.Length == 0)
			{
				return null;
			}
			// An index past the end is clamped to the last element. For example, with Length 5,
			// index 8 reads element 4.
			index = System.Math.Min(index, Values.GetLength(0) - 1);
			return Values[index].ToString();
		}
	}
}
