/*
 * Device kinds with explicit numeric codes, running without gaps from 4 to 14; no member has the
 * value 0.
 */
namespace Braroro.Elvovia.TC.Omnia.FluxAdapter.Data
{
    public enum FluxDeviceType
    {
        Detector = 4,
        Zone = 5,
        TmsServer = 6,
        VideoStorageServer = 7,
        CommunicationDetector = 8,
        StreamingServer = 9,
        DatabaseServer = 10,
        Scenario = 11,
        DetectorGroup = 12,
        NvrServer = 13,
        PluginSource = 14,
    }
}
