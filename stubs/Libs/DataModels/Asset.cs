// Stand-in for the maker's data models: an asset of the central system.
using System.Collections.Generic;

namespace Braroro.Elvovia.TC.Libs.DataModels
{
    public class Asset
    {
        public string Uid { get; set; }
        public int Id { get; set; }
        public string ExternalId { get; set; }
        public string SystemUid { get; set; }
        public AssetType Type { get; set; }
        public int TypeId { get; set; }
        public string Code { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// Uid of the asset this one belongs to.
        /// </summary>
        public string AssociatedAsset { get; set; }
        public List<Parameter> Parameters { get; set; }
        /// <summary>
        /// Uids of the measurement classifications, in the order of the device's classes.
        /// </summary>
        public List<string> MeasurementClassifications { get; set; }
    }
}
