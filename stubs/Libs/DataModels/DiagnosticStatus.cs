// Stand-in for the maker's data models: the status of an asset.
using System;
using System.Collections.Generic;

namespace Braroro.Elvovia.TC.Libs.DataModels
{
    public class DiagnosticStatus
    {
        public string AssociatedAsset { get; set; }
        public DateTime StatusTime { get; set; }
        public DateTime LastUpdateTime { get; set; }
        public List<Parameter> Parameters { get; set; }
    }
}
