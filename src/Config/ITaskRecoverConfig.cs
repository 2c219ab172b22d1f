/*
 * Adds the recovery task's recovered-measures queue and aggregation interval to the common task
 * settings.
 */
using Braroro.Elvovia.TC.Libs.Abstractions.Util;

namespace Braroro.Elvovia.TC.Omnia.FluxAdapter.Config
{
    public interface ITaskRecoverConfig : ITaskConfig
    {
        string QueueRecoverMeasures { get; }
        int IntervalAggregateData { get; }
    }
}
