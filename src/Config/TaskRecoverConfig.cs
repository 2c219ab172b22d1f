namespace Braroro.Elvovia.TC.Omnia.FluxAdapter.Config
{
    /// <summary>
    /// Settings for the recover task, bound from the section TaskRecoverConfig.
    /// </summary>
    public class TaskRecoverConfig : TaskConfig, ITaskRecoverConfig
    {
        public string QueueRecoverMeasures { get; set; }
        /// <summary>
        /// Seconds in one measure slot.
        /// </summary>
        public int IntervalAggregateData { get; set; }
    }
}
