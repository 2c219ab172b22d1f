// Stand-in for the maker's data models: the kinds of measurement.
namespace Braroro.Elvovia.TC.Libs.DataModels
{
    public enum MeasurementType
    {
        Current,
        Aggregated
    }
}
