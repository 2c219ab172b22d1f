// Stand-in for the maker's data models: alarms published together.
using System.Collections.Generic;

namespace Braroro.Elvovia.TC.Libs.DataModels
{
    public class AlarmCollection : List<Alarm>
    {
        public AlarmCollection(IEnumerable<Alarm> alarms) : base(alarms)
        {
        }
    }
}
