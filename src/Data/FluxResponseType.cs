/*
 * Response kinds with explicit, sparse numeric codes; Info is 0, so a default value reads as Info.
 */
namespace Braroro.Elvovia.TC.Omnia.FluxAdapter.Data
{
    public enum FluxResponseType
    {
        Info = 0,
        ZoneIntegratedData = 1,
        DetectorEvent = 2,
        /// <summary>
        /// JpegImage is 3 here but 1 as a request kind, so request and response codes cannot be
        /// cast into each other.
        /// </summary>
        JpegImage = 3,
        MediaReady = 6,
        DetectorParameters = 7,
        IdList = 23,
        ComboardEvent = 26,
        Xml = 27,
        ZoneIndividualData = 33,
        TmsServerEvent = 35,
        VideoStorageServerEvent = 36,
        DatabaseServerEvent = 39,
        DetectorGroupEvent = 40,
        Confirmation = 41,
        ZoneFlowData = 42,
        StreamingServerEvent = 43,
        EventHistory = 44,
        IntegratedDataHistory = 45,
        FlowDataHistory = 46,
        /// <summary>
        /// ZonePresenceData holds 47, which pushes PresenceDataHistory to 48.
        /// </summary>
        ZonePresenceData = 47,
        PresenceDataHistory = 48,
        SystemEvent = 49,
        NvrServerEvent = 50,
        PluginEvent = 51,
    }
}
