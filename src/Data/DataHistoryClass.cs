/*
 * Holds one set of vehicle count, speed and gap time figures, plus two unsigned fields named
 * SpeedSq and GapSq.
 */
namespace Braroro.Elvovia.TC.Omnia.FluxAdapter.Data
{
    public class DataHistoryClass
    {
        public double NumVehicles { get; set; }
        public double Speed { get; set; }
        public double GapTime { get; set; }
        public uint SpeedSq { get; set; }
        public uint GapSq { get; set; }
    }
}
