/*
 * Keeps a status table and an alarm table for the detection units, incident detectors, cameras and
 * traffic detectors of one configured system, and publishes both through the message broker. On
 * start it resets every known asset to NoInfo, clears stored alarms, starts the base processing
 * and sends the initial statuses. Each timer tick gives records not updated within the configured
 * minutes status 0, republishes statuses and, when connected, asks the device system for its state
 * over TCP. Incoming responses drive the changes: detector events set Up or Down and open or close
 * alarms, while zone data marks a traffic detector and its parent unit Up. Most status reads and
 * writes lock on the status repository object itself.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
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
    public class TaskDiagnostic : TaskServiceBase<ITaskDiagnosticConfig>
    {
        protected readonly IAlarmDbRepository alarmRepository;
        protected readonly IStatusDbRepository statusRepository;
        /// <summary>
        /// Watchdog limit, set from MaxMinutesNoInfo each time ExecuteAsync runs; it stays zero
        /// until then and is only used when that setting is above zero.
        /// </summary>
        private TimeSpan maxTimeSpanNoInfo;

        public TaskDiagnostic(IMessageBroker messageBroker, ITcpClient tcpClient, ITaskDiagnosticConfig configuration, IStatusMap statusMap, IAssetDbRepository assetDbRepository, IAlarmDbRepository alarmRepository, IStatusDbRepository statusRepository)
            : base(configuration, tcpClient, messageBroker, statusMap, assetDbRepository)
        {
            // Both repositories are required; a null argument fails construction at once rather
            // than at the first response or tick.
            this.alarmRepository = alarmRepository ?? throw new ArgumentNullException(nameof(alarmRepository));
            this.statusRepository = statusRepository ?? throw new ArgumentNullException(nameof(statusRepository));
        }

        protected override Task ExecuteAsync(CancellationToken cancellationToken)
        {
            // When disabled nothing is initialised and the base processing is not started.
            if (!config.Enabled)
            {
                return Task.CompletedTask;
            }

            // Uses the TimeSpan(hours, minutes, seconds) constructor, which normalises minutes: 15
            // gives 00:15:00, 90 gives 01:30:00.
            maxTimeSpanNoInfo = new TimeSpan(0, config.MaxMinutesNoInfo, 0);
            Logger.Info($"Watchdog timespan: {maxTimeSpanNoInfo}");

            // The status table is filled before the base processing starts, so the first responses
            // find existing rows to update.
            InitializeAssetsStatusNoInfo();

            Logger.Info("Clearing Alarm Db");
            // Locking on the repository object serialises this with other code that locks on it.
            lock (alarmRepository)
            {
                alarmRepository.Clear();
            }

            base.ExecuteAsync(cancellationToken);

            // Publishes the NoInfo rows written above so the receiver starts with a full status
            // picture.
            SendAllStatusesToOmnia();

            return Task.CompletedTask;
        }

        protected override void OnTimerElapsed(object state)
        {
            // A value of zero or less turns off both the stale check and the status republish on
            // each tick.
            if (config.MaxMinutesNoInfo > 0)
            {
                Logger.Info("Checking NOINFO devices");
                lock (statusRepository)
                {
                    foreach (var statusDb in statusRepository.GetAll())
                    {
                        // Example: LastUpdate 10:00, now 10:16, limit 15 minutes gives 16 minutes,
                        // which is over the limit, so the record is stale; exactly 15 minutes is
                        // not.
                        if (Clock.Now - statusDb.LastUpdate > maxTimeSpanNoInfo)
                        {
                            // Every branch yields 0, so a stale record gets status 0 whatever its
                            // Type.
                            statusDb.Status = statusDb.Type switch
                            {
                                nameof(AssetType.DetectionUnit) => 0,
                                nameof(AssetType.VideoBasedIncidentDetector) => 0,
                                nameof(AssetType.Camera) => 0,
                                nameof(AssetType.TrafficDetector) => 0,
                                _ => 0
                            };

                            // Waiting inside the lock makes each update finish before the table is
                            // read again and sent.
                            statusRepository.Update(statusDb).Wait();
                        }
                    }
                }

                SendAllStatusesToOmnia();
            }

            // The state request is skipped while the TCP link is down; the stale check above still
            // runs.
            if (connected)
            {
                Logger.Info("Sending REQUEST_SYSTEM_STATE");
                tcpClient.Send(new FluxRequest(FluxRequestType.SystemState).Bytes);
            }
        }

        protected override void OnFluxResponse(FluxResponse fluxResponse)
        {
            Asset statusMapAsset;
            var alarmDbToDelete = new List<AlarmDb>();

            // Up/Down status from device events and alarms apply only to these types; cameras join
            // only when enabled, and traffic detectors are handled through the zone cases and the
            // Down cascade.
            var assetTypes = new List<AssetType>
            {
                AssetType.DetectionUnit,
                AssetType.VideoBasedIncidentDetector
            };

            if (config.EnableCameraAssets)
            {
                assetTypes.Add(AssetType.Camera);
            }

            switch (fluxResponse.ResponseType)
            {
                case FluxResponseType.DetectorEvent:
                    Logger.Info($"Flux says {fluxResponse.ResponseType} {fluxResponse.EventType} {fluxResponse.EventId} {fluxResponse.Active}");

                    // Only an active event whose type is NoVideo or CommunicationError marks the
                    // device Down; any other event, or any inactive one, including the clearing of
                    // a communication error, marks it Up.
                    var status = (fluxResponse.EventType == FluxEventType.NoVideo || fluxResponse.EventType == FluxEventType.CommunicationError) && fluxResponse.Active == true ? "Down" : "Up";
                    // The same DeviceId is used as the external key for each asset type, so one
                    // event updates the unit, its incident detector and, if enabled, its camera.
                    foreach (var type in assetTypes)
                    {
                        statusMapAsset = statusMap
                            .Asset
                            .Get(new AssetExternalKey($"{fluxResponse.DeviceId}", config.FluxSystemUID, type));

                        SetDbStatusRepository(statusMapAsset, status);
                    }

                    // A Down device takes its traffic detectors down with it; an Up event does not
                    // raise them, since they only go Up when their own zone data arrives.
                    if (status == "Down")
                    {
                        // Mark all sensors as Down also
                        var detectionUnit = statusMap.Asset.Get(new AssetExternalKey($"{fluxResponse.DeviceId}", config.FluxSystemUID, AssetType.DetectionUnit));
                        var assetDeviceId = detectionUnit.Id;
                        var sensors = statusMap.Asset.GetAll(new SystemKey(AssetType.TrafficDetector, config.FluxSystemUID));
                        var sensorList = new List<Asset>();
                        foreach (var sensor in sensors)
                        {
                            // A sensor belongs to the unit when its DetectionUnitId parameter
                            // equals the unit's internal Id, not its external id.
                            var parameter = sensor.Parameters.Where(p => p.Key == "DetectionUnitId").FirstOrDefault();
                            if (parameter != null && (int)parameter.Value == assetDeviceId)
                            {
                                sensorList.Add(sensor);
                            }
                        }

                        foreach (var sensor in sensorList)
                        {
                            SetDbStatusRepository(sensor, "Down");
                        }
                    }

                    // The event type decides which asset carries the alarm: hardware and video
                    // faults go to the camera, traffic incidents to the incident detector;
                    // Undefined is never in the list, and camera events are ignored when cameras
                    // are disabled.
                    var assetType = GetAssetTypeFromFluxEventType(fluxResponse.EventType);
                    if (assetTypes.Contains(assetType))
                    {
                        var asset = statusMap
                        .Asset
                        .Get(new AssetExternalKey($"{fluxResponse.DeviceId}", config.FluxSystemUID, assetType));
                        // An open alarm is matched by the event id as text, so a repeated
                        // activation finds the existing row.
                        var alarmDb = alarmRepository.GetAll().Where(a => a.ExternalId == fluxResponse.EventId.ToString()).FirstOrDefault();
                        lock (statusRepository)
                        {
                            if (fluxResponse.Active == true)
                            {
                                // A repeated activation of an alarm already stored creates nothing
                                // new.
                                if (alarmDb == null)
                                {
                                    // Example description: EventId 42, Level 3, ZoneReference 0
                                    // gives "EventId: 42, Level:3"; zero level or zone parts are
                                    // left out.
                                    alarmRepository.Create(new AlarmDb
                                    {
                                        AssociatedAsset = asset.Uid,
                                        ExternalId = fluxResponse.EventId.ToString(),
                                        Description = $"EventId: {fluxResponse.EventId}{(fluxResponse.Level > 0 ? $", Level:{fluxResponse.Level}" : "")}{(fluxResponse.ZoneReference > 0 ? $", ZoneRef: {fluxResponse.ZoneReference}" : "")}",
                                        StartTime = fluxResponse.Timestamp,
                                        EndTime = null,
                                        Code = fluxResponse.EventType.ToString()
                                    }).Wait();
                                }
                            }
                            else
                            {
                                // An end for an alarm that was never stored is ignored.
                                if (alarmDb != null)
                                {
                                    alarmDb.EndTime = fluxResponse.Timestamp;
                                    alarmRepository.Update(alarmDb).Wait();
                                    // Deletion waits until after sending, so the closed alarm with
                                    // its EndTime is published exactly once and then dropped.
                                    alarmDbToDelete.Add(alarmDb);
                                }
                            }
                        }

                        // Sends every stored alarm, including ones just closed, before they are
                        // removed.
                        SendAllAlarmsToOmnia();
                        alarmRepository.Delete(alarmDbToDelete).Wait();
                    }

                    // Statuses are republished after every detector event, even when no alarm
                    // changed.
                    SendAllStatusesToOmnia();
                    break;

                // Receiving zone data is taken as proof the traffic detector and its unit are
                // working, so both are marked Up.
                case FluxResponseType.ZoneIntegratedData:
                case FluxResponseType.ZoneFlowData:
                    Logger.Info($"Flux says {fluxResponse.ResponseType} from TrafficDetector {fluxResponse.ZoneId}");

                    statusMapAsset = statusMap
                        .Asset
                        .Get(new AssetExternalKey($"{fluxResponse.ZoneId}", config.FluxSystemUID, AssetType.TrafficDetector));

                    SetDbStatusRepository(statusMapAsset, "Up");

                    // Mark up also detectionUnit and VBiD
                    var parentParameter = statusMapAsset.Parameters.Where(p => p.Key == "DetectionUnitId").FirstOrDefault();
                    if (parentParameter != null)
                    {
                        var detectionUnitId = parentParameter.Value;
                        // The parent's external id is found by matching the DetectionUnitId
                        // parameter against unit Ids, then used as the device key for each asset
                        // type below.
                        var detectionUnitExternalId = statusMap.Asset.GetAll(AssetType.DetectionUnit).Where(asset => asset.Id == (int)detectionUnitId).FirstOrDefault().ExternalId;

                        foreach (var type in assetTypes)
                        {
                            statusMapAsset = statusMap
                                .Asset
                                .Get(new AssetExternalKey($"{detectionUnitExternalId}", config.FluxSystemUID, type));

                            SetDbStatusRepository(statusMapAsset, "Up");
                        }

                    }

                    SendAllStatusesToOmnia();
                    break;

                // Each history record gets the same Up treatment as live zone data; statuses are
                // sent once after all records.
                case FluxResponseType.IntegratedDataHistory:
                    Logger.Info($"Flux says {fluxResponse.ResponseType}, {fluxResponse.NumRecords} records");
                    foreach (var dataHistory in fluxResponse.DataHistory)
                    {
                        statusMapAsset = statusMap
                            .Asset
                            .Get(new AssetExternalKey($"{dataHistory.ZoneId}", config.FluxSystemUID, AssetType.TrafficDetector));

                        Logger.Info($"Flux says {fluxResponse.ResponseType} from TrafficDetector {dataHistory.ZoneId}");

                        SetDbStatusRepository(statusMapAsset, "Up");

                        // Mark up also detectionUnit and VBiD
                        parentParameter = statusMapAsset.Parameters.Where(p => p.Key == "DetectionUnitId").FirstOrDefault();
                        if (parentParameter != null)
                        {
                            var detectionUnitId = parentParameter.Value;
                            var detectionUnitExternalId = statusMap.Asset.GetAll(AssetType.DetectionUnit).Where(asset => asset.Id == (int)detectionUnitId).FirstOrDefault().ExternalId;

                            foreach (var type in assetTypes)
                            {
                                statusMapAsset = statusMap
                                    .Asset
                                    .Get(new AssetExternalKey($"{detectionUnitExternalId}", config.FluxSystemUID, type));

                                SetDbStatusRepository(statusMapAsset, "Up");
                            }

                        }

                    }

                    SendAllStatusesToOmnia();
                    break;
            }
        }

        /// <summary>
        /// Maps an event type to the asset type that should hold its alarm; a null or unlisted type
        /// gives Undefined.
        /// </summary>
        private AssetType GetAssetTypeFromFluxEventType(FluxEventType? fluxEventType)
        {
            switch (fluxEventType)
            {
                case FluxEventType.NoVideo:
                case FluxEventType.CommunicationError:
                case FluxEventType.BadVideo:
                case FluxEventType.RebootEvent:
                case FluxEventType.NoRedundantPwr:
                case FluxEventType.RedundantError:
                case FluxEventType.IoExpansionError:
                case FluxEventType.DbSyncError:
                case FluxEventType.BadPresenceQuality:
                case FluxEventType.Temperature:
                case FluxEventType.RecordingError:
                case FluxEventType.PowerDrop:
                case FluxEventType.RadarError:
                case FluxEventType.RadarInterference:
                    return AssetType.Camera;

                case FluxEventType.ServiceLevelX:
                case FluxEventType.StoppedVehicle:
                case FluxEventType.SpeedDrop:
                case FluxEventType.InverseDirection:
                case FluxEventType.Smoke:
                case FluxEventType.ZoneActive:
                case FluxEventType.Pedestrian:
                case FluxEventType.FallenObject:
                case FluxEventType.UnderSpeed:
                case FluxEventType.Overspeed:
                case FluxEventType.NightmodeEvent:
                case FluxEventType.PresenceLevelX:
                case FluxEventType.BicyclePresence:
                case FluxEventType.Queue:
                case FluxEventType.FirePre:
                case FluxEventType.Fire:
                case FluxEventType.FireCigarette:
                    return AssetType.VideoBasedIncidentDetector;

                default:
                    return AssetType.Undefined;
            }
        }

        /// <summary>
        /// Sends the whole status table on each call, not only changed rows; nothing is sent when
        /// the table is empty.
        /// </summary>
        private void SendAllStatusesToOmnia()
        {
            var statuses = new List<DiagnosticStatus>();
            lock (statusRepository)
            {
                foreach (var statusDb in statusRepository.GetAll())
                {
                    // StatusTime and LastUpdateTime are both the send time, not the stored
                    // LastUpdate; the status value travels under parameter key "1".
                    statuses.Add(new DiagnosticStatus
                    {
                        AssociatedAsset = statusDb.AssociatedAsset,
                        StatusTime = Clock.Now,
                        LastUpdateTime = Clock.Now,
                        Parameters = new List<Parameter> { new Parameter { Key = "1", Value = statusDb.Status } }
                    });
                }
            }

            if (statuses.Count > 0)
            {
                Logger.Info($"Sending {statuses.Count} status messages");
                messageBroker.Send(config.QueueStatus, new DiagnosticStatusCollection(statuses));
            }
        }

        /// <summary>
        /// Upserts one status row keyed on the asset Uid; the status text is converted for the
        /// asset's type by Utils.MapOmniaStatus.
        /// </summary>
        private void SetDbStatusRepository(Asset asset, string status)
        {
            lock (statusRepository)
            {
                var statusDb = statusRepository.GetAll().Where(s => s.AssociatedAsset == asset.Uid).FirstOrDefault();

                Logger.Debug($"Setting status {status} for {asset.Type} {asset.ExternalId}");

                if (statusDb == null)
                {
                    statusRepository.Create(new StatusDb
                    {
                        AssociatedAsset = asset.Uid,
                        Status = Utils.MapOmniaStatus(asset.Type, status),
                        LastUpdate = Clock.Now,
                        Type = asset.Type.ToString()
                    }).Wait();
                }
                else
                {
                    statusDb.Status = Utils.MapOmniaStatus(asset.Type, status);
                    // Refreshing LastUpdate restarts the watchdog for this asset, so any received
                    // activity keeps it out of the stale check.
                    statusDb.LastUpdate = Clock.Now;
                    statusRepository.Update(statusDb).Wait();
                }
            }
        }

        /// <summary>
        /// Rebuilds the status table from the status map so each known asset of this system starts
        /// as NoInfo with LastUpdate set to now, making the watchdog count from startup.
        /// </summary>
        private void InitializeAssetsStatusNoInfo()
        {
            Logger.Info("Initializing status DB...");

            var assetTypes = new List<AssetType>
            {
                AssetType.DetectionUnit,
                AssetType.VideoBasedIncidentDetector,
                AssetType.TrafficDetector
            };

            if (config.EnableCameraAssets)
            {
                assetTypes.Add(AssetType.Camera);
            }

            // Clearing first drops rows for assets no longer in the status map; this clear is not
            // inside a lock.
            statusRepository.Clear();

            foreach (var type in assetTypes)
            {
                // Traffic detectors are included here, unlike the list used for detector events.
                foreach (var asset in statusMap.Asset.GetAll(new SystemKey(type, config.FluxSystemUID)))
                {
                    SetDbStatusRepository(asset, "NoInfo");
                }
            }

            Logger.Info("Status DB initialized.");
        }

        /// <summary>
        /// Publishes all stored alarms, open and just closed, as one collection.
        /// </summary>
        private void SendAllAlarmsToOmnia()
        {
            var alarms = new List<Alarm>();
            foreach (var alarmDb in alarmRepository.GetAll())
            {
                alarms.Add(new Alarm
                {
                    AssociatedAsset = alarmDb.AssociatedAsset,
                    ExternalId = alarmDb.ExternalId,
                    Description = alarmDb.Description,
                    StartTime = alarmDb.StartTime,
                    EndTime = alarmDb.EndTime,
                    Code = alarmDb.Code,
                    Uid = UidGenerator.New
                });
            }

            if (alarms.Count > 0)
            {
                Logger.Info($"Sending {alarms.Count} open alarms");
                messageBroker.Send(config.QueueAlarm, new AlarmCollection(alarms));
            }
        }
    }
}
