/*
 * A mutable record that ties a numeric device id to three GUID strings, a list of detector ids, a
 * next-measure time and a recovery-check flag.
 */
using System;
using System.Collections.Generic;

namespace Braroro.Elvovia.TC.Omnia.FluxAdapter.Data
{
    public class Device
    {
        public int DeviceId { get; set; }
        public string DU_GUID { get; set; }
        public string Cam_GUID { get; set; }
        public string VBID_GUID { get; set; }
        /// <summary>
        /// This starts as an empty list, so code can add detectors without a null check unless it
        /// reassigns the property.
        /// </summary>
        public List<int> Detectors { get; set; } = new List<int>();
        public DateTime NextMeasure { get; set; }
        public bool DoCheckRecover { get; set; }
    }
}
