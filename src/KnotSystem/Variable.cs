/*
 * Extends a double parameter with the settings used to vary it. These are generated values from a
 * range or a listed set, a range from an undulation value or explicit bounds, a distribution type,
 * and the listed values. Bounds and listed values are kept in SI and converted through
 * MeasureObject with CurrentUnitId on each get and set. Setters skip unchanged values; otherwise
 * they call ChangeDetected and re-run Validation, which reports missing or inconsistent settings
 * through AddIncomp or RemoveIncomp. IsSampling saves the current value so Switch can step through
 * listed values and the original can be restored.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BRABEREN.Utils;
using BRABEREN.UnitSystem;

namespace BRABEREN.KnotSystem
{
    [Serializable]
    public class Variable : ParameterDouble
    {
        private bool isSuppressed = false;

        private bool isSampling = false;
        /// <summary>
        /// Value saved when sampling starts and written back when it stops; NaN until IsSampling is
        /// first set true.
        /// </summary>
        private double originalValueSI = double.NaN;
        public enum SamplingMethod
        {
            AutoGen = 0x00,
            Specified = 0x01
        }
        public enum RangeMode
        {
            Undulate = 0x00,
            Specified = 0x01
        }
        public enum DistributionType
        {
            Uniform = 0x00,
            Normal = 0x01,
            Tri = 0x02
        }
        private SamplingMethod sampling = SamplingMethod.AutoGen;
        private RangeMode range = RangeMode.Undulate;
        private DistributionType iniType = DistributionType.Uniform;
        /// <summary>
        /// NaN means the bound is not set; Validation reports that when explicit bounds are
        /// required.
        /// </summary>
        private double rangeMinSI = double.NaN;
        private double rangeMaxSI = double.NaN;
        private double undulate = 20;
        /// <summary>
        /// Listed values in SI; null and empty both count as having no values.
        /// </summary>
        private double[] enumValuesSI = null;

        /// <summary>
        /// Resolves the enum tag to a Measure and defers to the other constructor.
        /// </summary>
        public Variable(string name, MeasureEnum measureTag):this(name, Measure.Convert(measureTag))
        {
        }
        public Variable(string name, Measure measure) : base(name, measure)
        {
        }

        public void Activate()
        {
            AddVari(); ChangeDetected();
        }
        public void Inactivate()
        {
            RemoveVari(); ChangeDetected();
        }

        public bool IsSuppressed
        {
            get { return isSuppressed; }
            // Assigning the current value returns early, so no change or notification is raised
            // for it; a change re-runs Validation, which a suppressed variable always passes.
            set { if (isSuppressed == value) return; isSuppressed = value; ChangeDetected(); Validation(); PropertyChangedNotify("IsSuppressed"); }
        }

        public bool IsSampling
        {
            get { return isSampling; }
            set
            {
                // Turning sampling on stores the current SI value, and turning it off writes that
                // value back, so Switch calls made in between are undone. Setting true twice saves
                // whatever value is current at the second call. Setting false without an earlier
                // true passes NaN to Switch2VariSI.
                if (value)
                {
                    originalValueSI = GetSI();
                    isSampling = true;
                }
                else
                {
                    Switch2VariSI(originalValueSI);
                    isSampling = false;
                }
            }
        }
        /// <summary>
        /// Writes listed value i, held in SI, as the parameter value; i must lie in 0..EnumCount-1.
        /// </summary>
        public void Switch(int i)
        {
            Switch2VariSI(enumValuesSI[i]);
        }
        /// <summary>
        /// 表示采样方式
        /// </summary>
        public SamplingMethod Sampling
        {
            get { return sampling; }
            // Setting the same mode returns early; a change re-runs Validation, since the required
            // settings depend on the mode.
            set { if (sampling == value) return; sampling = value; ChangeDetected(); Validation(); }
        }

        /// <summary>
        /// 表示采样范围取法
        /// </summary>
        public RangeMode Range
        {
            get { return range; }
            set { if (range == value) return; range = value; ChangeDetected(); Validation(); }
        }

        /// <summary>
        /// The three IsOpt flags are views over Sampling and Range. Option 1 is AutoGen with
        /// Undulate, option 2 is AutoGen with Specified bounds, and option 3 is Specified sampling
        /// whatever Range is. Each setter ignores the assigned value, selects its option and
        /// notifies all three, because changing one flips the others.
        /// </summary>
        public bool IsOpt1On
        {
            get { return Sampling == SamplingMethod.AutoGen && Range == RangeMode.Undulate; }
            set { Sampling = SamplingMethod.AutoGen; Range = RangeMode.Undulate; PropertyChangedNotify("IsOpt1On");PropertyChangedNotify("IsOpt2On");PropertyChangedNotify("IsOpt3On"); }
        }
        public bool IsOpt2On
        {
            get { return Sampling == SamplingMethod.AutoGen && Range == RangeMode.Specified; }
            set { Sampling = SamplingMethod.AutoGen; Range = RangeMode.Specified; PropertyChangedNotify("IsOpt1On"); PropertyChangedNotify("IsOpt2On"); PropertyChangedNotify("IsOpt3On"); }
        }

        public bool IsOpt3On
        {
            get { return Sampling == SamplingMethod.Specified; }
            set { Sampling = SamplingMethod.Specified; PropertyChangedNotify("IsOpt1On"); PropertyChangedNotify("IsOpt2On"); PropertyChangedNotify("IsOpt3On"); }
        }
        public double RangeMin
        {
            get { return MeasureObject.getData(rangeMinSI, CurrentUnitId); }
            set
            {
                // The value arrives in the current unit and is converted to SI before the
                // no-change check, so equality is judged in SI.
                value = MeasureObject.getSIData(value, CurrentUnitId);
                if (rangeMinSI == value) return;  rangeMinSI = value; ChangeDetected(); Validation();
                PropertyChangedNotify("RangeMin");
            }
        }

        public double RangeMax
        {
            get { return MeasureObject.getData(rangeMaxSI, CurrentUnitId); }
            set
            {
                value = MeasureObject.getSIData(value, CurrentUnitId);
                if (rangeMaxSI == value) return; rangeMaxSI = value; ChangeDetected(); Validation();
                PropertyChangedNotify("RangeMax");
            }
        }

        public double Undulate
        {
            get { return undulate; }
            // Undulate is stored as given, with no unit conversion.
            set { if (undulate == value) return; undulate = value; ChangeDetected(); Validation(); 
            PropertyChangedNotify("Undulate");
            }
        }

        public DistributionType IniType
        {
            get { return iniType; }
            set
            {
                if (iniType == value) return; iniType = value;
                ChangeDetected(); Validation();
                PropertyChangedNotify("IniType");
            }
        }


        public int EnumCount
        {
            get 
            {
                if (enumValuesSI == null) return 0;
                return enumValuesSI.Length;
            }
        }

        //SamplingMethod.Specified方式要用到
        public double[] EnumValues
        {
            get
            {
                if (enumValuesSI == null || enumValuesSI.Length == 0) return null;

                // Returns a converted copy, so the caller never holds the stored SI array; null or
                // empty storage yields null.
                double[] ar = new double[enumValuesSI.Length];
                Array.Copy(enumValuesSI, ar, enumValuesSI.Length);
                MeasureObject.getData(ar, CurrentUnitId);
                return ar;
            }
            set 
            {                if (value != null)
                {
                   // Non-null input is passed through getSIData before being compared with the
                   // stored SI values; an equal sequence returns early.
                   MeasureObject.getSIData(value, CurrentUnitId);
                   if (enumValuesSI != null && enumValuesSI.SequenceEqual(value)) return;
                }
              
                // The caller's array itself is stored, not a copy; null is always stored and
                // signalled, even when nothing was set before.
                enumValuesSI = value; ChangeDetected();
                Validation();
                PropertyChangedNotify("EnumValues");
            }
        }
        
        public override KnotObjType Category
        {
            get { return KnotObjType.VARIBALE; }
        }

        /// <summary>
        /// Uses &amp; rather than &amp;&amp; so EqualWithVars runs even when the base comparison
        /// fails, letting differences collect entries from both.
        /// </summary>
        protected override bool Equal(Knot another, ref List<string> differences)
        {
            //注意 先比较父类属性
            return base.Equal(another, ref differences) & EqualWithVars(another, ref differences);
        }
        /// <summary>
        /// Compares the variation settings with another Variable. With a null differences list it
        /// returns false at the first mismatch. Otherwise it keeps going and records each mismatch
        /// as FullName:(Field)other→this. For example, it records :(Sampling)AutoGen→Specified when
        /// the other uses AutoGen and this one uses Specified.
        /// </summary>
        private bool EqualWithVars(Knot another, ref List<string> differences)
        {
            var a = another as Variable;
            var E = true;

            if (IsSuppressed != a.IsSuppressed)
            {
                E = false;
                if (differences != null)
                {
                    differences.Add(this.FullName + ":(IsSuppressed)" + a.IsSuppressed.ToString() + "→" + IsSuppressed.ToString());
                }
                else
                {
                    return E;
                }
            }

            if (Sampling != a.Sampling)
            {
                E = false;
                if (differences != null)
                {
                    differences.Add(this.FullName + ":(Sampling)" + a.Sampling.ToString() + "→" + Sampling.ToString());
                }
                else
                {
                    return E;
                }
            }

            if (Range != a.Range)
            {
                E = false;
                if (differences != null)
                {
                    differences.Add(this.FullName + ":(Range)" + a.Range.ToString() + "→" + Range.ToString());
                }
                else
                {
                    return E;
                }
            }
            if (IniType != a.IniType)
            {
                E = false;
                if (differences != null)
                {
                    differences.Add(this.FullName + ":(IniType)" + a.IniType.ToString() + "→" + IniType.ToString());
                }
                else
                {
                    return E;    
                }
            }
            #region string
            // Both sides convert with this instance's default unit, so values are compared in one
            // unit whatever each object's current unit is.
            var defaultUnitId = DefaultUnitId;

            // Bounds are compared in the default unit as formatted strings, with NaN written as
            // "NaN". Two unset bounds therefore count as equal, which a direct double comparison
            // would not.
            string currentValue = Method.Number2String(MeasureObject.getData(rangeMaxSI, defaultUnitId), "NaN");
            string anotherValue = Method.Number2String(a.MeasureObject.getData(a.rangeMaxSI, defaultUnitId), "NaN");

            if (string.Equals(currentValue, anotherValue) == false)
            {
                E = false;
                if (differences != null)
                {
                    differences.Add(this.FullName + ":(RangeMax)(UnitId=" + defaultUnitId + ")" + anotherValue + "→" + currentValue);
                }
                else
                {
                    return E;
                }
            }
            currentValue = Method.Number2String(MeasureObject.getData(rangeMinSI, defaultUnitId), "NaN");
            anotherValue = Method.Number2String(a.MeasureObject.getData(a.rangeMinSI, defaultUnitId), "NaN");
            if (string.Equals(currentValue, anotherValue)== false)
            {
                E = false;
                if (differences != null)
                {
                    differences.Add(this.FullName + ":(RangeMin)(UnitId=" + defaultUnitId + ")" + anotherValue + "→" + currentValue);
                }
                else
                {
                    return E;
                }
            }
            // Undulate is stored without conversion, so the raw doubles are compared.
            if (Undulate != a.Undulate)
            {
                E = false;
                if (differences != null)
                {
                    differences.Add(this.FullName + ":(Undulate)" + a.Undulate.ToString() + "→" + Undulate.ToString());
                }
                else
                {
                    return E;
                }
            }
            // Null and empty enum arrays both give an empty string, so they compare as equal.
            currentValue = Method.NumberArray2String(enumValuesSI?.Select(x => MeasureObject.getData(x, defaultUnitId)).ToArray(), "NaN");
            anotherValue = Method.NumberArray2String(a.enumValuesSI?.Select(x => a.MeasureObject.getData(x, defaultUnitId)).ToArray(), "NaN");
            if (string.Equals(currentValue, anotherValue)==false)
            {
                E = false;
                if (differences != null)
                {
                    differences.Add(this.FullName + ":(EnumValues)(UnitId=" + defaultUnitId + ")" + anotherValue + "→" + currentValue);
                }
                else
                {
                    return E;
                }
            }
            #endregion

            return E;
        }
        public override void Validation()
        {
            if (VariablesCount == 0 || IsSuppressed)//如果没有任何一个变幻处于激活状态或者抑制状态，直接解除与求解对象程序的不完整关系
            {
                RemoveIncomp();
                return;
            }

            // Gathers one message per missing or inconsistent setting; the method ends by
            // registering the list or clearing the state.
            List<string> Incompletes = new List<string>();



            switch (Sampling)
            {
                case SamplingMethod.AutoGen:
                    switch (Range)
                    {
                        case RangeMode.Undulate:
                            break;
                        // Explicit bounds need both values, and min above max is flagged only when
                        // both are set: RangeMin 5 with RangeMax 2 adds RangeMin>RangeMax.
                        case RangeMode.Specified:
                            if (double.IsNaN(RangeMin)) Incompletes.Add(FullName + ":RangeMin" + "→UD");

                            if (double.IsNaN(RangeMax)) Incompletes.Add(FullName + ":RangeMax" + "→UD");

                            if (double.IsNaN(RangeMin) == false && double.IsNaN(RangeMax) == false && RangeMin > RangeMax) Incompletes.Add(FullName + ":RangeMin>RangeMax");
                            break;
                    }
                    switch (IniType)
                    {
                        case DistributionType.Uniform:
                            break;
                        case DistributionType.Normal:
                            break;
                        case DistributionType.Tri:
                            break;
                        default:
                            break;
                    }
                    break;
                case SamplingMethod.Specified:
                    // Listed sampling needs at least one value; a null or empty list is flagged.
                    if (EnumCount == 0) Incompletes.Add(FullName + ":EnumCount.Length" + "→UD");

                    break;
                default:
                    break;
            }

            // An empty list clears any earlier incompleteness, so fixing a setting and
            // re-validating removes the report.
            if (Incompletes.Count != 0) AddIncomp(Incompletes);
            else RemoveIncomp();
        }
       
    }
}
