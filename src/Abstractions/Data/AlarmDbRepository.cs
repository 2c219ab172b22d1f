using Braroro.Elvovia.TC.Omnia.FluxAdapter.Data;
using Braroro.Elvovia.TC.Omnia.FluxAdapter.Data.Models;

namespace Braroro.Elvovia.TC.Omnia.FluxAdapter.Abstractions.Data
{
    /// <summary>
    /// EF Core store of the adapter's alarms.
    /// </summary>
    public class AlarmDbRepository : Repository<AlarmDb>, IAlarmDbRepository
    {
        public AlarmDbRepository(FluxAdapterDbContext context) : base(context)
        {
        }
    }
}
