using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Braroro.Elvovia.TC.Libs.Abstractions;
using Braroro.Elvovia.TC.Libs.Abstractions.Logging;
using Braroro.Elvovia.TC.Libs.Abstractions.TcpClient;
using Braroro.Elvovia.TC.Libs.DataModels;
using Braroro.Elvovia.TC.Libs.Messaging;
using Braroro.Elvovia.TC.Libs.StatusMap;
using Braroro.Elvovia.TC.Omnia.FluxAdapter.Abstractions.Data;
using Braroro.Elvovia.TC.Omnia.FluxAdapter.Config;
using Braroro.Elvovia.TC.Omnia.FluxAdapter.Data;
using Braroro.Elvovia.TC.Omnia.FluxAdapter.Data.Models;

namespace Braroro.Elvovia.TC.Omnia.FluxAdapter.Tasks
{
    /// <summary>
    /// Reads device lists and codes from the detection system, keeps them as assets whose Uids
    /// never change and publishes them to the central system.
    /// </summary>
    public class TaskArchive : TaskServiceBase<ITaskArchiveConfig>
    {
        public TaskArchive(ITaskArchiveConfig config, ITcpClient tcpClient, IMessageBroker messageBroker, IStatusMap statusMap, IAssetDbRepository assetDbRepository)
            : base(config, tcpClient, messageBroker, statusMap, assetDbRepository)
        {
        }

        /// <summary>
        /// While connected, asks for the detectors and, DelayBetweenRequests milliseconds later,
        /// for the zones.
        /// </summary>
        protected override void OnTimerElapsed(object state)
        {
            if (!connected)
            {
                return;
            }

            Logger.Info("Sending REQUEST_ID_LIST");
            tcpClient.Send(new FluxRequest(FluxRequestType.IdList, FluxDeviceType.Detector).Bytes);
            Thread.Sleep(config.DelayBetweenRequests);
            tcpClient.Send(new FluxRequest(FluxRequestType.IdList, FluxDeviceType.Zone).Bytes);
        }

        /// <summary>
        /// A detector gives a detection unit, a VBID and, with camera assets enabled, a camera,
        /// the last two associated to the unit; a zone gives a traffic detector associated to the
        /// unit of its parent. The response's assets are published as one collection.
        /// </summary>
        protected override void OnFluxResponse(FluxResponse fluxResponse)
        {
            if (fluxResponse.ResponseType != FluxResponseType.IdList)
            {
                return;
            }

            Logger.Info($"Flux says {fluxResponse.ResponseType}, {fluxResponse.Devices.Count} devices");

            var assets = new List<Asset>();
            lock (assetDbRepository)
            {
                foreach (var device in fluxResponse.Devices)
                {
                    if (device.FluxDeviceType == FluxDeviceType.Detector)
                    {
                        var unit = StoreAsset(device, AssetType.DetectionUnit, config.DetectionUnitTypeId, null);
                        assets.Add(unit);
                        assets.Add(StoreAsset(device, AssetType.VideoBasedIncidentDetector, config.VbidUnitTypeId, unit.Uid));
                        if (config.EnableCameraAssets)
                        {
                            assets.Add(StoreAsset(device, AssetType.Camera, config.CameraTypeId, unit.Uid));
                        }
                    }
                    else
                    {
                        var unit = FindAsset(device.ParentId, AssetType.DetectionUnit);
                        assets.Add(StoreAsset(device, AssetType.TrafficDetector, config.DetectorTypeId, unit?.Uid));
                    }
                }
            }

            messageBroker.Send(config.QueueArchive, new AssetCollection(assets));
        }

        private AssetDb FindAsset(int fluxId, AssetType assetType)
        {
            return assetDbRepository.GetAll().FirstOrDefault(a => a.SystemUid == config.FluxSystemUID && a.Id == fluxId && a.AssetType == assetType);
        }

        /// <summary>
        /// Creates the stored asset with a new Uid the first time and updates it after, so its
        /// Uid stays the same from one device list to the next.
        /// </summary>
        private Asset StoreAsset(FluxDevice device, AssetType assetType, int typeId, string associatedAsset)
        {
            var assetDb = FindAsset(device.Id, assetType);
            var stored = assetDb != null;
            assetDb ??= new AssetDb
            {
                Uid = UidGenerator.New,
                Id = device.Id,
                ExternalId = device.Id.ToString(),
                SystemUid = config.FluxSystemUID,
                AssetType = assetType,
                FluxDeviceType = (int)device.FluxDeviceType
            };
            assetDb.Code = device.Name;
            assetDb.Description = $"{assetType} {device.Name}";
            assetDb.Timestamp = device.LastUpdate;
            assetDb.AssociatedAsset = associatedAsset;
            (stored ? assetDbRepository.Update(assetDb) : assetDbRepository.Create(assetDb)).Wait();

            return new Asset
            {
                Uid = assetDb.Uid,
                ExternalId = assetDb.ExternalId,
                SystemUid = assetDb.SystemUid,
                Type = assetType,
                TypeId = typeId,
                Code = assetDb.Code,
                Description = assetDb.Description,
                AssociatedAsset = associatedAsset
            };
        }
    }
}
