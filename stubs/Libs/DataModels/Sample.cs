// Stand-in for the maker's data models: one measured value.
using System;

namespace Braroro.Elvovia.TC.Libs.DataModels
{
    public class Sample
    {
        public DateTime SampleTime { get; set; }
        /// <summary>
        /// Seconds the value covers.
        /// </summary>
        public int Period { get; set; }
        public int Accuracy { get; set; }
        public SampleTypeInfo Type { get; set; }
        public object Value { get; set; }
    }
}
