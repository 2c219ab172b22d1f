// Stand-in for the maker's data models: the units of a sample.
namespace Braroro.Elvovia.TC.Libs.DataModels
{
    public enum SampleUnitType
    {
        Vehicle,
        KilometerPerHour,
        Millisecond,
        Percent,
        integer,
        kilometersPerHour,
        seconds
    }
}
