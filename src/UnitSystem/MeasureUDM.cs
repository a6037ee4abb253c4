using System;
using System.Collections.Generic;
using System.Linq;
using BRABEREN.CommandSystem;

namespace BRABEREN.UnitSystem
{
    /// <summary>
    /// This is user defined Measure
    /// </summary>
    [Serializable]
    public class MeasureUDM : Measure
    {
        /// <summary>
        /// used to create UDM by other user
        /// </summary>
        /// <param name="command"></param>
        /// <param name="measureInstantiators"></param>
        /// <returns></returns>
        public static MeasureUDM Generate(string command,
            List<IMeasurementInquirer> measureInstantiators)
        {
            IArithmeticInterpreter interpreter = null;
            try
            {
                interpreter = Expression.Interpreter(command);
            }
            catch (Exception e)
            {
                throw new Exception("Generate custom unit error: " + e.Message);
            }

            // Each entry of measureInstantiators yields at most one measure, so the list can end
            // up shorter than the instantiator list.
            var measures = new List<MeasureUDM>();
            for (int i = 0; i < measureInstantiators.Count; i++)
            {
                try
                {
                    // The interpretation is discarded after each run so the next instantiator
                    // starts from a fresh state.
                    var m = interpreter.Excute(measureInstantiators[i]);
                    interpreter.DiscardInterpretation();
                    var md = m.MeasureObject as MeasureUDM;
                    // The instantiator's position in the list is recorded as the unit index so
                    // Merge can place each dimension where it belongs.
                    md.UnitIndexInMeasureSystem = new short[] { (short)i };
                    measures.Add(md);
                }
                catch (Exception)
                {
                    // A run that failed halfway must not leave its variables for the next one.
                    interpreter.DiscardInterpretation();
                }
            }

            // Merge sizes its map by the highest instantiator position that succeeded; a skipped
            // position points at the first dimension.
            var measure = MeasureUDM.Merge(measures.ToArray());
            // The default unit is whatever the last slot of the merged map points to.
            measure.DefaultUnitId = measure.UnitIndexInMeasureSystem[measure.UnitIndexInMeasureSystem.Length - 1];
            return measure;
        }

        /// <summary>
        /// Merges the dimensions of the given measures into one measure
        /// </summary>
        /// <param name="measures"></param>
        /// <returns></returns>
        static private MeasureUDM Merge(params MeasureUDM[] measures)
        {
            var m = new MeasureUDM();
            // The map is indexed by unit index, and each slot holds the position of that unit's
            // dimension within this measure.
            m.UnitIndexInMeasureSystem = new short[measures.Length == 0 ? 0 : measures.Max(x => x.UnitIndexInMeasureSystem[0]) + 1];
            foreach (var measure in measures)
            {
                var t = measure.dimensions[0];
                // The dimension is simplified before its name is compared, so forms that simplify
                // to the same name share one dimension.
                t.Simplification();
                // Duplicate dimension names are added only once; later units that match reuse the
                // existing index.
                if (!m.dimensions_names.Contains(t.Name))
                {
                    m.addDimension(t);
                }
                int index = m.dimensions_names.IndexOf(t.Name);
                short unitIndex = measure.UnitIndexInMeasureSystem[0];
                m.UnitIndexInMeasureSystem[unitIndex] = (short)index;
            }
            return m;
        }

        public MeasureUDM()
        {
            tag = MeasureEnum.USER_DEFINED;
        }

        /// <summary>
        /// Index in measure system
        /// </summary>
        public short[] UnitIndexInMeasureSystem { get; set; }
    }
}
