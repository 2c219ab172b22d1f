/*
 * Adds the live traffic task's measures queue and data aggregation interval to the common
 * settings.
 */
using Braroro.Elvovia.TC.Libs.Abstractions.Util;

namespace Braroro.Elvovia.TC.Omnia.FluxAdapter.Config
{
    public interface ITaskLiveTrafficConfig : ITaskConfig
    {
        int IntervalAggregateData { get; }
        string QueueMeasures { get; }
    }
}
