/*
 * Request kinds with explicit, sparse numeric codes.
 */
namespace Braroro.Elvovia.TC.Omnia.FluxAdapter.Data
{
    public enum FluxRequestType
    {
        JpegImage = 1,
        ForceEvent = 6,
        SendDetectorParameters = 9,
        Route = 18,
        DetectorParameters = 26,
        IdList = 28,
        ChangeConfigForComboard = 31,
        Xml = 32,
        SystemState = 38,
        DetectorState = 39,
        ChangeInhibition = 41,
        ChangeScenario = 42,
        ChangeScenarioForDetector = 43,
        /// <summary>
        /// Codes 44 to 46 match the same-named response kinds, but PresenceDataHistory is 47 here
        /// and 48 in FluxResponseType.
        /// </summary>
        EventHistory = 44,
        IntegratedDataHistory = 45,
        FlowDataHistory = 46,
        PresenceDataHistory = 47,
        BicycleDataHistory = 48,
        ConfirmEvent = 49,
    }
}
