/*
 * Builds the byte frame for one device request inside the constructor. After construction, Type,
 * Bytes, Start and End are read-only. Each request type gets its own fixed header, which differs
 * in the third and eighth bytes, and a payload of its own. Request types with no case in the
 * switch leave Bytes null and Start and End at their default values.
 */
using System;

namespace Braroro.Elvovia.TC.Omnia.FluxAdapter.Data
{
    public class FluxRequest
    {
        public FluxRequest(FluxRequestType type, FluxDeviceType? deviceType = null, FluxIntervalType intervalType = FluxIntervalType.Seconds30, DateTime? startTimestamp = null, DateTime? endTimestamp = null, int? deviceId = null)
        {
            Type = type;
            switch (Type)
            {
                case FluxRequestType.IdList:
                    if (deviceType == null)
                    {
                        throw new ArgumentNullException("Device type not specified in REQUEST_ID_LIST");
                    }

                    // This is an 11-byte frame whose only variable part is the device type in the
                    // last byte.
                    Bytes = new byte[]
                    {
                        0x00, // ID*256
                        0x00, // ID - 0
                        0x09, // 9
                        0x01, // CToQ_REQUEST
                        0x00, // LG*256
                        0x00, // LG - 0
                        0x00, // ID_Loop*256
                        0x1c, // ID_Loop - 28
                        0x00, // Reserved1
                        0x00, // Reserved2
                        (byte) deviceType,
                    };
                    break;

                case FluxRequestType.SystemState:
                    // This is a 10-byte frame with no parameters, so both reserved bytes stay
                    // zero.
                    Bytes = new byte[]
                    {
                        0x00, // ID*256
                        0x00, // ID - 0
                        0x08, // 8
                        0x01, // CToQ_REQUEST
                        0x00, // LG*256
                        0x00, // LG - 0
                        0x00, // ID_Loop*256
                        0x26, // ID_Loop - 38
                        0x00, // Reserved1
                        0x00, // Reserved2
                    };
                    break;

                case FluxRequestType.DetectorState:
                    Bytes = new byte[]
                    {
                        0x00, // ID*256
                        0x00, // ID - 0
                        0x08, // 8
                        0x01, // CToQ_REQUEST
                        0x00, // LG*256
                        0x00, // LG - 0
                        0x00, // ID_Loop*256
                        0x27, // ID_Loop - 39
                        (byte) (deviceId / 256), // Reserved1
                        (byte) (deviceId % 256), // Reserved2
                    };
                    break;

                case FluxRequestType.IntegratedDataHistory:
                    // Both timestamps are converted to local time before they are encoded. A
                    // DateTime with Unspecified kind is treated as UTC by ToLocalTime.
                    Start = startTimestamp.HasValue ? startTimestamp.Value.ToLocalTime() : throw new ArgumentNullException("startTimeStamp");
                    End = endTimestamp.HasValue ? endTimestamp.Value.ToLocalTime() : throw new ArgumentNullException("endTimeStamp");
                    // Reassigning the argument checks it and, after this line, lets the byte casts
                    // below use a value known to be present.
                    deviceId = deviceId ?? throw new ArgumentNullException(nameof(deviceId));
                    deviceType = deviceType ?? throw new ArgumentNullException(nameof(deviceType));
                    Bytes = new byte[]
                    {
                        0x00, // ID*256
                        0x16, // 22
                        0x00,
                        0x00,
                        0x00, // LG*256
                        0x00, // LG - 0
                        0x00, // ID_Loop*256
                        0x2d, // ID_Loop - 45
                        (byte) (deviceId / 256), // Reserved1
                        (byte) (deviceId % 256), // Reserved2
                        (byte) deviceType, // ID_Type
                        (byte) Start.Day,
                        (byte) Start.Month,
                        (byte) (Start.Year - 1900),
                        (byte) Start.Hour,
                        (byte) Start.Minute,
                        (byte) Start.Second,
                        (byte) End.Day,
                        (byte) End.Month,
                        (byte) (End.Year - 1900),
                        (byte) End.Hour,
                        (byte) End.Minute,
                        (byte) End.Second,
                        (byte) intervalType,
                    };
                    break;
            }
        }

        public FluxRequestType Type { get; }
        public byte[] Bytes { get; }
        public DateTime Start { get; }
        public DateTime End { get; }
    }
}
