namespace Braroro.Elvovia.TC.Omnia.FluxAdapter.Config
{
    /// <summary>
    /// Settings for the alarm and status task, bound from the section TaskDiagnosticConfig.
    /// </summary>
    public class TaskDiagnosticConfig : TaskConfig, ITaskDiagnosticConfig
    {
        public string QueueAlarm { get; set; }
        public string QueueStatus { get; set; }
        public int MaxMinutesNoInfo { get; set; }
        public bool EnableCameraAssets { get; set; }
        public int DelayBetweenStateRequests { get; set; }
    }
}
