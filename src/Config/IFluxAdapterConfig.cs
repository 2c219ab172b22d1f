/*
 * Groups the adapter-wide settings: the names of the archive, status, alarm, measures and
 * recovered-measures queues, plus three integer timing values.
 */
namespace Braroro.Elvovia.TC.Omnia.FluxAdapter.Config
{
    public interface IFluxAdapterConfig
    {
        public string QueueArchive { get; }
        public string QueueStatus { get; }
        public string QueueAlarm { get; }
        public string QueueMeasures { get; }
        public string QueueRecoverMeasures { get; }
        public int MaxMinutesNoInfo { get; }
        public int IntervalSendRequestStatus { get; }
        public int IntervalAggregateData { get; }

    }
}
