/*
 * Holds either a single number or an array of numbers, always stored in SI, together with a
 * Measure that supplies the unit list, the dimensions and the conversion to and from SI. Values
 * come in through SetSI, SetInUnit, Fill and AppendInUnit, are converted by the Measure and are
 * read back through GetSI or GetInUnit. The arithmetic operators and static functions each build a
 * new Measurement: + and - pick one side's Measure, while * and / build a user-defined Measure
 * from the product or quotient of the current-unit dimensions. Serialization hooks leave out
 * built-in Measures and rebuild them from their tag.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace BRABEREN.UnitSystem
{
    [Serializable]
    public class Measurement : IPhysicalValue
    {
        /// <summary>
        /// Shared by reference, not copied; the FIRST, LAST and similar functions hand this same
        /// object to their results.
        /// </summary>
        private Measure measure;
        /// <summary>
        /// Filled only by the serialization hooks so the tag survives while measure is dropped.
        /// </summary>
        private MeasureEnum measureTagCache;
        /// <summary>
        /// Values in SI. Null means empty, and a length of 1 means a scalar.
        /// </summary>
        protected double[] value;
        /// <summary>
        /// -1 means follow the measure's default unit; see CurrentUnitId.
        /// </summary>
        private short currentUnitId = -1;

        /// <summary>
        /// unit_manger provide the information of the unit
        /// </summary>
        /// <param name="measureTag"></param>
        public Measurement(MeasureEnum measureTag)
        {
            // Builds the Measure for a built-in tag, the same call the deserialization hook uses.
            measure = Measure.Convert(measureTag, "", null);
            value = null;
        }

        public Measurement(Measure measure)
        {
            this.measure = measure;
            value = null;
        }

        public Measurement()
        {
            // Starts with a user-defined Measure that has no dimension yet; * and / add one right
            // after calling this.
            this.measure = new MeasureUDM();
            value = null;
        }

        public Measurement GetCore4ArithmeticOperations()
        {
            return this;
        }

        //binary arithmetic operators
        //check unit consistency: Only used by addition and subtraction
        private static Measure UnitConsistencyCheck(Measure l, Measure r)
        {
            // Only the first entry of each unit list is compared.
            var leftUnit = l.getUnitList()[0];
            var rightUnit = r.getUnitList()[0];

            if (leftUnit == rightUnit)
            {
                // When the units match, the side with the larger or equal Tag wins, with ties
                // going to the right-hand side.
                if (l.Tag <= r.Tag)
                {
                    return r;
                }
                else if (r.Tag < l.Tag)
                {
                    return l;
                }
            }
            else
            {
                // A side whose first unit is "" (dimensionless) takes on the other side's Measure,
                // so adding a plain number to a length keeps the length's Measure.
                if (leftUnit == "")
                {
                    return r;
                }
                else if (rightUnit == "")
                {
                    return l;
                }
            }
            // Reached when both sides carry different, non-empty units.
            throw new Exception("units are inconsistent");
        }

        public static Measurement operator +(Measurement l, Measurement r)
        {
            var m = new Measurement(UnitConsistencyCheck(l.measure, r.measure));
            // A single right-hand value is broadcast over the left array; for example, [1, 2, 3] +
            // [10] gives [11, 12, 13]. When both sides hold one value, this branch handles it.
            if (l.Count >= r.Count && r.Count == 1)
            {
                double val = r.GetSI();
                double[] newval = new double[l.Count];
                for (int i = 0; i < l.Count; i++)
                {
                    newval[i] = l.value[i] + val;
                }
                m.SetSIRef(newval);
            }
            else if (l.Count < r.Count && l.Count == 1)
            {
                // A single left-hand value is added to each element on the right.
                double val = l.GetSI();
                double[] newval = new double[r.Count];
                for (int i = 0; i < r.Count; i++)
                {
                    newval[i] = r.value[i] + val;
                }
                m.SetSIRef(newval);
            }
            else if (l.Count == r.Count)
            {
                // Two empty operands also land here and produce an empty result.
                double[] newval = new double[l.Count];
                for (int i = 0; i < l.Count; i++)
                {
                    newval[i] = l.value[i] + r.value[i];
                }
                m.SetSIRef(newval);
            }
            else
            {
                // Array sizes that differ, with neither side of size 1, throw here; an empty side
                // against a single value throws too.
                throw new Exception($"Incorrect quantity: a.size != b.size, a.size != 1, b.size != 1");
            }

            return m;
        }

        public static Measurement operator -(Measurement l, Measurement r)
        {
            // Subtraction follows the same size rules and the same choice of Measure as addition.
            var m = new Measurement(UnitConsistencyCheck(l.measure, r.measure));
            if (l.Count >= r.Count && r.Count == 1)
            {
                double val = r.GetSI();
                double[] newval = new double[l.Count];
                for (int i = 0; i < l.Count; i++)
                {
                    newval[i] = l.value[i] - val;
                }
                m.SetSIRef(newval);
            }
            else if (l.Count < r.Count && l.Count == 1)
            {
                double val = l.GetSI();
                double[] newval = new double[r.Count];
                for (int i = 0; i < r.Count; i++)
                {
                    // Operand order is kept: [10] - [1, 4] gives [9, 6], not [-9, -6].
                    newval[i] = val - r.value[i];
                }
                m.SetSIRef(newval);
            }
            else if (l.Count == r.Count)
            {
                double[] newval = new double[l.Count];
                for (int i = 0; i < l.Count; i++)
                {
                    newval[i] = l.value[i] - r.value[i];
                }
                m.SetSIRef(newval);
            }
            else
            {
                throw new Exception($"Incorrect quantity: a.size != b.size, a.size != 1, b.size != 1");
            }

            return m;
        }

        public static Measurement operator *(Measurement l, Measurement r)
        {
            // The result's Measure comes from multiplying the dimensions of each side's current
            // unit, not its default unit.
            var m = new Measurement();
            var vl = l.measure.getDimension(l.CurrentUnitId);
            var vr = r.measure.getDimension(r.CurrentUnitId);
            m.measure.addDimension(vl * vr);

            // Values are multiplied in SI, with the same broadcasting as + but with equal sizes
            // tested first.
            if (l.Count == r.Count)
            {
                double[] newval = new double[l.Count];
                for (int i = 0; i < l.Count; i++)
                {
                    newval[i] = l.value[i] * r.value[i];
                }
                m.SetSIRef(newval);
            }
            else if (l.Count > r.Count && r.Count == 1)
            {
                double[] newval = new double[l.Count];
                for (int i = 0; i < l.Count; i++)
                {
                    newval[i] = l.value[i] * r.value[0];
                }
                m.SetSIRef(newval);
            }
            else if (l.Count < r.Count && l.Count == 1)
            {
                double[] newval = new double[r.Count];
                for (int i = 0; i < r.Count; i++)
                {
                    newval[i] = l.value[0] * r.value[i];
                }
                m.SetSIRef(newval);
            }
            else
            {
                throw new Exception($"Incorrect quantity: a.size != b.size, a.size != 1, b.size != 1");
            }

            return m;
        }

        public static Measurement operator /(Measurement l, Measurement r)
        {
            var m = new Measurement();
            var vl = l.measure.getDimension(l.CurrentUnitId);
            var vr = r.measure.getDimension(r.CurrentUnitId);
            m.measure.addDimension(vl / vr);

            // An element is treated as zero when its absolute value is below 0.001.
            double thresholdZero = 1.0E-3;
            // The zero test uses the divisor converted to its current unit, not its SI value, so
            // the same quantity can pass or fail depending on the unit chosen.
            r.GetInUnit(out double[] r_i, r.CurrentUnitId);
            var isNearZero = new bool[r.Count];
            for (int i = 0; i < r.Count; i++)
            {
                if (Math.Abs(r_i[i]) < thresholdZero)
                {
                    isNearZero[i] = true;
                }
                else
                {
                    isNearZero[i] = false;
                }
            }

            // A single divisor against a longer left array: multiply by its reciprocal once, or
            // fill the whole result with 0 when it is near zero.
            if (l.Count > r.Count && r.Count == 1)
            {
                if (!isNearZero[0])
                {
                    var val = 1 / r.value[0];
                    double[] newval = new double[l.Count];
                    for (int i = 0; i < l.Count; i++)
                    {
                        newval[i] = l.value[i] * val;
                    }
                    m.SetSIRef(newval);
                }
                else
                {
                    m.Fill(l.Count, 0);
                }

            }
            else if (l.Count < r.Count && l.Count == 1)
            {
                // Elementwise: each near-zero divisor gives 0 instead of an infinity, so [6] / [2,
                // 0.0001] gives [3, 0].
                double[] newval = new double[r.Count];
                for (int i = 0; i < r.Count; i++)
                {
                    if (isNearZero[i])
                    {
                        newval[i] = 0;
                    }
                    else
                    {
                        newval[i] = l.value[0] / r.value[i];
                    }
                }
                m.SetSIRef(newval);
            }
            else if (l.Count == r.Count)
            {
                double[] newval = new double[l.Count];
                for (int i = 0; i < l.Count; i++)
                {
                    if (isNearZero[i])
                    {
                        newval[i] = 0;
                    }
                    else
                    {
                        newval[i] = l.value[i] / r.value[i];
                    }
                }
                m.SetSIRef(newval);
            }
            else
            {
                throw new Exception($"Incorrect quantity: a.size != b.size, a.size != 1, b.size != 1");
            }

            return m;
        }

        public static Measurement FIRST(Measurement l)
        {
            // The result shares l's Measure object, and an empty input yields a single NaN.
            var m = new Measurement(l.measure);
            if (l.Count != 0)
            {
                m.SetSI(l.value[0]);
            }
            else
            {
                m.SetSI(double.NaN);
            }

            return m;
        }

        public static Measurement LAST(Measurement l)
        {
            var m = new Measurement(l.measure);
            if (l.Count != 0)
            {
                m.SetSI(l.value[l.Count - 1]);
            }
            else
            {
                m.SetSI(double.NaN);
            }

            return m;
        }

        public static Measurement CUMSUM(Measurement l)
        {
            // Running total: [1, 2, 3] gives [1, 3, 6]. The new array starts at zero, so += adds
            // onto 0.
            var m = new Measurement(l.measure);
            if (l.Count != 0)
            {
                m.SetSI(double.NaN);
                double[] newval = new double[l.Count];

                newval[0] = l.value[0];
                for (int i = 1; i < l.Count; i++)
                {
                    newval[i] += newval[i - 1] + l.value[i];
                }
                m.SetSIRef(newval);
            }
            else
            {
                m.SetSI(double.NaN);
            }

            return m;
        }

        public static Measurement DIFF(Measurement l)
        {
            var m = new Measurement(l.measure);
            if (l.Count != 0)
            {
                m.SetSI(double.NaN);
                double[] newval = new double[l.Count];

                // The first element has no predecessor and is set to 0: [5, 7, 4] gives [0, 2,
                // -3].
                newval[0] = 0;

                for (int i = 1; i < l.Count; i++)
                {
                    newval[i] = l.value[i] - l.value[i - 1];
                }
                m.SetSIRef(newval);
            }
            else
            {
                m.SetSI(double.NaN);
            }
            return m;
        }

        public static Measurement MAX(Measurement l)
        {
            var m = new Measurement(l.measure);
            if (l.Count != 0)
            {
                // Reduces the array to a scalar; an empty input gives NaN rather than an exception
                // from Max.
                m.SetSI(l.value.Max());
            }
            else
            {
                m.SetSI(double.NaN);
            }

            return m;
        }

        public static Measurement MIN(Measurement l)
        {
            var m = new Measurement(l.measure);
            if (l.Count != 0)
            {
                m.SetSI(l.value.Min());
            }
            else
            {
                m.SetSI(double.NaN);
            }

            return m;
        }

        public static Measurement AVERAGE(Measurement l)
        {
            var m = new Measurement(l.measure);
            if (l.Count != 0)
            {
                // Average of the SI values; an empty input gives NaN.
                m.SetSI(l.value.Average());
            }
            else
            {
                m.SetSI(double.NaN);
            }

            return m;
        }

        public static Measurement ABS(Measurement l)
        {
            var m = new Measurement(l.measure);
            if (l.Count != 0)
            {
                double[] newval = new double[l.Count];
                for (int i = 0; i < l.Count; i++)
                {
                    newval[i] = Math.Abs(l.value[i]);
                }
                m.SetSIRef(newval);
            }
            else
            {
                m.SetSI(double.NaN);
            }

            return m;
        }

        public static Measurement CATENATE(Measurement l, Measurement r)
        {
            var m = new Measurement(UnitConsistencyCheck(l.measure, r.measure));

            // GetSI hands back copies, so the joined array shares no storage with l or r.
            l.GetSI(out double[] lValue);
            r.GetSI(out double[] rValue);

            double[] newValue = new double[lValue.Length + rValue.Length];
            lValue.CopyTo(newValue, 0);
            rValue.CopyTo(newValue, lValue.Length);
            m.SetSIRef(newValue);

            return m;
        }

        /// <summary>
        /// This method allow you create new Array quantity.
        /// </summary>
        /// <param name="number"></param>
        /// <param name="val"></param>
        public void Fill(int number, double val)
        {
            // Array.Resize creates the array when it is null and keeps any existing leading
            // values, but every slot is overwritten below.
            Array.Resize<double>(ref this.value, number);
            val = SpecialTreatment(val);
            for (int i = 0; i < number; i++)
            {
                this.value[i] = val;
            }
        }

        /// <summary>
        /// if quality is 1, count should be 1. If not, count should be get the length of the array.
        /// </summary>
        public int Count
        {
            get
            {
                // A null array counts as 0; SetSI with an empty array stores null, so empty and
                // unset read the same.
                if (this.value == null)
                {
                    return 0;
                }
                else
                {
                    return this.value.Length;
                }
            }
        }

        public void SetSI(double val)
        {
            // Shrinks or creates the array so that the instance becomes a scalar before the write.
            if (Count != 1)
            {
                Array.Resize<double>(ref this.value, 1);
            }

            this.value[0] = SpecialTreatment(val);
        }

        public void SetSI(double[] val)
        {
            if (val != null && val.Length != 0)
            {
                // SpecialTreatment returns a copy, so later changes to the caller's array do not
                // reach this instance.
                this.value = SpecialTreatment(val);
            }
            else
            {
                this.value = null;
            }
        }

        public void SetInUnit(double val, short unitId)
        {
            if (Count != 1)
            {
                Array.Resize<double>(ref this.value, 1);
            }

            // Rounding or the boolean mapping is applied to the value in the given unit, before it
            // is converted to SI.
            this.value[0] = this.measure.getSIData(SpecialTreatment(val), unitId);
        }

        public void SetInUnit(double[] val, short unitId)
        {
            if (val != null && val.Length != 0)
            {
                // The array passed to getSIData is this instance's own copy, so the caller's array
                // is left as passed.
                this.value = SpecialTreatment(val);
                this.measure.getSIData(this.value, unitId);
            }
            else
            {
                this.value = null;
            }
        }

        public void SetInUnit(List<double> val, short unitId)
        {
            SetInUnit(val.ToArray(), unitId);
        }

        public double GetSI()
        {
            if (Count == 1)
            {
                return this.value[0];
            }
            else if (Count == 0)
            {
                // The scalar getters require exactly one value; both empty and array-valued
                // instances throw.
                throw new AccessViolationException("Array is not initialized");
            }
            else
            {
                throw new AccessViolationException("Objects are arrays and not number");
            }
        }

        public void GetSI(out double[] val)
        {
            if (Count != 0)
            {
                // A clone, so writing into the returned array does not change this instance.
                val = (double[])value.Clone();
            }
            else
            {
                val = null;
            }
        }

        public double GetInUnit(short unitId)
        {
            if (Count == 1)
            {
                // Converts the stored SI value into the requested unit on every read.
                return this.measure.getData(this.value[0], unitId);
            }
            else if (Count == 0)
            {
                throw new AccessViolationException("Array is not initialized");
            }
            else
            {
                throw new AccessViolationException("Objects are arrays and not number");
            }
        }

        public void GetInUnit(out double[] val, short unitId)
        {
            if (Count != 0)
            {
                val = (double[])value.Clone();
                this.measure.getData(val, unitId);
            }
            else
            {
                val = null;
            }
        }

        public double[] GetSIRef()
        {
            if (Count != 0)
            {
                // Returns the live array without copying, so writing through it changes this
                // Measurement.
                return this.value;
            }
            else
            {
                return null;
            }
        }

        public void AppendInUnit(double[] val, short unitId)
        {
            // Appending nothing is rejected, unlike SetInUnit, which accepts empty input and
            // clears the value.
            if (val == null || val.Length == 0)
            {
                throw new AccessViolationException($"Input Array is Empty.");
            }
            else if (Count != 0)
            {
                // The new part is treated and converted on a copy, then placed after the existing
                // SI values.
                double[] buff = SpecialTreatment(val);
                this.measure.getSIData(buff, unitId);
                var newVal = new double[value.Length + buff.Length];
                value.CopyTo(newVal, 0);
                buff.CopyTo(newVal, value.Length);
                value = newVal;
            }
            else
            {
                // With nothing stored yet, appending is the same as setting.
                SetInUnit(val, unitId);
            }
        }

        public void AppendInUnit(List<double> val, short unitId)
        {
            AppendInUnit(val.ToArray(), unitId);
        }

        private void SetSIRef(double[] val)
        {
            // Stores the array without copying or SpecialTreatment; the operators only pass arrays
            // they have just built.
            value = val;
        }

        private double SpecialTreatment(double val)
        {
            if (this.measure.Tag == MeasureEnum.INT2FLOAT)
            {
                // Math.Round defaults to round-half-to-even: 2.5 becomes 2 and 3.5 becomes 4.
                return Math.Round(val);
            }
            else if (this.measure.Tag == MeasureEnum.BOOL2FLOAT)
            {
                // Anything but exact zero becomes 1, including negatives and NaN: -3.2 becomes 1.
                return (val == 0.0) ? 0 : 1;
            }
            else
            {
                return val;
            }
        }

        private double[] SpecialTreatment(double[] val)
        {
            // Cloning first keeps the caller's array unchanged.
            val = (double[])val.Clone();
            switch (this.measure.Tag)
            {
                case MeasureEnum.INT2FLOAT:
                    for (int i = 0; i < val.Length; i++)
                    {
                        val[i] = Math.Round(val[i]);
                    }
                    break;
                case MeasureEnum.BOOL2FLOAT:
                    for (int i = 0; i < val.Length; i++)
                    {
                        val[i] = (val[i] == 0.0) ? 0 : 1;
                    }
                    break;
                default:
                    break;
            }

            return val;
        }

        public MeasureEnum MeasureTag
        {
            get { return this.measure.Tag; }
        }

        public List<string> AvailableUnitStrs
        {
            get { return this.measure.getUnitList(); }
        }

        public short DefaultUnitId
        {
            get
            {
                return this.measure.DefaultUnitId;
            }
        }

        public short CurrentUnitId
        {
            get
            {
                // With no explicit choice, the measure's current default is followed, so a later
                // change to DefaultUnitId takes effect here.
                if (this.currentUnitId != -1)
                {
                    return this.currentUnitId;
                }
                else
                {
                    return this.DefaultUnitId;
                }
            }
            set
            {
                // Choosing the default stores -1 instead of the number, which keeps the instance
                // following the default from then on.
                if (value == this.DefaultUnitId)
                {
                    this.currentUnitId = -1;
                }
                else
                {
                    this.currentUnitId = value;
                }
            }
        }

        public Measure MeasureObject
        {
            get
            {
                return this.measure;
            }
        }

        [OnSerializing]
        private void OnSerializingMethod(StreamingContext context)
        {
            // For built-in tags the Measure is left out of the stream and only the cached tag is
            // written; user-defined Measures are written whole.
            measureTagCache = MeasureTag;
            if (measureTagCache != MeasureEnum.USER_DEFINED)
            {
                measure = null;
            }
        }

        [OnSerialized]
        private void OnSerializedMethod(StreamingContext context)
        {
            // Restores the Measure on the live object once writing is done, since it was nulled
            // for the stream.
            if (measureTagCache != MeasureEnum.USER_DEFINED)
            {
                measure = Measure.Convert(measureTagCache, "", null);
            }
        }

        [OnDeserialized]
        private void OnDeserializedMethod(StreamingContext context)
        {
            // On the reading side, the Measure for a built-in tag is rebuilt from the cached tag.
            if (measureTagCache != MeasureEnum.USER_DEFINED)
            {
                measure = Measure.Convert(measureTagCache, "", null);
            }
        }
    }
}
