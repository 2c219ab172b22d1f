/*
 * Decodes one binary response from the detection system into read-only properties. The constructor
 * checks the header against the bytes read, copies out the body and fills only the properties that
 * the response code's layout carries, leaving the rest at their defaults, null or empty lists.
 * Device lists are cut into fixed-size records that FluxDevice parses. History records vary in
 * size, so ReadDataHistory reads them through an offset it moves forward for the next one. Every
 * timestamp goes through ReadTimestamp.
 */
using System;
using System.Buffers.Binary;
using System.Collections.Generic;

namespace Braroro.Elvovia.TC.Omnia.FluxAdapter.Data
{
    public class FluxResponse
    {
        private const int HeaderSize = 6;
        /// <summary>
        /// Size of one device-list record: 104 bytes for a detector, 36 for any other device type.
        /// </summary>
        private const int DetectorRecordSize = 104;
        private const int ZoneRecordSize = 36;
        /// <summary>
        /// Size of one vehicle class in a history record, and of the aggregate after the classes:
        /// three 16-bit fields and two 32-bit squares.
        /// </summary>
        private const int ClassSize = 14;

        /// <summary>
        /// Parses the response at the start of the array. The 6-byte header holds the count of
        /// the bytes after its first two, the response code and the device id; the body depends
        /// on the code, and a code without a layout here is read as its header only. Numbers are
        /// big-endian; timestamps are local wall-clock time and come out in UTC.
        /// </summary>
        public FluxResponse(byte[] message)
        {
            if (message.Length < HeaderSize)
            {
                throw new FormatException($"A response needs {HeaderSize} header bytes, {message.Length} were read");
            }

            // The count leaves out its own two bytes, so a count of 00 0A gives a 12-byte response
            // with a 6-byte body; a count under 4 fails the check below.
            Length = Utils.ComposeBytes(message[0], message[1]) + 2;
            // A count that claims more bytes than were read throws here, so the whole response
            // must already be in the array.
            if (Length < HeaderSize || Length > message.Length)
            {
                throw new FormatException($"Response length {Length} does not fit in the {message.Length} bytes read");
            }

            ResponseType = (FluxResponseType)Utils.ComposeBytes(message[2], message[3]);
            DeviceId = Utils.ComposeBytes(message[4], message[5]);
            // The range copies the bytes from 6 up to Length into a new array, so body offsets
            // start at zero and any bytes after this response are left out. The reads below are
            // not checked against the body's size, so a short body throws IndexOutOfRangeException
            // rather than FormatException.
            var body = message[HeaderSize..Length];

            switch (ResponseType)
            {
                case FluxResponseType.ZoneIntegratedData:
                case FluxResponseType.ZoneFlowData:
                    ZoneId = Utils.ComposeBytes(body[0], body[1]);
                    Timestamp = ReadTimestamp(body, 2);
                    break;

                case FluxResponseType.DetectorEvent:
                    EventType = (FluxEventType)body[0];
                    EventId = Utils.ComposeBytes(body[1], body[2]);
                    // Only the byte value 1 counts as active; any other value gives false.
                    Active = body[3] == 1;
                    Level = body[4];
                    ZoneReference = body[5];
                    Timestamp = ReadTimestamp(body, 6);
                    break;

                case FluxResponseType.IdList:
                    var deviceType = (FluxDeviceType)body[0];
                    // Any device type other than Detector is read with the zone record size.
                    var recordSize = deviceType == FluxDeviceType.Detector ? DetectorRecordSize : ZoneRecordSize;
                    NumRecords = Utils.ComposeBytes(body[1], body[2]);
                    // Records are taken until NumRecords are read. With two zone records they are
                    // body bytes 3 to 38 and 39 to 74. A count of zero leaves Devices empty.
                    for (var offset = 3; Devices.Count < NumRecords; offset += recordSize)
                    {
                        Devices.Add(new FluxDevice(deviceType, body[offset..(offset + recordSize)]));
                    }
                    break;

                case FluxResponseType.IntegratedDataHistory:
                    BeginTimestamp = ReadTimestamp(body, 0);
                    EndTimestamp = ReadTimestamp(body, 6);
                    NumRecords = Utils.ComposeBytes(body[12], body[13]);
                    // Each record's length depends on its class count, so ReadDataHistory moves
                    // offset past the record it read, and the next record starts there.
                    for (var offset = 14; DataHistory.Count < NumRecords;)
                    {
                        DataHistory.Add(ReadDataHistory(body, ref offset));
                    }
                    break;
            }
        }

        /// <summary>
        /// Bytes of this response, header included; the next response starts after them.
        /// </summary>
        public int Length { get; }
        public FluxResponseType ResponseType { get; }
        public int DeviceId { get; }
        public int ZoneId { get; }
        public DateTime Timestamp { get; }
        /// <summary>
        /// EventType and Active stay null unless the response is a DetectorEvent; NumRecords stays
        /// null unless it is an IdList or IntegratedDataHistory.
        /// </summary>
        public FluxEventType? EventType { get; }
        public int EventId { get; }
        public bool? Active { get; }
        public int Level { get; }
        public int ZoneReference { get; }
        public int? NumRecords { get; }
        /// <summary>
        /// Both lists are created before the constructor body runs, so responses with other codes
        /// expose empty lists, not null.
        /// </summary>
        public List<DataHistory> DataHistory { get; } = new List<DataHistory>();
        public DateTime BeginTimestamp { get; }
        public DateTime EndTimestamp { get; }
        public List<FluxDevice> Devices { get; } = new List<FluxDevice>();

        /// <summary>
        /// One history record: its fixed fields, its classes and, for device type 45, the
        /// aggregate of the classes.
        /// </summary>
        private static DataHistory ReadDataHistory(byte[] body, ref int offset)
        {
            var dataHistory = new DataHistory
            {
                DeviceType = (FluxDeviceType)body[offset],
                DeviceId = Utils.ComposeBytes(body[offset + 1], body[offset + 2]),
                TimeStamp = ReadTimestamp(body, offset + 3),
                ZoneId = Utils.ComposeBytes(body[offset + 9], body[offset + 10]),
                Occupancy = body[offset + 11],
                Confidence = body[offset + 12],
                Length = Utils.ComposeBytes(body[offset + 13], body[offset + 14]),
                Headway = Utils.ComposeBytes(body[offset + 15], body[offset + 16]),
                Density = Utils.ComposeBytes(body[offset + 17], body[offset + 18]),
                HeadwaySq = BinaryPrimitives.ReadUInt32BigEndian(body.AsSpan(offset + 19)),
                NumClasses = body[offset + 23],
                DataHistoryClasses = new List<DataHistoryClass>()
            };
            // The fixed part ends with the class count at offset 23, so the classes start 24 bytes
            // into the record.
            offset += 24;

            for (var i = 0; i < dataHistory.NumClasses; i++, offset += ClassSize)
            {
                dataHistory.DataHistoryClasses.Add(new DataHistoryClass
                {
                    NumVehicles = Utils.ComposeBytes(body[offset], body[offset + 1]),
                    Speed = Utils.ComposeBytes(body[offset + 2], body[offset + 3]),
                    GapTime = Utils.ComposeBytes(body[offset + 4], body[offset + 5]),
                    SpeedSq = BinaryPrimitives.ReadUInt32BigEndian(body.AsSpan(offset + 6)),
                    GapSq = BinaryPrimitives.ReadUInt32BigEndian(body.AsSpan(offset + 10))
                });
            }

            // For example, a type-45 record with three classes takes 24 + 3 × 14 + 14 = 80 bytes;
            // the same record with another type takes 66.
            if ((int)dataHistory.DeviceType == 45)
            {
                dataHistory.AggregatedHistory = new FluxIntegratedDataClass
                {
                    NumVehicles = Utils.ComposeBytes(body[offset], body[offset + 1]),
                    Speed = Utils.ComposeBytes(body[offset + 2], body[offset + 3]),
                    GapTime = Utils.ComposeBytes(body[offset + 4], body[offset + 5]),
                    SpeedSq = BinaryPrimitives.ReadUInt32BigEndian(body.AsSpan(offset + 6)),
                    GapSq = BinaryPrimitives.ReadUInt32BigEndian(body.AsSpan(offset + 10))
                };
                offset += ClassSize;
            }

            return dataHistory;
        }

        /// <summary>
        /// Six bytes: day, month, year - 1900, hour, minute, second of local time.
        /// </summary>
        private static DateTime ReadTimestamp(byte[] body, int offset)
        {
            // The year byte is added to 1900, which covers 1900 to 2155. Fields out of range, such
            // as day 0, make the DateTime constructor throw ArgumentOutOfRangeException. The
            // conversion to UTC uses the time zone of the machine running the code.
            return new DateTime(1900 + body[offset + 2], body[offset + 1], body[offset], body[offset + 3], body[offset + 4], body[offset + 5], DateTimeKind.Local).ToUniversalTime();
        }
    }
}
