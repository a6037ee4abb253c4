/*
 * Checks that TimeSeries keeps events ordered by time whatever order they are added in, and tests
 * its lookups by time point, by period and on a time grid. Series() adds four events out of order,
 * two of them on day 10. Of those two, the one added later sorts after the other, so the values
 * run 1, 2, 22, 3.
 */
using System;
using System.Linq;
using BRABEREN.TimeSeriesData;
using Xunit;

namespace BRABEREN.Tests
{
    public class TimeSeriesTests
    {
        private static readonly DateTime T0 = new DateTime(2024, 1, 1);

        /// <summary>Values 1, 2, 3 on days 0, 10 and 20, and a second event on day 10.</summary>
        private static TimeSeries<SimpleEvent<int>> Series()
        {
            var series = new TimeSeries<SimpleEvent<int>>();
            series.Add(new SimpleEvent<int>(T0.AddDays(20), 3));
            series.Add(new SimpleEvent<int>(T0, 1));
            series.Add(new SimpleEvent<int>(T0.AddDays(10), 2));
            series.Add(new SimpleEvent<int>(T0.AddDays(10), 22));
            return series;
        }

        [Fact]
        public void FindLastTellsWhereATimeFalls()
        {
            var series = Series();
            Assert.Equal(CoverageMode.Empty, new TimeSeries<SimpleEvent<int>>().FindLast(T0, out _));
            Assert.Equal(CoverageMode.Before, series.FindLast(T0.AddDays(-1), out _));
            // An exact hit returns the last event at that time, which is index 2 holding 22. A
            // time between events is Imprecise and points to the last earlier event. A time past
            // the end is After, with the last index.
            Assert.Equal(CoverageMode.Presence, series.FindLast(T0.AddDays(10), out int i));
            Assert.Equal(22, series.At(i).Value);
            Assert.Equal(CoverageMode.Imprecise, series.FindLast(T0.AddDays(15), out i));
            Assert.Equal(22, series.At(i).Value);
            Assert.Equal(CoverageMode.Presence, series.FindLast(T0.AddDays(20), out i));
            Assert.Equal(3, i);
            Assert.Equal(CoverageMode.After, series.FindLast(T0.AddDays(30), out i));
            Assert.Equal(3, i);

            var close = new TimeSeries<SimpleEvent<int>>();
            // Events half a second apart are still ordered by time, so the sorting keeps
            // sub-second precision.
            close.Add(new SimpleEvent<int>(T0.AddMilliseconds(500), 2));
            close.Add(new SimpleEvent<int>(T0, 1));
            Assert.Equal(new[] { 1, 2 }, new[] { close.At(0).Value, close.At(1).Value });
        }

        [Fact]
        public void LookupsAroundATimeStamp()
        {
            var series = Series();
            // A period includes its start and excludes its end, so day 0 to day 20 leaves out the
            // day-20 event.
            Assert.Equal(new[] { 1, 2, 22 }, series.FindInTimePeriod(T0, T0.AddDays(20)).Select(e => e.Value));
            Assert.Equal(new[] { 2, 22, 3 }, series.FindInTimePeriod(T0.AddDays(5), T0.AddDays(40)).Select(e => e.Value));
            Assert.Empty(series.FindInTimePeriod(T0.AddDays(-9), T0.AddDays(-1)));

            Assert.Equal(22, series.FindLastWithTimeStamp(T0.AddDays(10)).Value);
            Assert.Null(series.FindLastWithTimeStamp(T0.AddDays(-1)));
            // The search is strictly before the given time: day 10 returns the day-0 event, and
            // nothing lies before T0.
            Assert.Equal(1, series.FindLastBeforeTimeStamp(T0.AddDays(10)).Value);
            Assert.Equal(22, series.FindLastBeforeTimeStamp(T0.AddDays(11)).Value);
            Assert.Null(series.FindLastBeforeTimeStamp(T0));

            Assert.True(series.IsCurrentState(series.Last()));
            // An equal but separately created event is not the current state.
            Assert.False(series.IsCurrentState(new SimpleEvent<int>(T0.AddDays(20), 3)));
        }

        [Fact]
        public void StatesOnATimeGridAndDurations()
        {
            var series = Series();
            // Each grid time gets the state in force at that moment, or null before the first
            // event. Day 12 gets 22 and day 25 gets 3.
            var states = series.GetOnTimeStep(new[] { T0.AddDays(-1), T0, T0.AddDays(12), T0.AddDays(25) });
            Assert.Null(states[0]);
            Assert.Equal(new[] { 1, 22, 3 }, states.Skip(1).Select(e => e.Value));
            Assert.Null(series.GetOnTimeStep(new DateTime[0]));

            // Duration runs to the next later time: 10 days for index 0, and zero for index 1
            // because index 2 shares its time. The last event gets TimeSpan.MaxValue. Each change
            // time is listed only once.
            Assert.Equal(TimeSpan.FromDays(10), series.Duration(0));
            Assert.Equal(TimeSpan.Zero, series.Duration(1));
            Assert.Equal(TimeSpan.MaxValue, series.Duration(3));
            Assert.Equal(new[] { T0, T0.AddDays(10), T0.AddDays(20) }, series.ChangeOccurredDates);

            // StartTime follows the earliest remaining event and falls back to DateTime.MinValue
            // once the series is empty.
            series.RemoveAt(0);
            Assert.Equal(T0.AddDays(10), series.StartTime);
            series.Clear();
            Assert.True(series.IsEmpty);
            Assert.Equal(DateTime.MinValue, series.StartTime);
        }

        [Fact]
        public void ChangeDatesOfSeveralSeriesMerge()
        {
            var other = new TimeSeries<SimpleEvent<double>>();
            other.Add(new SimpleEvent<double>(T0.AddDays(5), 0.5));
            other.Add(new SimpleEvent<double>(T0.AddDays(20), 0.7));
            // Merged change dates are the sorted union without repeats. An empty series, or no
            // series at all, gives null.
            Assert.Equal(new[] { T0, T0.AddDays(5), T0.AddDays(10), T0.AddDays(20) },
                TimeSeriesBase.ChangeOccurredDatesArrayMerge(Series(), other));
            Assert.Null(TimeSeriesBase.ChangeOccurredDatesArrayMerge(new TimeSeries<SimpleEvent<int>>()));
            Assert.Null(TimeSeriesBase.ChangeOccurredDatesArrayMerge());
        }
    }
}
