// Stand-in for the maker's data models: the kinds of measurement data.
namespace Braroro.Elvovia.TC.Libs.DataModels
{
    public enum MeasurementDataType
    {
        Raw,
        Individual
    }
}
