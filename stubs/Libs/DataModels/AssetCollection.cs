// Stand-in for the maker's data models: assets published together.
using System.Collections.Generic;

namespace Braroro.Elvovia.TC.Libs.DataModels
{
    public class AssetCollection : List<Asset>
    {
        public AssetCollection(IEnumerable<Asset> assets) : base(assets)
        {
        }
    }
}
