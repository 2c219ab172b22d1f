/*
 * Read-only view of a stored history request: the detection unit, its time window, the aggregation
 * interval and an integer Replied value.
 */
using System;

namespace Braroro.Elvovia.TC.Omnia.FluxAdapter.Data.Models
{
    public interface IRequestHistoryDataDb
    {
        int Id { get; }
        int DetectionUnitId { get; }
        DateTime StartTimestamp { get; }
        DateTime EndTimestamp { get; }
        int IntervalAggregateData { get; }
        int Replied { get; }
    }
}
