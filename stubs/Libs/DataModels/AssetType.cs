// Stand-in for the maker's data models: the kinds of asset.
namespace Braroro.Elvovia.TC.Libs.DataModels
{
    public enum AssetType
    {
        Undefined,
        DetectionUnit,
        VideoBasedIncidentDetector,
        Camera,
        TrafficDetector,
        TrafficDetectionUnit,
        Detector
    }
}
