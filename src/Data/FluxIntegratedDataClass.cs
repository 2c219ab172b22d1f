/*
 * Carries the same five measurement fields as DataHistoryClass. ToString prints all five as
 * name-value pairs on a single line.
 */
namespace Braroro.Elvovia.TC.Omnia.FluxAdapter.Data
{
    public class FluxIntegratedDataClass
    {
        public double NumVehicles { get; set; }
        public double Speed { get; set; }
        public double GapTime { get; set; }
        public uint SpeedSq { get; set; }
        public uint GapSq { get; set; }

        public override string ToString() => 
            $"NumVehicles: {NumVehicles} Speed: {Speed} GapTime: {GapTime} SpeedSq: {SpeedSq} GapSq: {GapSq}";
    }
}
