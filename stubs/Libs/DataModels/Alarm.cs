// Stand-in for the maker's data models: an alarm of an asset.
using System;

namespace Braroro.Elvovia.TC.Libs.DataModels
{
    public class Alarm
    {
        public string Uid { get; set; }
        public string AssociatedAsset { get; set; }
        public string ExternalId { get; set; }
        public string Code { get; set; }
        public string Description { get; set; }
        public DateTime StartTime { get; set; }
        /// <summary>
        /// Null while the alarm is open.
        /// </summary>
        public DateTime? EndTime { get; set; }
    }
}
