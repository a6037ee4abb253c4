/*
 * Base contract for time series that can report their size, start time, per-index durations and
 * the dates on which changes occurred. The static helper merges those change dates from several
 * series into one sorted array with no repeats.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace BRABEREN.TimeSeriesData
{
    [Serializable]
    public abstract class TimeSeriesBase
    {
        public abstract int Count { get; }

        public abstract bool IsEmpty { get; }

        public abstract DateTime StartTime { get; }

        public abstract DateTime[] ChangeOccurredDates { get; }

        public abstract TimeSpan Duration(int i);
        public abstract void Clear();

        /// <summary>
        /// Creates an ordered array of distinct dates with no values.
        /// used for modification event tracing
        /// </summary>
        /// <param name="tSeries"></param>
        /// <returns></returns>
        public static DateTime[] ChangeOccurredDatesArrayMerge(params TimeSeriesBase[] tSeries)
        {
            // With no series passed, the result is null rather than an empty array.
            if (tSeries == null || tSeries.Length == 0)
            {
                return null;
            }

            IEnumerable<DateTime> allDates = new DateTime[0];
            foreach (TimeSeriesBase series in tSeries)
            {
                // Series whose change-date array is null are skipped, not treated as errors.
                if (series.ChangeOccurredDates != null)
                {
                    allDates = allDates.Concat(series.ChangeOccurredDates);
                }
            }

            // If every series had null or empty dates, the result is null as well.
            if (allDates.Count() == 0)
            {
                return null;
            }

            // Sorting first and then removing repeats gives ascending unique dates; for example,
            // [d3, d1] and [d1, d2] merge to [d1, d2, d3].
            return allDates.OrderBy(x => x).Distinct().ToArray();
        }
    }
}
