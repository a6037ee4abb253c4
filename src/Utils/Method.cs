/*
 * General helpers: a binary-serialization deep copy, number-to-text formatting that chooses fixed
 * or general notation by magnitude and joins arrays with '|', and a dictionary that keeps a list
 * of values per key.
 */
using System.Collections.Generic;
using System.Text;
using System.IO;
using BRABEREN.Management;
using System.Runtime.Serialization.Formatters.Binary;

namespace BRABEREN.Utils
{
    /// <summary>
    /// 方法类，内含一些静态的扩展方法，可以用于一般常见层面的运用
    /// </summary>
    public static class Method
    {

        #region 通用
        /// <summary>
        /// 深度拷贝, 里面不可包含任何指针
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="obj"></param>
        /// <returns></returns>
        public static T DeepCopyByBinary<T>(this T obj)
        {
            // Serializes into memory, rewinds to the start and deserializes, so the returned graph
            // shares no references with obj; every type in the graph must be marked serializable
            // or BinaryFormatter throws.
            object retval;
            using (MemoryStream ms = new MemoryStream())
            {
                BinaryFormatter bf = new BinaryFormatter();
                bf.Serialize(ms, obj);
                ms.Seek(0, SeekOrigin.Begin);
                retval = bf.Deserialize(ms);
                ms.Close();
            }
            return (T)retval;
        }
        #endregion


        /// <summary>
        /// Bounds are exclusive: only magnitudes strictly between 10000 and 1E+10 use fixed
        /// notation.
        /// </summary>
        private const double precisionMin = 10000; //保留三位小数
        private const double _precisionMin = -10000; //保留三位小数

        private const double precisionMax = 1E+10;
        private const double _precisionMax = -1E+10;

        /// <summary>
        /// int型转换成字符串, 保留整形
        /// </summary>
        /// <returns></returns>
        public static string Number2String(int value)
        {
            return value.ToString("D");
        }

        /// <summary>
        /// double型转换成字符串, 保留三位小数或有效数字为5位(科学记数法)
        /// </summary>
        /// <returns></returns>
        public static string Number2String(double value, string noneValueStr = "NaN")
        {
            if (double.IsNaN(value))
                return noneValueStr;

            // Example: 12345.6789 gives "12345.679"; 3.14159 gives "3.1416" and 1E+12 gives
            // "1E+12" through G5; exactly 10000 falls to G5 and gives "10000".
            if ((value > precisionMin && value < precisionMax) || (value > _precisionMax && value < _precisionMin))
                return value.ToString("F3");

            return value.ToString("G5");
        }

        public static string NumberArray2String(double[] values, string noneValueStr = "NaN")
        {
            if (values == null || values.Length == 0)
                return "";

            // Capacity guesses about 12 characters per value and only avoids regrowth.
            var sb = new StringBuilder(values.Length * 12);

            for (int i = 0; i < values.Length; i++)
            {
                sb.Append(Number2String(values[i], noneValueStr));
                sb.Append("|");
            }
            // Drops the trailing separator, so [1.5, NaN] becomes "1.5|NaN"; null or empty input
            // returned earlier, so a character always exists here.
            sb.Remove(sb.Length - 1, 1);
            return sb.ToString();
        }


    }

    /// <summary>
    /// 多值字典
    /// </summary>
    /// <typeparam name="TKey"></typeparam>
    /// <typeparam name="TValue"></typeparam>
    public class MultiValueDictionary<TKey, TValue> : Dictionary<TKey, List<TValue>>
    {
        /// <summary>
        /// Creates the key's list on first use, then appends, so duplicate values under one key are
        /// all kept.
        /// </summary>
        public void Add(TKey key, TValue value)
        {
            List<TValue> values;
            if (!TryGetValue(key, out values))
            {
                values = new List<TValue>();
                Add(key, values);
            }

            values.Add(value);
        }

        /// <summary>
        /// 删除列表中的一项TValue，不删除对应的列表
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        public void Remove(TKey key, TValue value)
        {
            List<TValue> values;
            if (!TryGetValue(key, out values))
                return;

            // List.Remove drops only the first equal item and leaves the list in place even when
            // it becomes empty; a missing key is ignored.
            values.Remove(value);
        }
    }



}
