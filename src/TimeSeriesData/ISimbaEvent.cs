/*
 * Read-only event record: id, object name, event name and timestamp.
 */
using System;

namespace BRABEREN.TimeSeriesData
{
    public interface ISimbaEvent
    {
        long Id { get; }
        string ObjectName { get; }
        string EventName { get; }
        DateTime TimeStamp { get; }
    }
}
