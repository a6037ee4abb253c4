/*
 * Time axis measurement anchored at a start date, whose values GetDates converts to calendar
 * dates.
 */
using System;
using BRABEREN.UnitSystem;

namespace BRABEREN.SimResultData
{
    [Serializable]
    public class Time : Measurement
    {
        private const short DayUnitId = Measure.DayInTime;

        private readonly DateTime startTime;

        public Time(DateTime startTime) : base(MeasureEnum.TIME)
        {
            this.startTime = startTime;
        }

        public DateTime StartTime => startTime;

        public void GetDates(out DateTime[] val)
        {
            val = new DateTime[value.Length];
            // Values are read in days and added to startTime, so a value of 1.5 days gives
            // startTime plus 36 hours.
            GetInUnit(out double[] days, DayUnitId);
            for (int i = 0; i < value.Length; i++)
                val[i] = startTime.AddDays(days[i]);
        }
    }
}
