namespace Braroro.Elvovia.TC.Omnia.FluxAdapter.Config
{
    /// <summary>
    /// Settings for the archive task, bound from the section TaskArchiveConfig.
    /// </summary>
    public class TaskArchiveConfig : TaskConfig, ITaskArchiveConfig
    {
        public bool EnableCameraAssets { get; set; }
        public string QueueArchive { get; set; }
        public int DetectionUnitTypeId { get; set; }
        public int DetectionUnitClassParameterId { get; set; }
        public int CameraTypeId { get; set; }
        public int VbidUnitTypeId { get; set; }
        public int DetectorTypeId { get; set; }
        /// <summary>
        /// Milliseconds.
        /// </summary>
        public int DelayBetweenRequests { get; set; }
    }
}
