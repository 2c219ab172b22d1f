/*
 * Detector event kinds with explicit numeric codes. The numbering has gaps, for example 2, 14, 15,
 * 17 to 19, 27 and 53 have no member, so casting an arbitrary integer to this enum can give a
 * value with no name; Enum.IsDefined tells such values apart.
 */
using System.Collections.Generic;

namespace Braroro.Elvovia.TC.Omnia.FluxAdapter.Data
{
    public enum FluxEventType
    {
        /// <summary>
        /// Zero is a named member, so a default-initialised value reads as NoVideo rather than as
        /// an absent event.
        /// </summary>
        NoVideo = 0,
        ServiceLevelX = 1,
        CommunicationError = 3,
        StoppedVehicle = 4,
        SpeedDrop = 5,
        InverseDirection = 6,
        Smoke = 7,
        BadVideo = 8,
        DigitalInput = 9,
        UserEventX = 10,
        ConfigChanged = 11,
        ZoneActive = 12,
        OutputGroupActive = 13,
        RebootEvent = 16,
        NoRedundantPwr = 20,
        PtzOutOfHome = 21,
        Pedestrian = 22,
        CameraMoved = 23,
        FallenObject = 24,
        UnderSpeed = 25,
        Overspeed = 26,
        RedundantError = 28,
        InhibitionChanged = 29,
        NightmodeEvent = 30,
        IoExpansionError = 32,
        DbSyncError = 35,
        ScenarioChanged = 36,
        Presence = 37,
        BadPresenceQuality = 40,
        Temperature = 41,
        Channel2On = 42,
        VideoSlot = 43,
        RecordingError = 44,
        PresenceLevelX = 45,
        PtzPresetX = 46,
        RecordingEvent = 47,
        BicyclePresence = 48,
        BicycleCount = 49,
        PowerDrop = 50,
        RadarError = 51,
        RadarInterference = 52,
        Queue = 54,
        FirePre = 55,
        Fire = 56,
        FireCigarette = 57,
        /// <summary>
        /// Codes 58 to 62 run consecutively, one per vehicle class count.
        /// </summary>
        VehicleCountClass1 = 58,
        VehicleCountClass2 = 59,
        VehicleCountClass3 = 60,
        VehicleCountClass4 = 61,
        VehicleCountClass5 = 62,
    };
}
