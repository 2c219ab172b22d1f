// Stand-in for the maker's data models: a traffic measurement of an asset.
using System;
using System.Collections.Generic;

namespace Braroro.Elvovia.TC.Libs.DataModels
{
    public class Measurement
    {
        public MeasurementType Type { get; set; }
        public MeasurementDataType DataType { get; set; }
        public DateTime MeasurementTime { get; set; }
        public string AssociatedAsset { get; set; }
        public List<Sample> Samples { get; set; }
        public List<MeasurementClassificationData> Classifications { get; set; }
    }
}
