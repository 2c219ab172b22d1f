// Stand-in for the maker's status map client: look-ups over a list of assets.
using System.Collections.Generic;
using System.Linq;
using Braroro.Elvovia.TC.Libs.DataModels;

namespace Braroro.Elvovia.TC.Libs.StatusMap
{
    public class AssetStatusMap
    {
        private readonly List<Asset> assets;

        public AssetStatusMap(IEnumerable<Asset> assets)
        {
            this.assets = assets.ToList();
        }

        /// <summary>
        /// The asset with that external id, system and type; null when unknown.
        /// </summary>
        public Asset Get(AssetExternalKey key) =>
            assets.FirstOrDefault(a => a.ExternalId == key.ExternalId && a.SystemUid == key.SystemUId && a.Type == key.Type);

        public IEnumerable<Asset> GetAll(AssetType type) => assets.Where(a => a.Type == type);

        public IEnumerable<Asset> GetAll(SystemKey key) => assets.Where(a => a.Type == key.Type && a.SystemUid == key.SystemUid);
    }
}
