/*
 * Serves a fixed set of eight assets, all in system flux-1, built through Make. Unit-level assets
 * carry ExternalId "1", matching the device id tests put in frames. Zone-level assets carry their
 * zone numbers and point to unit 100 through a DetectionUnitId parameter.
 */
using System.Collections.Generic;
using Braroro.Elvovia.TC.Libs.DataModels;
using Braroro.Elvovia.TC.Libs.StatusMap;

namespace Braroro.Elvovia.TC.Omnia.FluxAdapter.Tests.Support
{
    /// <summary>
    /// One detector (1) with zones 11 and 12 in system flux-1; the unit and zone 11 have two
    /// classifications.
    /// </summary>
    public class FakeStatusMap : IStatusMap
    {
        /// <summary>
        /// One list shared by du-1 and td-11. Tests expect "cars" then "trucks" in this order as
        /// classification UIds.
        /// </summary>
        private static readonly List<string> Classes = new List<string> { "cars", "trucks" };

        public AssetStatusMap Asset { get; } = new AssetStatusMap(new[]
        {
            Make("du-1", 100, "1", AssetType.DetectionUnit, null, Classes),
            Make("tdu-1", 101, "1", AssetType.TrafficDetectionUnit),
            Make("vbid-1", 102, "1", AssetType.VideoBasedIncidentDetector),
            Make("cam-1", 103, "1", AssetType.Camera),
            Make("td-11", 111, "11", AssetType.TrafficDetector, 100, Classes),
            Make("td-12", 112, "12", AssetType.TrafficDetector, 100),
            Make("det-11", 121, "11", AssetType.Detector, 100),
            Make("det-12", 122, "12", AssetType.Detector, 100),
        });

        /// <summary>
        /// Without unitId, Parameters is an empty list rather than null. Without classes,
        /// MeasurementClassifications stays null.
        /// </summary>
        private static Asset Make(string uid, int id, string externalId, AssetType type, int? unitId = null, List<string> classes = null)
        {
            var parameters = new List<Parameter>();
            if (unitId != null)
            {
                // Stored as an int, the same type JsonStatusMap gives a numeric JSON value, so
                // code reading the parameter sees one type from either map.
                parameters.Add(new Parameter { Key = "DetectionUnitId", Value = unitId.Value });
            }

            return new Asset { Uid = uid, Id = id, ExternalId = externalId, SystemUid = "flux-1", Type = type, Parameters = parameters, MeasurementClassifications = classes };
        }
    }
}
