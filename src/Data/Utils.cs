using Braroro.Elvovia.TC.Libs.DataModels;
using System;
using System.Text;

namespace Braroro.Elvovia.TC.Omnia.FluxAdapter.Data
{
    /// <summary>
    /// Byte, status and time helpers shared by the frames and the tasks.
    /// </summary>
    public static class Utils
    {
        /// <summary>
        /// The big-endian 16-bit number of two bytes.
        /// </summary>
        public static int ComposeBytes(byte high, byte low)
        {
            return high << 8 | low;
        }

        /// <summary>
        /// ASCII text up to the first NUL byte, trimmed.
        /// </summary>
        public static string BytesToString(byte[] bytes)
        {
            var end = Array.IndexOf(bytes, (byte)0);
            return Encoding.ASCII.GetString(bytes, 0, end < 0 ? bytes.Length : end).Trim();
        }

        /// <summary>
        /// Status value for the central system, the same for every asset type: Up 1, Down 2 and
        /// NoInfo 0, which is also the value the watchdog sets.
        /// </summary>
        public static int MapOmniaStatus(AssetType assetType, string status)
        {
            return status switch
            {
                "Up" => 1,
                "Down" => 2,
                _ => 0
            };
        }

        /// <summary>
        /// The last whole slot before now: it ends at now rounded down to a multiple of the
        /// interval and starts one interval earlier.
        /// </summary>
        public static (DateTime, DateTime) GetTimeSlot(DateTime now, int intervalSeconds)
        {
            var interval = TimeSpan.FromSeconds(intervalSeconds);
            var end = new DateTime(now.Ticks - now.Ticks % interval.Ticks, now.Kind);
            return (end - interval, end);
        }

        /// <summary>
        /// The Flux interval code for a slot length in seconds; a length Flux has no code for
        /// throws.
        /// </summary>
        public static FluxIntervalType ConvertIntervalType(int intervalSeconds)
        {
            return intervalSeconds switch
            {
                10 => FluxIntervalType.Seconds10,
                20 => FluxIntervalType.Seconds20,
                30 => FluxIntervalType.Seconds30,
                60 => FluxIntervalType.Minutes1,
                120 => FluxIntervalType.Minutes2,
                180 => FluxIntervalType.Minutes3,
                300 => FluxIntervalType.Minutes5,
                360 => FluxIntervalType.Minutes6,
                600 => FluxIntervalType.Minutes10,
                900 => FluxIntervalType.Minutes15,
                1200 => FluxIntervalType.Minutes20,
                1800 => FluxIntervalType.Minutes30,
                3600 => FluxIntervalType.Hours1,
                7200 => FluxIntervalType.Hours2,
                10800 => FluxIntervalType.Hours3,
                14400 => FluxIntervalType.Hours4,
                21600 => FluxIntervalType.Hours6,
                43200 => FluxIntervalType.Hours12,
                86400 => FluxIntervalType.Days1,
                _ => throw new ArgumentOutOfRangeException(nameof(intervalSeconds), intervalSeconds, "Flux has no interval of that length")
            };
        }
    }
}
