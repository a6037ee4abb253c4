/*
 * Represents a scalar series quantity as a physical value whose minimum and maximum are computed
 * from its values on every read. The actual variant creates its measurement at construction and
 * appends incoming segments converted from the import unit. The virtual variant stores nothing
 * from Append. It evaluates an arithmetic expression through a QuantityFinder for its case and
 * subcase on first read, and keeps the result until Append or Clear discards the interpreter's
 * interpretation; the next read then evaluates again. Writes are limited to Fill and the array
 * SetSI, which go straight to the measurement; the other setters throw NotSupportedException.
 */
using BRABEREN.CommandSystem;
using BRABEREN.Core;
using BRABEREN.KnotSystem;
using BRABEREN.Management;
using BRABEREN.UnitSystem;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BRABEREN.SimResultData
{
    [Serializable]
    public abstract class StatisticsQuantity : Quantity, IPhysicalValue
    {
        public StatisticsQuantity(QuantityInfo quantityInfo) : base(quantityInfo)
        {
        }
        /// <summary>
        /// Builds a new measurement on each read, so changing the result does not affect the
        /// quantity. Returns null when there is no measurement, as when a virtual evaluation fails.
        /// Assignments are ignored.
        /// </summary>
        public override Measurement MinValue
        {
            get
            {
                if (measurement is null)
                    return null;
                Measurement result = new Measurement(measurement.MeasureObject);
                measurement.GetSI(out double[] val);
                // A quantity with no values gives NaN, as Measurement.MIN does.
                result.SetSI(val is null ? double.NaN : val.Min());
                return result;
            }
            set { }
        }
        /// <summary>
        /// Same as MinValue, but with the largest value.
        /// </summary>
        public override Measurement MaxValue
        {
            get
            {
                if (measurement is null)
                    return null;
                Measurement result = new Measurement(measurement.MeasureObject);
                measurement.GetSI(out double[] val);
                result.SetSI(val is null ? double.NaN : val.Max());
                return result;
            }
            set { }
        }
        public override int Count { get => measurement.Count; }
        protected abstract Measurement measurement { get; set; }
        public double GetSI() => measurement.GetSI();
        public void GetSI(out double[] val) => measurement.GetSI(out val);
        public double GetInUnit(short unitId) => measurement.GetInUnit(unitId);
        public void GetInUnit(out double[] val, short unitId) => measurement.GetInUnit(out val, unitId);
        public double[] GetSIRef() => measurement.GetSIRef();
        public MeasureEnum MeasureTag { get => this.measurement.MeasureTag; }
        public List<string> AvailableUnitStrs { get => this.measurement.AvailableUnitStrs; }
        public short DefaultUnitId { get => this.measurement.DefaultUnitId; }
        /// <summary>
        /// Returns the underlying measurement reference itself for arithmetic.
        /// </summary>
        public Measurement GetCore4ArithmeticOperations() => measurement;
        public short CurrentUnitId { get => measurement.CurrentUnitId; set => measurement.CurrentUnitId = value; }
        public Measure MeasureObject { get => measurement.MeasureObject; }
        /// <summary>
        /// Fill and the array SetSI write through to the measurement; every other setter and both
        /// AppendInUnit overloads throw NotSupportedException.
        /// </summary>
        public void Fill(int number, double val) => measurement.Fill(number, val);
        public void SetSI(double val) => throw new NotSupportedException();
        public void SetSI(double[] val) => measurement.SetSI(val);
        public void SetInUnit(double val, short unitId) => throw new NotSupportedException();
        public void SetInUnit(double[] val, short unitId) => throw new NotSupportedException();
        public void SetInUnit(List<double> val, short uintId) => throw new NotSupportedException();
        public void AppendInUnit(double[] val, short unitId) => throw new NotSupportedException();
        public void AppendInUnit(List<double> val, short unitId) => throw new NotSupportedException();
        /// <summary>
        /// No replacements, so the base class distributes no database information.
        /// </summary>
        public override List<object> GetInnerReplacement(Initiator purpose = Initiator.Inner)
        {
            return null;
        }
    }

    [Serializable]
    public class StatisticsQuantityActual : StatisticsQuantity
    {
        private Measurement data;
        public StatisticsQuantityActual(QuantityInfo quantityInfo) : base(quantityInfo)
        {
            // The measurement uses the measure resolved in the base constructor from the quantity
            // info.
            measurement = new Measurement(this.measureCanPostponed);
        }
        protected override Measurement measurement { get => data; set => data = value; }

        public override void Append(double[] dataSegment)
        {
            // Values arrive in the quantity's import unit and are added after those already
            // stored.
            this.measurement.AppendInUnit(dataSegment, qi.importUnitId);
            Modified = true;
        }
        internal override void Clear()
        {
            // Clears by setting the values to null; the measurement object and its measure are
            // kept.
            measurement.SetSI(null);
        }
    }

    [Serializable]
    public class StatisticsQuantityVirtual : StatisticsQuantity, IVirtual
    {
        private long CaseSn;
        private int SubCaseId;
        private readonly IArithmeticInterpreter interpreter;
        [NonSerialized] private QuantityFinder context;
        [NonSerialized] private Measurement data = null;
        [NonSerialized] private bool unCalculated = true;

        public StatisticsQuantityVirtual(QuantityInfo quantityInfo, string command) : base(quantityInfo)
        {
            interpreter = Expression.Interpreter(command);
        }
        /// <summary>
        /// Evaluates on first read and caches the result. On failure it returns null and leaves the
        /// flag set, so the next read retries.
        /// </summary>
        protected override Measurement measurement { get
            {
                if (unCalculated)
                {
                    if (Recalculate())
                        unCalculated = false;
                    else
                        return null;
                }
                return data;
            }
            set { }
        }
        /// <summary>
        /// Any exception during evaluation is caught and reported as false.
        /// </summary>
        public bool Recalculate()
        {
            try
            {
                Measurement Extended = interpreter.Excute(Context);
                // If the measure was not known, the result's measure, with each unit simplified,
                // becomes this quantity's measure.
                if (measureCanPostponed is null)
                {
                    for (short i = 0; i < Extended.MeasureObject.getUnitList().Count; i++)
                        Extended.MeasureObject.DimensionSimplificat(i); //简化当前量的台账
                    this.measureCanPostponed = Extended.MeasureObject;
                }
                // data is created once, on the first successful evaluation, and later evaluations
                // overwrite its values.
                if (data is null)
                    data = new Measurement(measureCanPostponed);
                Extended.GetSI(out double[] val);
                data.SetSI(val);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
        /// <summary>
        /// Nothing is appended. The cached interpretation is dropped and the flag is set, so the
        /// next read evaluates again over the current sources. Unlike the actual variant, this does
        /// not set Modified.
        /// </summary>
        public override void Append(double[] dataSegment = null)
        {
            if (interpreter != null)
                interpreter.DiscardInterpretation();
            unCalculated = true;
        }
        /// <summary>
        /// Acts like Append: data is not cleared here, and the next read evaluates again.
        /// </summary>
        internal override void Clear()
        {
            interpreter.DiscardInterpretation();//清除单步解释
            unCalculated = true;
        }
        public void CaseSnAttach(long caseSn) => CaseSn = caseSn;
        public void SubCaseIdAttach(int subCaseId) => SubCaseId = subCaseId;
        private QuantityFinder Context
        {
            get
            {
                // Created on first use with the default step number of zero.
                if (context is null)
                    context = new QuantityFinder(CaseSn, SubCaseId);                    
                return context;
            }
            set => context = value;
        }
        [System.Runtime.Serialization.OnDeserialized]
        private void OnDeserializedMethod(System.Runtime.Serialization.StreamingContext context)
        {
            // data and context are not serialized, so the quantity is marked for evaluation;
            // Recalculate recreates data when it is null.
            unCalculated = true;
        }
    }

}
