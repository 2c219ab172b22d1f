namespace Braroro.Elvovia.TC.Omnia.FluxAdapter.Config
{
    /// <summary>
    /// Queue names and timing values shared by the task settings, bound from the section
    /// FluxAdapterConfig.
    /// </summary>
    public class FluxAdapterConfig : IFluxAdapterConfig
    {
        public string QueueArchive { get; set; }
        public string QueueStatus { get; set; }
        public string QueueAlarm { get; set; }
        public string QueueMeasures { get; set; }
        public string QueueRecoverMeasures { get; set; }
        public int MaxMinutesNoInfo { get; set; }
        public int IntervalSendRequestStatus { get; set; }
        public int IntervalAggregateData { get; set; }
    }
}
