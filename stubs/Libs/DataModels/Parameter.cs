// Stand-in for the maker's data models: a key and value.
namespace Braroro.Elvovia.TC.Libs.DataModels
{
    public class Parameter
    {
        public string Key { get; set; }
        public object Value { get; set; }
    }
}
