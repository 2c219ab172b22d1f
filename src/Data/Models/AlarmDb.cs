/*
 * Persisted alarm row, with its asset reference, identifiers, text, time span and acknowledged and
 * blocked flags.
 */
using ElvoviaCommon.Libs.EntityFrameworkCore.Model;
using System;

namespace Braroro.Elvovia.TC.Omnia.FluxAdapter.Data.Models
{
    public class AlarmDb : IAlarmDb, IPersistenceEntity
    {
        public int Id { get; set; }
        public string AssociatedAsset { get; set; }
        public string Uid { get; set; }
        public string ExternalId { get; set; }
        public string Code { get; set; }
        public string Description { get; set; }
        public DateTime StartTime { get; set; }
        /// <summary>
        /// Nullable, unlike StartTime, so an alarm row can exist without an end time.
        /// </summary>
        public DateTime? EndTime { get; set; }
        public bool IsAcknowledged { get; set; }
        public bool IsBlocked { get; set; }
    }
}
