/*
 * Builds response frames byte by byte. Each frame is a length word, a type word and a device id
 * word, followed by a body that Event, Zone, History or IdList fill. Record and Class lay out
 * history records, Time encodes timestamps in six bytes, and Word writes 16-bit big-endian values.
 */
using System;
using System.Linq;
using System.Text;
using Braroro.Elvovia.TC.Omnia.FluxAdapter.Data;

namespace Braroro.Elvovia.TC.Omnia.FluxAdapter.Tests.Support
{
    /// <summary>
    /// Response frames as the detection system sends them.
    /// </summary>
    public static class Frames
    {
        /// <summary>
        /// The length word counts the body plus 4, covering the type and device words but not
        /// itself. An empty body gives 0, 4.
        /// </summary>
        public static byte[] Frame(FluxResponseType type, int deviceId, params byte[][] body)
        {
            var bytes = body.SelectMany(b => b).ToArray();
            return Word(bytes.Length + 4).Concat(Word((int)type)).Concat(Word(deviceId)).Concat(bytes).ToArray();
        }

        /// <summary>
        /// Body: event type byte, event id word, active flag byte, two zero bytes, then the current
        /// time.
        /// </summary>
        public static byte[] Event(int deviceId, FluxEventType type, int eventId, bool active) =>
            Frame(FluxResponseType.DetectorEvent, deviceId, new[] { (byte)type }, Word(eventId), new byte[] { (byte)(active ? 1 : 0), 0, 0 }, Time(DateTime.UtcNow));

        public static byte[] Zone(int deviceId, int zoneId) =>
            Frame(FluxResponseType.ZoneIntegratedData, deviceId, Word(zoneId), Time(DateTime.UtcNow));

        /// <summary>
        /// Body: begin, end, a record-count word, then the records. With no records the count is 0.
        /// </summary>
        public static byte[] History(int deviceId, DateTime begin, DateTime end, params byte[][] records) =>
            Frame(FluxResponseType.IntegratedDataHistory, deviceId, new[] { Time(begin), Time(end), Word(records.Length) }.Concat(records).ToArray());

        /// <summary>
        /// A record of device type 45 with 30 vehicles at 80 km/h in its aggregate, or of type 3
        /// without aggregate; each class is (vehicles, speed).
        /// </summary>
        public static byte[] Record(int zoneId, params (int Vehicles, int Speed)[] classes) => Record(45, zoneId, classes);

        /// <summary>
        /// Record: device type byte, a word 1, current time, zone word, two fixed bytes, ten zeros,
        /// a class-count byte, then 14 bytes per class. Type 45 adds one more class as the
        /// aggregate, which is not counted.
        /// </summary>
        public static byte[] Record(byte deviceType, int zoneId, params (int Vehicles, int Speed)[] classes)
        {
            var record = new[] { deviceType }.Concat(Word(1)).Concat(Time(DateTime.UtcNow)).Concat(Word(zoneId))
                .Concat(new byte[] { 12, 9 }).Concat(new byte[10]).Concat(new[] { (byte)classes.Length })
                .Concat(classes.SelectMany(c => Class(c.Vehicles, c.Speed)));
            return (deviceType == 45 ? record.Concat(Class(30, 80)) : record).ToArray();
        }

        /// <summary>
        /// Device id 0. Body: device type byte and count word, then per device a parent word, an id
        /// word and the ASCII name. The name is NUL-padded to 100 bytes for detectors and 32
        /// otherwise; PadRight does not cut longer names.
        /// </summary>
        public static byte[] IdList(FluxDeviceType type, params (int ParentId, int Id, string Name)[] devices) =>
            Frame(FluxResponseType.IdList, 0, new[] { new[] { (byte)type }, Word(devices.Length) }
                .Concat(devices.Select(d => Word(d.ParentId).Concat(Word(d.Id)).Concat(Encoding.ASCII.GetBytes(d.Name.PadRight(type == FluxDeviceType.Detector ? 100 : 32, '\0'))).ToArray()))
                .ToArray());

        public static byte[] Time(DateTime utc)
        {
            // Converted to local time and written as day, month, year minus 1900, hour, minute,
            // second. 2026 becomes 126, and fractions of a second are lost.
            var t = utc.ToLocalTime();
            return new[] { (byte)t.Day, (byte)t.Month, (byte)(t.Year - 1900), (byte)t.Hour, (byte)t.Minute, (byte)t.Second };
        }

        /// <summary>
        /// Vehicles word, speed word, ten zeros: 14 bytes.
        /// </summary>
        private static byte[] Class(int vehicles, int speed) => Word(vehicles).Concat(Word(speed)).Concat(new byte[10]).ToArray();

        /// <summary>
        /// Low 16 bits, high byte first: 300 gives 1, 44.
        /// </summary>
        private static byte[] Word(int value) => new[] { (byte)(value >> 8), (byte)value };
    }
}
