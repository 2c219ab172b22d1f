// Stand-in for the maker's data models: what a sample measures.
namespace Braroro.Elvovia.TC.Libs.DataModels
{
    public enum SampleType
    {
        TotalTrafficIntensity,
        AverageSpeed,
        AverageGapTime,
        TotalOccupancy,
        VehiclesCount,
        MeanGapTime
    }
}
