/*
 * Parses one entry of a device-list response into an immutable description of a detector or a
 * zone. All fields are set in the constructor from fixed byte offsets. The parent id and the id
 * come from the first four bytes for both types. The name length and any further fields depend on
 * the device type, and any other type is rejected with a FormatException.
 */
using Braroro.Elvovia.TC.Libs.Abstractions;
using Braroro.Elvovia.TC.Libs.DataModels;
using System;
using System.Runtime;

namespace Braroro.Elvovia.TC.Omnia.FluxAdapter.Data
{
    public class FluxDevice
    {
        public FluxDevice(FluxDeviceType type, byte[] message)
        {
            FluxDeviceType = type;
            ParentId = Utils.ComposeBytes(message[0], message[1]);
            Id = Utils.ComposeBytes(message[2], message[3]);
            // The timestamp records when the message was parsed, not a time carried in the
            // message.
            LastUpdate = Clock.Now;
            switch (type)
            {
                case FluxDeviceType.Detector:
                    // The range 4..104 covers bytes 4 through 103, a 100-byte name, so the message
                    // needs at least 104 bytes or the slice throws.
                    Name = Utils.BytesToString(message[4..104]);
                    break;

                case FluxDeviceType.Zone:
                    // A zone name is the 30 bytes at 4 through 33. Byte 34 is skipped and the zone
                    // reference sits at 35, so the message needs at least 36 bytes.
                    Name = Utils.BytesToString(message[4..34]);
                    ZoneReference = message[35];
                    break;

                default:
                    throw new FormatException($"Unknown device type {type} while parsing RESPONSE_ID_LIST");
            }
        }

        public FluxDeviceType FluxDeviceType { get; }
        public int ParentId { get; }

        public int Id { get; }

        public string Name { get; }

        public int ZoneReference { get; }

        public int LogZone { get; }

        public DateTime LastUpdate { get; }

        public override string ToString() =>
          $"FluxDevice {FluxDeviceType} Name: \"{Name}\" Id: {Id} ZoneReference: {ZoneReference} ParentId: {ParentId}";
    }
}
