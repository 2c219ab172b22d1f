namespace Braroro.Elvovia.TC.Omnia.FluxAdapter.Config
{
    /// <summary>
    /// Settings for the live traffic task, bound from the section TaskLiveTrafficConfig.
    /// </summary>
    public class TaskLiveTrafficConfig : TaskConfig, ITaskLiveTrafficConfig
    {
        /// <summary>
        /// Seconds in one measure slot.
        /// </summary>
        public int IntervalAggregateData { get; set; }
        public string QueueMeasures { get; set; }
    }
}
