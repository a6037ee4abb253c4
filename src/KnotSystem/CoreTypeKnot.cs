/*
 * Parameter knots store a value or an array of values: a struct array, a table of measured
 * columns, a measured double, or a string array. Every setter first stores the new data, then
 * calls ChangeDetected, and then raises a property-changed notification. ChangeDetected compares
 * the knot with its SourceBuffer through Equal and calls AddModi or RemoveModi to match. When
 * Equal gets a differences list, it adds a line of the form "FullName:(Value)" followed by this
 * knot's values, an arrow, and the other knot's values. Measured kinds delegate unit conversion to
 * Measurement. Their comparisons run in a default unit, so changing the display unit never marks
 * them modified.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using BRABEREN.UnitSystem;
using BRABEREN.Utils;

// 设计目的：唯一对接dbc元层级

namespace BRABEREN.KnotSystem
{
    /// <summary>
    /// 参数型KNOT，包含Dimension, DataType属性。
    /// </summary>
    [Serializable]
    public sealed partial class Parameter<T> : CompleteKnot where T : struct
    {
        static Parameter()
        {
        }

        public Parameter(string name) : base(name) { }

        /// <summary>
        /// Assigning through Value means change tracking and the "Value" notification run during
        /// construction as well.
        /// </summary>
        public Parameter(string name, T initial_value, bool isDefault = false) : this(name)
        {
            Value = initial_value;

            if (isDefault) SetDefault(initial_value);
        }

        /// <summary>
        /// The array goes through the ValueArray setter, so the caller's array is cloned and never
        /// aliased.
        /// </summary>
        public Parameter(string name, T[] initial_value, bool isDefault = false) : this(name)
        {
            ValueArray = initial_value;

            if (isDefault) SetDefault(initial_value);
        }

        /// <summary>
        /// A null array means no value, and Count reports 0. An empty array also gives Count 0, but
        /// SequenceCompare treats it as different from null.
        /// </summary>
        private T[] data;
        /// <summary>
        /// A snapshot kept only for IsDefault. It is separate from data, so later writes to Value
        /// leave it untouched.
        /// </summary>
        private T[] data_default = null;

        /// <summary>
        /// Returns the live array, not a copy, so Equal can compare two knots without cloning.
        /// Writing into it changes this knot without going through ChangeDetected.
        /// </summary>
        internal T[] GetArrayRef() { return data; }

        public int Count { get { return data == null ? 0 : data.Length; } }

        /// <summary>
        /// Array.Resize keeps a matching prefix, but the loop overwrites every slot anyway. For
        /// example, Fill(3, v) on any prior data yields [v, v, v]. Fill(0, v) leaves an empty
        /// array, not null. Only modification state is updated here; no property notification is
        /// raised.
        /// </summary>
        public void Fill(int number, T val)
        {
            Array.Resize(ref data, number);

            for (int i = 0; i < number; i++) data[i] = val;

            ChangeDetected();
        }

        /// <summary>
        /// A scalar view of data. It reads null when data is empty and throws when data holds more
        /// than one element.
        /// </summary>
        public T? Value
        {
            get
            {
                if (Count == 1) return data[0];
                else if (Count == 0) return null;
                else throw new AccessViolationException("Beyond the Array Dimension");
            }
            set
            {
                if (!value.HasValue) data = null;
                else
                {
                    // A one-element array is reused. Any other length, including a longer array,
                    // is replaced, so setting Value on a 3-element knot leaves exactly [value].
                    if (Count != 1) data = new T[1];
                    data[0] = value.Value;
                }

                ChangeDetected();
                PropertyChangedNotify("Value");
            }
        }

        public T[] ValueArray
        {
            // Cloning on both get and set keeps callers from aliasing the stored array.
            get { return data == null ? null : (T[])data.Clone(); }
            set
            {
                if (value == null) data = null;
                else data = (T[])value.Clone();

                ChangeDetected();
                PropertyChangedNotify("ValueArray");
            }
        }

        /// <summary>
        /// Records a default only. The current value is not changed.
        /// </summary>
        public void SetDefault(T value)
        {
            data_default = new T[1] { value };
            HasDefault = true;
        }

        /// <summary>
        /// A null argument removes the default, so HasDefault becomes false and IsDefault reads
        /// false.
        /// </summary>
        public void SetDefault(T[] value)
        {
            if (value == null)
            {
                data_default = null;
                HasDefault = false;
            }
            else
            {
                data_default = (T[])value.Clone();
                HasDefault = true;
            }
        }
        public bool HasDefault { get; private set; }
        /// <summary>
        /// Compares element by element against the stored default. Without a default this is always
        /// false.
        /// </summary>
        public bool IsDefault { get { return HasDefault ? SequenceCompare(data, data_default) : false; } }
        /// <summary>
        /// 值型数组、字典、
        /// </summary>
        public override KnotObjType Category
        {
            // Only bool and int map to a category. Any other struct T throws whenever Category is
            // read.
            get
            {
                Type type_info = typeof(T);
                if (type_info == typeof(bool)) return KnotObjType.PARAMBOOL;
                else if (type_info == typeof(int)) return KnotObjType.PARAMINT;

                throw new ArgumentException("T must be a bool/int/string type.");
            }
        }
        private void ChangeDetected()
        {
            // Without a SourceBuffer there is no baseline, so the modification flag is left as it
            // is.
            if (SourceBuffer == null) return;

            // A null list tells Equal to skip building the difference text, since only the boolean
            // result is needed here.
            List<string> res = null;
            if (Equal(SourceBuffer, ref res))
                RemoveModi();
            else
                AddModi();
        }

        protected override bool Equal(Knot another, ref List<string> differences)
        {
            // The other knot must be a Parameter<T> of the same T. Otherwise the cast yields null
            // and the next line throws.
            Parameter<T> d = another as Parameter<T>;

            T[] arr = d.GetArrayRef();

            if (SequenceCompare(data, arr)) return true;

            if (differences != null)
            {
                StringBuilder st = new StringBuilder(512);
                st.Append(FullName);
                st.Append(":(Value)");

                st.Append(data != null ? string.Join("|", data) : "");
                st.Append("→");
                st.Append(arr != null ? string.Join("|", arr) : "");

                differences.Add(st.ToString());
            }

            return false;
        }
        /// <summary>
        /// Two nulls are equal, but null and an empty array are not. Arrays are compared with
        /// SequenceEqual under the default equality of T.
        /// </summary>
        private bool SequenceCompare(T[] v1, T[] v2)
        {
            if (v1 == null && v2 == null) return true;
            if (v1 != null && v2 != null && v1.SequenceEqual(v2)) return true;
            return false;
        }
    }

    /// <summary>
    /// 参数型KNOT，包含Dimension, DataType属性。
    /// </summary>
    [Serializable]
    public class ParameterDataTable : CompleteKnot
    {
        /// <summary>
        /// Fixed by the length of Names at construction and used as the stride of the flat Value
        /// layout.
        /// </summary>
        private readonly int columnCount;
        /// <summary>
        /// One Measurement per column. Each holds that column's values and its own current unit.
        /// </summary>
        private readonly Measurement[] measurements;


        /// <summary>
        /// Maps a column name to its position. Dictionary.Add throws on a duplicate name, and
        /// MeasureTypes must have at least as many entries as Names.
        /// </summary>
        private readonly Dictionary<string, int> name2index;

        public ParameterDataTable(string[] Names, Measure[] MeasureTypes)
        {
            columnCount = Names.Length;

            measurements = new Measurement[ColumnCount];
            for (int i = 0; i < ColumnCount; i++)
                measurements[i] = new Measurement(MeasureTypes[i]);

            name2index = new Dictionary<string, int>();
            for (int i = 0; i < ColumnCount; i++)
                name2index.Add(Names[i], i);
        }

        public short CurrentUnitId(int i)
        {
            return measurements[i].CurrentUnitId;
        }
        /// <summary>
        /// Only the display unit changes. Equal converts both sides to the default unit, so no
        /// change tracking is needed, but both views that report in current units are notified.
        /// </summary>
        public void ResetUnitId(int i, short uId)
        {
            if (measurements[i].CurrentUnitId == uId) return;

            measurements[i].CurrentUnitId = uId;

            PropertyChangedNotify("DataTable");
            PropertyChangedNotify("Value");
        }

        public double[] Value
        {
            get
            {
                // The result is row-major: cell (row i, column j) sits at i * ColumnCount + j.
                // With 2 columns and 3 rows, column 1 fills indices 1, 3 and 5.
                double[] val = new double[RowCount * ColumnCount];

                for (int j = 0; j < ColumnCount; j++)
                {
                    // Each column is read in its own current unit, so different columns of the
                    // result may be in different units.
                    measurements[j].GetInUnit(out double[] temp, measurements[j].CurrentUnitId);

                    for (int i = 0, count = j; i < RowCount; i++, count += ColumnCount) 
                        val[count] = temp[i];
                }

                return val;
            }
            set
            {
                // Fewer values than one full row clears every column and sets RowCount to 0.
                if (value == null || value.Length / ColumnCount == 0)
                {
                    RowCount = 0;
                    for (int i = 0; i < ColumnCount; i++)
                        measurements[i].SetSI((double[])null);
                }
                else
                {
                    // Integer division drops a trailing partial row. With 3 columns and 7 values,
                    // RowCount becomes 2 and the last value is ignored.
                    RowCount = value.Length / ColumnCount;
                    // One buffer serves every column and is refilled before each SetInUnit.
                    double[] temp = new double[RowCount];
                    for (int j = 0; j < ColumnCount; j++)
                    {
                        // 对于temp，预存为一维矩阵
                        for (int i = 0, vCount = j; i < RowCount; i++, vCount += ColumnCount) 
                            temp[i] = value[vCount];

                        // The incoming numbers are read as being in each column's current unit,
                        // which mirrors the getter.
                        measurements[j].SetInUnit(temp, measurements[j].CurrentUnitId);
                    }
                }

                ChangeDetected();
                PropertyChangedNotify("DataTable");
            }
        }

        public System.Data.DataTable DataTable
        {
            get
            {
                // One double column is added per name in name2index, and column i is filled from
                // measurements[i].
                System.Data.DataTable dt = new System.Data.DataTable();

                foreach (string t in name2index.Keys)
                    dt.Columns.Add(t, typeof(double));

                // Rows are created up front: RowCount data rows plus one extra row that stays
                // empty.
                for (int i = 0; i < RowCount + 1; i++) dt.Rows.Add();

                for (int i = 0; i < ColumnCount; i++)
                {
                    measurements[i].GetInUnit(out double[] temp, measurements[i].CurrentUnitId);

                    for (int j = 0; j < RowCount; j++)
                        dt.Rows[j][i] = temp[j];
                }
                return dt;
            }
            set
            {
                // The empty last row that the getter adds for new entries holds no data.
                int rows = value == null ? 0 : value.Rows.Count;
                // For example, a table of 3 rows whose last row is all DBNull stores RowCount = 2.
                if (rows > 0 && value.Rows[rows - 1].ItemArray.All(cell => cell is DBNull)) rows--;
                if (rows == 0)
                {
                    RowCount = 0;
                    for (int i = 0; i < ColumnCount; i++)
                        measurements[i].SetSI((double[])null);
                }
                else
                {
                    RowCount = rows;
                    double[] temp = new double[RowCount];
                    for (int j = 0; j < ColumnCount; j++)
                    {
                        // Cells are read by position and unboxed to double. Any DBNull or
                        // non-double cell in a kept row throws InvalidCastException.
                        for (int i = 0; i < RowCount; i++) temp[i] = (double)value.Rows[i][j];
                        measurements[j].SetInUnit(temp, measurements[j].CurrentUnitId);
                    }
                }

                ChangeDetected();
                PropertyChangedNotify("DataTable");
            }
        }
        
        public Measurement this[int columnId]
        {
            get { return measurements[columnId]; }
        }
        public Measurement this[string columnName]
        {
            get
            {
                // An unknown name throws KeyNotFoundException from the dictionary lookup.
                int i = name2index[columnName];
                return measurements[i];
            }
        }

        private void ChangeDetected()
        {
            if (SourceBuffer == null) return;
            
            List<string> res = null;
            if (Equal(SourceBuffer, ref res))
                RemoveModi();
            else
                AddModi();
        }

        protected override bool Equal(Knot another, ref List<string> differences)
        {
            ParameterDataTable p = another as ParameterDataTable;

            StringBuilder st = null;
            if (differences != null)
            {
                // The capacity is only an estimate sized from the column and cell counts. The
                // builder grows if needed.
                st = new StringBuilder(ColumnCount * 40 + RowCount * ColumnCount * 12);
                st.Append(FullName);
                st.Append(":(Value)");
            }

            bool isEqual = true;
            for (int i = 0; i < ColumnCount; i++)
            {
                // The other table is expected to have at least as many columns as this one, in the
                // same order.
                Measurement pm = p[i];
                Measurement tm = measurements[i];
                // Both sides are converted to the other table's default unit, so a difference in
                // display units cannot make the tables differ.
                short unitId = pm.DefaultUnitId;

                pm.GetInUnit(out double[] res, unitId);
                tm.GetInUnit(out double[] res2, unitId);

                // Values are compared as text produced by Method.NumberArray2String, not as
                // doubles.
                string r1 = Method.NumberArray2String(res2, "NaN");
                string r2 = Method.NumberArray2String(res, "NaN");

                if (!string.Equals(r1, r2))
                {
                    isEqual = false;

                    if (differences != null)
                    {
                        // Each differing column appends its index and the unit used, followed by
                        // this table's text, an arrow, and the other table's text.
                        st.Append($"(ColId={i},UnitId={unitId})");

                        st.Append(r1);
                        st.Append("→");
                        st.Append(r2);
                    }
                }
            }

            // When a list is supplied it always receives one entry, which holds only the name
            // prefix if every column matched.
            if (differences != null) differences.Add(st.ToString());

            return isEqual;
        }
        
        /// <summary>
        /// 参数表的行、列个数。
        /// </summary>
        public int ColumnCount { get { return columnCount; } }
        /// <summary>
        /// Set by the Value and DataTable setters. It is the row count those getters use to read
        /// and lay out columns.
        /// </summary>
        public int RowCount { get; set; }

        public override KnotObjType Category { get { return KnotObjType.PARAMTABLE; } }
    }

    /// <summary>
    /// 参数型KNOT，包含Dimension, DataType属性。
    /// </summary>
    [Serializable]
    public class ParameterDouble : CompleteKnot, IPhysicalValue
    {
        /// <summary>
        /// Holds the values and unit state. Almost every member below forwards to it and then runs
        /// change tracking.
        /// </summary>
        private readonly Measurement measurement;

        /// <summary>
        /// The MeasureEnum is turned into a Measure object through Measure.Convert before the main
        /// constructor runs.
        /// </summary>
        public ParameterDouble(string name, MeasureEnum measureTag) : this(name, Measure.Convert(measureTag, "", null)) { }

        public ParameterDouble(string name, Measure measure) : base(name)
        {
            measurement = new Measurement(measure);
        }

        public override KnotObjType Category { get { return KnotObjType.PARAMDOUBLE; } }

        protected void ChangeDetected()
        {
            if (SourceBuffer == null) return;

            List<string> res = null;
            if (Equal(SourceBuffer, ref res))
                RemoveModi();
            else
                AddModi();
        }

        protected override bool Equal(Knot another, ref List<string> differences)
        {
            ParameterDouble p = another as ParameterDouble;

            // Both sides are read in this knot's default unit, so differing current units on the
            // two knots do not count as a change.
            short unitId = DefaultUnitId;

            p.GetInUnit(out double[] p1, unitId);

            GetInUnit(out double[] t1, unitId);

            if (SequenceCompare(t1, p1, out string result, out string result2)) return true;

            if (differences != null)
            {
                // The capacity is sized from the two value strings plus room for the prefix.
                StringBuilder st = new StringBuilder(result.Length + result2.Length + 30);
                st.Append(FullName);
                st.Append($":(Value)(UnitId={unitId})");

                st.Append(result);
                st.Append("→");
                st.Append(result2);

                differences.Add(st.ToString());
            }

            return false;
        }

        /// <summary>
        /// Equality is decided on the text forms. Both strings are returned so Equal can reuse them
        /// in the difference line.
        /// </summary>
        private bool SequenceCompare(double[] v1, double[] v2, out string v1str, out string v2str)
        {
            v1str = Method.NumberArray2String(v1, "NaN");
            v2str = Method.NumberArray2String(v2, "NaN");

            if (string.Equals(v1str, v2str)) return true;

            return false;
        }

        public CoveredDataType DataType
        {
            get
            {
                // The two special measure tags report int or bool. Every other tag reports float.
                switch (MeasureTag)
                {
                    case MeasureEnum.INT2FLOAT: return CoveredDataType._int;
                    case MeasureEnum.BOOL2FLOAT: return CoveredDataType._bool;
                    default: return CoveredDataType._float;
                }
            }
        }

        /// <summary>
        /// IsDefault compares this against GetSIRef, so defaults are taken as SI values.
        /// </summary>
        private double[] data_default_si = null;

        public void SetDefault(double value)
        {
            data_default_si = new double[1] { value };
            HasDefault = true;
        }

        public void SetDefault(double[] value)
        {
            if (value == null)
            {
                data_default_si = null;
                HasDefault = false;
            }
            else
            {
                data_default_si = (double[])value.Clone();
                HasDefault = true;
            }
        }

        public bool HasDefault { get; private set; }
        public bool IsDefault
        {
            get
            {
                // Both null counts as default, as in SequenceCompare.
                return HasDefault ? SequenceCompare(measurement.GetSIRef(), data_default_si, out string s1, out string s2) : false;
            }
        }

        public int Count { get { return measurement.Count; } }

        /// <summary>
        /// As with the other mutators, the Measurement is updated first so that ChangeDetected
        /// compares the new data.
        /// </summary>
        public void Fill(int number, double val)
        {
            measurement.Fill(number, val);
            
            ChangeDetected();
            PropertyChangedNotify("Value");
            PropertyChangedNotify("ValueArray");
        }

        //注意：不能直接使用反射参数调用无返回值的函数。
        public void SetSI(double val)
        {
            measurement.SetSI(val);
            
            ChangeDetected();
            PropertyChangedNotify("Value");
        }
        public void SetSI(double[] val)
        {
            measurement.SetSI(val);
            
            ChangeDetected();
            PropertyChangedNotify("ValueArray");
        }
        public void SetInUnit(double val, short unitId)
        {
            measurement.SetInUnit(val, unitId);
            
            ChangeDetected();
            PropertyChangedNotify("Value");
        }
        public void SetInUnit(double[] val, short unitId)
        {
            measurement.SetInUnit(val, unitId);
            
            ChangeDetected();
            PropertyChangedNotify("ValueArray");
        }
        public void SetInUnit(List<double> val, short unitId)
        {
            measurement.SetInUnit(val, unitId);
            
            ChangeDetected();
            PropertyChangedNotify("ValueArray");
        }

        public void AppendInUnit(double[] val, short unitId)
        {
            measurement.AppendInUnit(val, unitId);
            
            ChangeDetected();
            PropertyChangedNotify("ValueArray");
        }
        public void AppendInUnit(List<double> val, short unitId)
        {
            measurement.AppendInUnit(val, unitId);
            
            ChangeDetected();
            PropertyChangedNotify("ValueArray");
        }
        
        /// <summary>
        /// The getters read only. They trigger neither change tracking nor notifications.
        /// </summary>
        public double GetSI()
        {
            return measurement.GetSI();
        }
        public void GetSI(out double[] val)
        {
            measurement.GetSI(out val);
        }

        public double GetInUnit(short unitId)
        {
            return measurement.GetInUnit(unitId);
        }
        public void GetInUnit(out double[] val, short unitId)
        {
            measurement.GetInUnit(out val, unitId);
        }

        public double[] GetSIRef()
        {
            return measurement.GetSIRef();
        }
        
        public MeasureEnum MeasureTag { get { return measurement.MeasureTag; } }
        public List<string> AvailableUnitStrs { get { return measurement.AvailableUnitStrs; } }
        public short DefaultUnitId { get { return measurement.DefaultUnitId; } }
        
        /// <summary>
        /// Exposes the inner Measurement itself. Changes made through it skip ChangeDetected and
        /// notifications.
        /// </summary>
        public Measurement GetCore4ArithmeticOperations() { return measurement; }

        public Measure MeasureObject { get { return measurement.MeasureObject; } }
        
        public short CurrentUnitId
        {
            get { return measurement.CurrentUnitId; }
            set
            {
                // Setting the same unit again returns early and raises no notifications.
                if (measurement.CurrentUnitId == value) return;

                // A new display unit changes what Value and ValueArray report, so all three
                // properties are notified. Modification state is untouched because Equal works in
                // the default unit.
                measurement.CurrentUnitId = value;

                PropertyChangedNotify("CurrentUnitId");
                PropertyChangedNotify("Value");
                PropertyChangedNotify("ValueArray");
            }
        }

        public double? Value
        {
            get
            {
                // The value is returned in the current unit. It is null when empty and throws when
                // several values are stored.
                if (Count == 1) return GetInUnit(CurrentUnitId);
                else if (Count == 0) return null;
                else throw new AccessViolationException("Beyond the Array Dimension");
            }
            set
            {
                // null clears the stored values. Any other value is read as being in the current
                // unit.
                if (!value.HasValue) SetSI((double[])null);
                else SetInUnit(value.Value, CurrentUnitId);

                ChangeDetected();
                PropertyChangedNotify("Value");
            }
        }

        public double[] ValueArray
        {
            get
            {
                // Returns the whole array converted to the current unit.
                measurement.GetInUnit(out double[] temp, CurrentUnitId);

                return temp;
            }
            set
            {
                // Incoming values are taken in the current unit.
                measurement.SetInUnit(value, CurrentUnitId);

                ChangeDetected();
                PropertyChangedNotify("ValueArray");
            }
        }
        /// <summary>
        /// For subclasses. It writes an SI value with no change tracking or notification.
        /// </summary>
        protected void Switch2VariSI(double val)
        {
            measurement.SetSI(val);
        }
        /// <summary>
        /// Raises the "Value" notification without touching the data.
        /// </summary>
        public void ValueChangeEventTrigger()
        {
            PropertyChangedNotify("Value");
        }
    }
    
    /// <summary>
    /// 参数型KNOT，包含Dimension, DataType属性。
    /// </summary>
    [Serializable]
    public sealed partial class ParameterString : CompleteKnot
    {
        public ParameterString(string name) : base(name) { }

        private string[] data;

        internal string[] GetArrayRef() { return data; }

        /// <summary>
        /// Follows the same storage rules as Parameter&lt;T&gt;: null means no value, and Count is
        /// 0 for null or an empty array.
        /// </summary>
        public int Count { get { return data == null ? 0 : data.Length; } }

        public void Fill(int number, string val)
        {
            // Every slot ends up equal to val. Only ChangeDetected runs, and no notification is
            // raised.
            Array.Resize(ref data, number);

            for (int i = 0; i < number; i++) data[i] = val;

            ChangeDetected();
        }

        public string Value
        {
            get
            {
                // The scalar view of data: null when empty, and it throws when more than one
                // string is stored.
                if (Count == 1) return data[0];
                else if (Count == 0) return null;
                else throw new AccessViolationException("Beyond the Array Dimension");
            }
            set
            {
                // A null string clears the whole array rather than storing a null element.
                if (value == null) data = null;
                else
                {
                    // Any length other than one is replaced, so a longer array shrinks to the
                    // single new string.
                    if (Count != 1) data = new string[1];
                    data[0] = value;
                }

                ChangeDetected();
                PropertyChangedNotify("Value");
            }
        }

        public string[] ValueArray
        {
            // Cloning keeps callers from aliasing the stored array. Because strings are immutable,
            // a shallow clone is enough.
            get { return data == null ? null : (string[])data.Clone(); }
            set
            {
                if (value == null) data = null;
                else data = (string[])value.Clone();

                ChangeDetected();
                PropertyChangedNotify("ValueArray");
            }
        }

        public override KnotObjType Category { get { return KnotObjType.PARAMSTR; } }
        internal void ChangeDetected()
        {
            if (SourceBuffer == null) return;

            List<string> res = null;
            if (Equal(SourceBuffer, ref res))
                RemoveModi();
            else
                AddModi();
        }

        protected override bool Equal(Knot another, ref List<string> differences)
        {
            // The other knot must be a ParameterString, or the cast yields null and the next line
            // throws.
            ParameterString p = another as ParameterString;

            string[] arr = p.GetArrayRef();
            
            if (data == null && arr == null) return true;
            // SequenceEqual uses default string equality, so "a" and "A" differ. A null array and
            // an empty array also count as different.
            if (data != null && arr != null && data.SequenceEqual(arr)) return true;
            
            if (differences != null)
            {
                StringBuilder st = new StringBuilder(512);
                st.Append(FullName);
                st.Append(":(Value)");

                st.Append(data != null ? string.Join("|", data) : "");
                st.Append("→");
                st.Append(arr != null ? string.Join("|", arr) : "");

                differences.Add(st.ToString());
            }

            return false;
        }
    }
}
