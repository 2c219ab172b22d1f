// Stand-in for the maker's data models: statuses published together.
using System.Collections.Generic;

namespace Braroro.Elvovia.TC.Libs.DataModels
{
    public class DiagnosticStatusCollection : List<DiagnosticStatus>
    {
        public DiagnosticStatusCollection(IEnumerable<DiagnosticStatus> statuses) : base(statuses)
        {
        }
    }
}
