// Stand-in for the maker's data models: measurements published together.
using System.Collections.Generic;

namespace Braroro.Elvovia.TC.Libs.DataModels
{
    public class MeasurementCollection : List<Measurement>
    {
        public MeasurementCollection(Measurement measurement) : base(new[] { measurement })
        {
        }

        public MeasurementCollection(IEnumerable<Measurement> measurements) : base(measurements)
        {
        }
    }
}
