// Stand-in for the maker's utility library: timer settings.
namespace Braroro.Elvovia.TC.Libs.Abstractions.Util
{
    /// <summary>
    /// Seconds before the first tick, and between ticks.
    /// </summary>
    public class TimerOptions
    {
        public int Delay { get; set; }
        public int Interval { get; set; }
    }
}
