using Braroro.Elvovia.TC.Omnia.FluxAdapter.Data;
using Braroro.Elvovia.TC.Omnia.FluxAdapter.Data.Models;

namespace Braroro.Elvovia.TC.Omnia.FluxAdapter.Abstractions.Data
{
    /// <summary>
    /// EF Core store of the adapter's assets.
    /// </summary>
    public class AssetDbRepository : Repository<AssetDb>, IAssetDbRepository
    {
        public AssetDbRepository(FluxAdapterDbContext context) : base(context)
        {
        }
    }
}
