/*
 * Represents one frame of a mesh quantity as a read-only physical value: every setter, Append and
 * Clear throws, and reads are forwarded to a measurement supplied by the subclass. The base
 * constructor adopts a measure when one is passed, then creates the measurement and the limit
 * placeholders. The actual variant wraps an already filled measurement and takes its minimum and
 * maximum at construction. The virtual variant evaluates an arithmetic expression through a
 * QuantityFinder for its case, subcase and step index on first read, adopts the result's measure
 * if none was known, and is evaluated again after deserialization.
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
    public abstract class MeshProperty : Quantity, IPhysicalValue
    {
        public MeshProperty(QuantityInfo quantityInfo, Measure measure = null) : base(quantityInfo)
        {
            // A measure passed in replaces the one derived from the quantity info, so a frame
            // built from existing data follows that data's measure.
            if (measure != null)
                this.measureCanPostponed = measure;
            CreatDataStructure();
        }
        public override Measurement MinValue { get; set; }
        public override Measurement MaxValue { get; set; }
        /// <summary>
        /// Assigns the measurement through the abstract property, whose setter keeps the value only
        /// in the virtual variant. Returns false when the measure is unknown or the limits already
        /// exist.
        /// </summary>
        protected bool CreatDataStructure()
        {
            if (measureCanPostponed is null)
                return false;
            if (!(MinValue is null))
                return false;
            measurement = new Measurement(measureCanPostponed);
            MinValue = new Measurement(measureCanPostponed);
            MinValue.SetSI(0);
            MaxValue = new Measurement(measureCanPostponed);
            MaxValue.SetSI(1);
            return true;
        }
        /// <summary>
        /// In the virtual variant this read triggers the evaluation of the frame.
        /// </summary>
        public override int Count { get => measurement.Count; }
        protected abstract Measurement measurement { get; set; }
        public void Fill(int number, double val) => throw new Exception("Can not be modified after initialization.");
        public void SetSI(double val) => throw new Exception("Can not be modified after initialization.");
        public void SetSI(double[] val) => throw new Exception("Can not be modified after initialization.");
        public void SetInUnit(double val, short unitId) => throw new Exception("Can not be modified after initialization.");
        public void SetInUnit(double[] val, short unitId) => throw new Exception("Can not be modified after initialization.");
        public void SetInUnit(List<double> val, short unitId) => throw new Exception("Can not be modified after initialization.");
        public void AppendInUnit(double[] val, short unitId) => throw new Exception("Can not be modified after initialization.");
        public void AppendInUnit(List<double> val, short unitId) => throw new Exception("Can not be modified after initialization.");
        public double GetSI() => this.measurement.GetSI();
        public void GetSI(out double[] val) => this.measurement.GetSI(out val);
        public double GetInUnit(short unitId) => this.measurement.GetInUnit(unitId);
        public void GetInUnit(out double[] val, short unitId) => measurement.GetInUnit(out val, unitId);
        public double[] GetSIRef() => this.measurement.GetSIRef();
        public MeasureEnum MeasureTag { get => this.measurement.MeasureTag; }
        public List<string> AvailableUnitStrs { get => this.measurement.AvailableUnitStrs; }
        public short DefaultUnitId { get => this.measurement.DefaultUnitId; }
        /// <summary>
        /// Hands out the underlying measurement reference itself for arithmetic, so the read-only
        /// guards of this class do not apply to it.
        /// </summary>
        public Measurement GetCore4ArithmeticOperations() => measurement;
        /// <summary>
        /// Unlike the value setters, the current display unit may be changed.
        /// </summary>
        public short CurrentUnitId { get => measurement.CurrentUnitId; set => measurement.CurrentUnitId = value; }
        public Measure MeasureObject { get => measurement.MeasureObject; }
        public override void Append(double[] dataSegment) => throw new Exception("Can not be modified after initialization.");
        internal override void Clear() => throw new Exception("Can not be modified after initialization.");
        /// <summary>
        /// Frames never report changes, and assignments are ignored.
        /// </summary>
        public override bool Modified { get => false; set { } }
        /// <summary>
        /// Overrides the base distribution, so no inner object receives database information from a
        /// frame.
        /// </summary>
        public override void DataBaseInformationDistribute(object dbInfo)
        {
            //无文件
        }
        public override List<object> GetInnerReplacement(Initiator purpose = Initiator.Inner)
        {
            return null;
        }
    }
    [Serializable]
    public class MeshPropertyActual : MeshProperty
    {
        private readonly Measurement data;
        /// <summary>
        /// The base constructor runs before data is assigned, so the measurement setter it calls
        /// has no effect, and this class keeps the given measurement itself.
        /// </summary>
        public MeshPropertyActual(QuantityInfo quantityInfo, Measurement data) : base(quantityInfo, data.MeasureObject)
        {
            this.data = data;
            // Extremes are taken from the stored values; without a value array the 0 and 1
            // placeholders stay.
            this.measurement.GetSI(out double[] val);
            if (val != null)
            {
                MinValue.SetSI(val.Min());
                MaxValue.SetSI(val.Max());
            }
        }
        /// <summary>
        /// Always returns the measurement passed to the constructor; assignments are ignored.
        /// </summary>
        protected override Measurement measurement
        {
            get => data;
            set { }
        }
    }

    [Serializable]
    public class MeshPropertyVirtual : MeshProperty, IVirtual
    {
        /// <summary>
        /// No measure is passed, so a measurement exists after construction only if the quantity
        /// info fixed one. Field initializers run before this base call, so the measurement created
        /// there is not reset to null afterwards.
        /// </summary>
        public MeshPropertyVirtual(QuantityInfo quantityInfo, IArithmeticInterpreter interpreter, int index) : base(quantityInfo, null)
        {
            this.interpreter = interpreter;
            this.Index = index;
        }
        protected override Measurement measurement
        {
            get
            {
                // Evaluation runs on first read. If it fails, the flag stays set and the next read
                // tries again, and in the meantime this returns whatever data holds.
                if (unCalculated && Recalculate())
                    unCalculated = false;
                return data;
            }
            set => data = value;
        }
        /// <summary>
        /// Evaluates the expression against this frame's context, copies the SI values into data
        /// and updates the extremes. Any exception, or a failure to create the structures, yields
        /// false.
        /// </summary>
        public bool Recalculate()
        {
            try
            {
                Measurement Extended = interpreter.Excute(this.Context);
                // When the measure was not known, the result's measure is simplified per unit and
                // adopted, and the measurement and limits are created from it.
                if (measureCanPostponed is null)
                {
                    for (short i = 0; i < Extended.MeasureObject.getUnitList().Count; i++)
                        Extended.MeasureObject.DimensionSimplificat(i); //简化当前量的台账
                    this.measureCanPostponed = Extended.MeasureObject;
                    if (!CreatDataStructure())
                        return false;
                }
                Extended.GetSI(out double[] val);
                // Only the values are copied; data keeps its own measure object.
                data.SetSI(val);
                if (val != null)
                {
                    MinValue.SetSI(val.Min());
                    MaxValue.SetSI(val.Max());
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
        public void CaseSnAttach(long caseSn) => CaseSn = caseSn;
        public void SubCaseIdAttach(int subCaseId) => SubCaseId = subCaseId;
        /// <summary>
        /// Built lazily and not serialized. Index is passed as the step number, so grid quantities
        /// in the expression resolve at this frame's step.
        /// </summary>
        private QuantityFinder Context
        {
            get
            {
                if (context is null)
                {
                    context = new QuantityFinder(CaseSn, SubCaseId, Index);
                }
                return context;
            }
            set => context = value;
        }
        [System.Runtime.Serialization.OnDeserialized]
        private void OnDeserializedMethod(System.Runtime.Serialization.StreamingContext context)
        {
            // Data and context are not serialized, so a deserialized frame is evaluated again on
            // first access, into data rebuilt from its measure.
            unCalculated = true;
            if (measureCanPostponed != null) data = new Measurement(measureCanPostponed);
        }
        private long CaseSn;
        private int SubCaseId;
        private int Index;
        private readonly IArithmeticInterpreter interpreter;
        /// <summary>
        /// The context is not serialized; the Context getter recreates it on next use.
        /// </summary>
        [NonSerialized] private QuantityFinder context;
        [NonSerialized] private Measurement data = null;
        [NonSerialized] private bool unCalculated = true;
    }
}
