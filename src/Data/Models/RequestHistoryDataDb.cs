/*
 * Persisted history request holding the detection unit asked, the start and end of the requested
 * span, its slot length and an int Replied value.
 */
using ElvoviaCommon.Libs.EntityFrameworkCore.Model;
using System;

namespace Braroro.Elvovia.TC.Omnia.FluxAdapter.Data.Models
{
    public class RequestHistoryDataDb : IRequestHistoryDataDb, IPersistenceEntity
    {
        public int Id { get; set; }
        public int DetectionUnitId { get; set; }
        public DateTime StartTimestamp { get; set; }
        public DateTime EndTimestamp { get; set; }
        public int IntervalAggregateData { get; set; }
        public int Replied { get; set; }
    }
}
