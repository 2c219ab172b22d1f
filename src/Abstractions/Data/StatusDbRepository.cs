using Braroro.Elvovia.TC.Omnia.FluxAdapter.Data;
using Braroro.Elvovia.TC.Omnia.FluxAdapter.Data.Models;

namespace Braroro.Elvovia.TC.Omnia.FluxAdapter.Abstractions.Data
{
    /// <summary>
    /// EF Core store of the adapter's statuses.
    /// </summary>
    public class StatusDbRepository : Repository<StatusDb>, IStatusDbRepository
    {
        public StatusDbRepository(FluxAdapterDbContext context) : base(context)
        {
        }
    }
}
