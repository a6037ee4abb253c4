/*
 * Holds a field quantity as a sequence of per-frame mesh properties and keeps overall minimum and
 * maximum limits across the frames. The actual variant converts each appended data segment from
 * its import unit into a new frame and wraps it in a Replacement. The virtual variant only counts
 * appended frames and builds each one lazily on its first Get, by evaluating a copied expression
 * interpreter for that frame index. Both variants fold each new frame's extremes into the shared
 * limits through LimitsRecalculate, and the first frame replaces the placeholder limits. When the
 * measure is unknown at construction, the virtual variant takes it from the first evaluated frame
 * and only then creates the limit measurements.
 */
using BRABEREN.CommandSystem;
using BRABEREN.Core;
using BRABEREN.KnotSystem;
using BRABEREN.Management;
using BRABEREN.UnitSystem;
using BRABEREN.Utils;
using System;
using System.Collections.Generic;

namespace BRABEREN.SimResultData
{
    [Serializable]
    public abstract class GridBasedQuantity : Quantity
    {
        /// <summary>
        /// Limits are created here only when the measure is already known; otherwise MinValue and
        /// MaxValue stay null until a later CreatDataStructure call.
        /// </summary>
        public GridBasedQuantity(QuantityInfo quantityInfo) : base(quantityInfo)
        {
            CreatDataStructure();
        }
        public override Measurement MinValue { get; set; }
        public override Measurement MaxValue { get; set; }
        /// <summary>
        /// Widens the overall limits to include a frame's extremes. On the first frame the limits
        /// are overwritten, which discards the 0 and 1 placeholders. A later frame with no values
        /// (Count of zero) leaves the limits unchanged. Example: limits 2..8 and a frame spanning
        /// 1..5 give 1..8.
        /// </summary>
        protected void LimitsRecalculate(Quantity newFrame, bool isFirstFrame)
        {
            var lower = newFrame.MinValue;
            var upper = newFrame.MaxValue;
            if (isFirstFrame)
            {
                // The first frame's extremes are copied, so widening the limits later leaves the
                // frame's own extremes alone.
                MinValue.SetSI(lower.GetSI());
                MaxValue.SetSI(upper.GetSI());
                return;
            }
            if (lower.Count > 0 && MinValue.GetSI() > lower.GetSI())
                MinValue.SetSI(lower.GetSI());
            if (upper.Count > 0 && MaxValue.GetSI() < upper.GetSI())
                MaxValue.SetSI(upper.GetSI());
        }
        /// <summary>
        /// Creates the limits once, with placeholder values 0 and 1, and reports whether it did. It
        /// returns false when the measure is still unknown or the limits already exist, so calling
        /// it again does no harm.
        /// </summary>
        protected bool CreatDataStructure()
        {
            if (measureCanPostponed is null)
                return false;
            if (!(MinValue is null))
                return false;
            MinValue = new Measurement(measureCanPostponed);
            MinValue.SetSI(0);
            MaxValue = new Measurement(measureCanPostponed);
            MaxValue.SetSI(1);
            return true;
        }
        public abstract MeshProperty Get(int index);
        public abstract void Discard();
    }

    [Serializable]
    public class GridBasedQuantityActual : GridBasedQuantity
    {
        /// <summary>
        /// Each frame is wrapped in a Replacement, and these wrappers are what GetInnerReplacement
        /// hands to the base class for database information.
        /// </summary>
        private List<Replacement<MeshProperty>> props;
        public GridBasedQuantityActual(QuantityInfo quantityInfo) : base(quantityInfo) => props = new List<Replacement<MeshProperty>>();
        public override int Count { get => props.Count; }
        public override void Append(double[] dataSegment)
        {
            // The segment is read in the quantity's import unit and stored as a measurement of the
            // quantity's declared measure.
            Measurement dataSegmentMeasurement = new Measurement(qi.measure);
            dataSegmentMeasurement.SetInUnit(dataSegment, qi.importUnitId);
            MeshProperty frame = new MeshPropertyActual(qi, dataSegmentMeasurement);
            props.Add(new Replacement<MeshProperty>(frame));
            // Count already includes the frame just added, so the first frame appended sees Count
            // == 1 and resets the limits.
            LimitsRecalculate(frame, Count == 1);
            Modified = true;
        }
        internal override void Clear()
        {
            foreach (var item in props)
                item.Disconnect();
            props.Clear();
        }
        public override void Discard()
        {
            foreach (var item in props)
                item.Discard();
        }
        public override MeshProperty Get(int index)
        {
            if (Count == 0 || index < 0 || index >= Count) throw new IndexOutOfRangeException("The serial number of the requested field data is incorrect");
            return props[index].Value;
        }
        public override List<object> GetInnerReplacement(Initiator purpose = Initiator.Inner)
        {
            List<object> replacements = new List<object>();
            // A fresh list is returned, so adding to it or removing from it does not change the
            // stored frames.
            replacements.AddRange(props);
            return replacements;
        }
    }

    [Serializable]
    public class GridBasedQuantityVirtual : GridBasedQuantity, IVirtual
    {
        private readonly IArithmeticInterpreter interpreter;
        /// <summary>
        /// Case serial number and subcase id are attached after construction and passed on to each
        /// frame built in Get.
        /// </summary>
        private long CaseSn;
        private int SubCaseId;
        /// <summary>
        /// Number of frames appended, kept apart from how many frames are cached.
        /// </summary>
        private int count;
        /// <summary>
        /// Cache of frames already built, keyed by frame index. It is not serialized, and
        /// VirtualPropsDic recreates it empty, so frames are rebuilt on demand after
        /// deserialization.
        /// </summary>
        [NonSerialized] private Dictionary<int, MeshPropertyVirtual> virtualPropsDic;
        private Dictionary<int, MeshPropertyVirtual> VirtualPropsDic
        {
            get
            {
                //反序列化后该字段为空，此处用代码创建来规避
                if (this.virtualPropsDic == null)
                {
                    this.virtualPropsDic = new Dictionary<int, MeshPropertyVirtual>();
                }
                return this.virtualPropsDic;
            }
        }
        public GridBasedQuantityVirtual(QuantityInfo quantityInfo, string command) : base(quantityInfo)
        {
            // The command text is parsed once here; Get deep-copies this interpreter for each
            // frame.
            interpreter = Expression.Interpreter(command);
        }
        public override int Count { get => count; }
        public override void Append(double[] dataSegment = null)
        {
            // No data is stored; appending only makes one more frame index valid for Get.
            ++count;
            Modified = true;
        }
        internal override void Clear()
        {
            // Clear also resets the frame count, whereas Discard keeps it, so the same frames are
            // rebuilt on the next Get.
            virtualPropsDic = null;
            count = 0;
        }
        public override void Discard() => virtualPropsDic = null;
        public override MeshProperty Get(int index)
        {
            if (index < 0 || index >= count)
                throw new IndexOutOfRangeException("The serial number of the requested field data is incorrect");
            // A frame is built and evaluated only on its first request; later calls for the same
            // index return the cached object.
            if (!VirtualPropsDic.ContainsKey(index))
            {
                // Each frame gets its own copy of the interpreter, so frames for different indices
                // do not share one interpreter instance.
                IArithmeticInterpreter interpreter = Method.DeepCopyByBinary(this.interpreter);
                MeshPropertyVirtual property = new MeshPropertyVirtual(qi, interpreter, index);
                property.CaseSnAttach(CaseSn);
                property.SubCaseIdAttach(SubCaseId);
                virtualPropsDic[index] = property;
                // Reading Count goes through the frame's measurement getter, which runs the
                // evaluation now, before the measure and extremes below are read.
                var _ = property.Count;
                // When the quantity's measure was undetermined, the first evaluated frame supplies
                // it with its unit list simplified, and the limit measurements are created from
                // it.
                if (measureCanPostponed == null)
                {
                    for (short i = 0; i < property.MeasureObject.getUnitList().Count; i++)
                        property.MeasureObject.DimensionSimplificat(i); //简化当前量的台账
                    measureCanPostponed = property.MeasureObject;
                    CreatDataStructure();
                }
                // The cache size, not the index, decides which frame counts as first: whichever
                // index is requested first resets the limits.
                LimitsRecalculate(property, VirtualPropsDic.Count == 1);
            }
            return VirtualPropsDic[index];
        }
        /// <summary>
        /// Only frames built after this call receive the new case or subcase; cached frames keep
        /// the values they were built with.
        /// </summary>
        public void CaseSnAttach(long caseSn) => CaseSn = caseSn;
        public void SubCaseIdAttach(int subCaseId) => SubCaseId = subCaseId;
        /// <summary>
        /// Virtual frames hold no replacements, so there is no database information to distribute.
        /// </summary>
        public override List<object> GetInnerReplacement(Initiator purpose = Initiator.Inner) => null;
        public bool Recalculate()
        {
            throw new NotSupportedException();
        }
    }
}
