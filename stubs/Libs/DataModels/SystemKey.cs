// Stand-in for the maker's data models: the key of the assets of one type in one system.
namespace Braroro.Elvovia.TC.Libs.DataModels
{
    public class SystemKey
    {
        public SystemKey(AssetType type, string systemUid)
        {
            Type = type;
            SystemUid = systemUid;
        }

        public AssetType Type { get; }
        public string SystemUid { get; }
    }
}
