// Stand-in for the maker's status map client: the central system's map of assets.
namespace Braroro.Elvovia.TC.Libs.StatusMap
{
    public interface IStatusMap
    {
        AssetStatusMap Asset { get; }
    }
}
