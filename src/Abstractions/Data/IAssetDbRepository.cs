using Braroro.Elvovia.TC.Omnia.FluxAdapter.Data.Models;

namespace Braroro.Elvovia.TC.Omnia.FluxAdapter.Abstractions.Data
{
    /// <summary>
    /// Store of the adapter's assets.
    /// </summary>
    public interface IAssetDbRepository : IRepository<AssetDb>
    {
    }
}
