// Stand-in for the maker's data models: what a sample measures, and in which unit.
namespace Braroro.Elvovia.TC.Libs.DataModels
{
    public class SampleTypeInfo
    {
        public SampleTypeInfo()
        {
        }

        public SampleTypeInfo(SampleType type, SampleUnitType unit)
        {
            Type = type;
            Unit = unit;
        }

        public SampleType Type { get; set; }
        public SampleUnitType Unit { get; set; }
    }
}
