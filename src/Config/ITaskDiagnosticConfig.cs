/*
 * Adds the diagnostic task's alarm and status queues, no-info limit, camera-asset switch and
 * state-request delay to the common settings.
 */
using Braroro.Elvovia.TC.Libs.Abstractions.Util;

namespace Braroro.Elvovia.TC.Omnia.FluxAdapter.Config
{
    public interface ITaskDiagnosticConfig : ITaskConfig
    {
        string QueueAlarm { get; }
        string QueueStatus { get; }
        int MaxMinutesNoInfo { get; }
        bool EnableCameraAssets { get; }
        int DelayBetweenStateRequests { get; }
    }
}
