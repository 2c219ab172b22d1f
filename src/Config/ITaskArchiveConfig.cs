/*
 * Extends the common task settings for the archive task with its queue, a camera-asset switch,
 * several type and parameter identifiers, and a delay between requests.
 */
using Braroro.Elvovia.TC.Libs.Abstractions.Util;

namespace Braroro.Elvovia.TC.Omnia.FluxAdapter.Config
{
    public interface ITaskArchiveConfig : ITaskConfig
    {
        bool EnableCameraAssets { get; }
        string QueueArchive { get; }
        int DetectionUnitTypeId { get; }
        int DetectionUnitClassParameterId { get; }
        int CameraTypeId { get; }
        int VbidUnitTypeId { get; }
        int DetectorTypeId { get; }
        int DelayBetweenRequests { get; }
    }
}
