// Stand-in for the maker's data models: the samples of one measurement classification.
using System.Collections.Generic;

namespace Braroro.Elvovia.TC.Libs.DataModels
{
    public class MeasurementClassificationData
    {
        public string UId { get; set; }
        public List<Sample> Samples { get; set; }
    }
}
