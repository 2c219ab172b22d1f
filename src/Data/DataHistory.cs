using System;
using System.Collections.Generic;

namespace Braroro.Elvovia.TC.Omnia.FluxAdapter.Data
{
    public class DataHistory
    {
        /// <summary>
        /// Selects the layout of the record; AggregatedHistory is set only for the aggregated type.
        /// </summary>
        public FluxDeviceType DeviceType { get; set; }                  // Actual value is either 3 or 45
        public int DeviceId { get; set; }                               // Unique device id of the Integrated Channel Detector
        public DateTime TimeStamp { get; set; }
        public int ZoneId { get; set; }                                 // Zone id of Channel or Group
        public int Occupancy { get; set; }                              // Channel or Group percent occupancy
        public int Confidence { get; set; }                             // Channel or Group detection confidence (percentage)
        public int Length { get; set; }                                 // Channel or Group estimated vehicle length in cm
        public int Headway { get; set; }                                // Channel or Group headway in seconds
        public int Density { get; set; }                                // Channel or Group density in vehicles per km
        public uint HeadwaySq { get; set; }                             // Channel or Group headway square in hundredth of a second
        public int NumClasses { get; set; }                             // Number of classes
        /// <summary>
        /// Class items appear in the order the device sends them; consumers map them to
        /// classifications by position.
        /// </summary>
        public List<DataHistoryClass> DataHistoryClasses { get; set; }  // List of class data items
        /// <summary>
        /// Null for other device types, so readers such as TaskRecover that use it unconditionally
        /// need the aggregated type.
        /// </summary>
        public FluxIntegratedDataClass AggregatedHistory { get; set; }    // Present only when Devtype = 45; describes the resulting aggregate obtained by multiplexing
    }
}
