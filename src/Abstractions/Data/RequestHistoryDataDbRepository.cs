using Braroro.Elvovia.TC.Omnia.FluxAdapter.Data;
using Braroro.Elvovia.TC.Omnia.FluxAdapter.Data.Models;

namespace Braroro.Elvovia.TC.Omnia.FluxAdapter.Abstractions.Data
{
    /// <summary>
    /// EF Core store of the adapter's history requests.
    /// </summary>
    public class RequestHistoryDataDbRepository : Repository<RequestHistoryDataDb>, IRequestHistoryDataDbRepository
    {
        public RequestHistoryDataDbRepository(FluxAdapterDbContext context) : base(context)
        {
        }
    }
}
