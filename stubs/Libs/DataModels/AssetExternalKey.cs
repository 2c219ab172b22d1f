// Stand-in for the maker's data models: the key of an asset by external id, system and type.
namespace Braroro.Elvovia.TC.Libs.DataModels
{
    public class AssetExternalKey
    {
        public AssetExternalKey(string externalId, string systemUId, AssetType type)
        {
            ExternalId = externalId;
            SystemUId = systemUId;
            Type = type;
        }

        public string ExternalId { get; }
        public string SystemUId { get; }
        public AssetType Type { get; }
    }
}
