/*
 * Polls a traffic system for aggregated detector history and republishes the results as
 * measurements. On each timer tick it works out the current time slot, records one pending request
 * per detection unit that lacks one for that slot, and sends every unreplied request for the slot
 * over TCP. Responses come back through OnFluxResponse, which builds one aggregated measurement
 * per known zone and sends it at once. It adds per-class samples where the detector has
 * classifications, publishes those in one batch and marks the matching request as replied. The
 * request repository is shared by both paths, so every access locks on it.
 */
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
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using DataModels = Braroro.Elvovia.TC.Libs.DataModels;

namespace Braroro.Elvovia.TC.Omnia.FluxAdapter.Tasks
{
    /// <summary>
    /// Background task whose timer path and response path work together through the request history
    /// rows: rows created by the timer are marked replied by the response handler.
    /// </summary>
    public class TaskLiveTraffic : TaskServiceBase<ITaskLiveTrafficConfig>
    {
        /// <summary>
        /// Holds one row per detection unit and time slot. It is read and written from both the
        /// timer callback and the response callback, and each use is wrapped in a lock on this
        /// instance.
        /// </summary>
        protected readonly IRequestHistoryDataDbRepository requestHistoryRepository;

        #region Constructors

        /// <summary>
        /// Passes the shared dependencies to the base task and keeps the request history repository
        /// for this task alone.
        /// </summary>
        public TaskLiveTraffic(
            ITaskLiveTrafficConfig config,
            ITcpClient tcpClient,
            IMessageBroker messageBroker,
            IStatusMap statusMap,
            IAssetDbRepository assetDbRepository,
            IRequestHistoryDataDbRepository requestHistoryRepository
            ) : base(config, tcpClient, messageBroker, statusMap, assetDbRepository)
        {
            // A null repository throws ArgumentNullException here rather than failing later inside
            // a lock.
            this.requestHistoryRepository = requestHistoryRepository ?? throw new ArgumentNullException(nameof(requestHistoryRepository));
        }

        #endregion

        #region Background processing

        /// <summary>
        /// When the config is disabled this returns at once, so base processing is never started
        /// and no ticks or responses are handled by it.
        /// </summary>
        protected override Task ExecuteAsync(CancellationToken cancellationToken)
        {
            if (!config.Enabled)
            {
                return Task.CompletedTask;
            }

            Logger.Info($"Starting {nameof(TaskLiveTraffic)}");

            // The task returned by the base call is not awaited; this method always returns an
            // already completed task.
            base.ExecuteAsync(cancellationToken);

            return Task.CompletedTask;
        }

        /// <summary>
        /// Executes the background monitoring task    
        /// </summary>
        protected override void OnTimerElapsed(object state)
        {
            Logger.Info("Send REQUEST_INTEGRATED_DATA_HISTORY");

            (var startTimeStamp, var endTimeStamp) = Utils.GetTimeSlot(Clock.Now, this.config.IntervalAggregateData);

            // The slot bounds come from the current clock and the configured aggregation interval,
            // and every query below filters on exactly these two timestamps.
            var requestsToBeAdded = new List<RequestHistoryDataDb>();
            var deviceIdsForRequests = new List<string>();
             
            lock (requestHistoryRepository)
            {
                // Collects the units that already have a row for this slot, whether replied or
                // not, so a unit gets no second row while the slot stays the same.
                deviceIdsForRequests = requestHistoryRepository.GetAll().Where(r => r.StartTimestamp == startTimeStamp && r.EndTimestamp == endTimeStamp).Select(r => r.DetectionUnitId.ToString()).ToList();
            }

            // Only detection units of the configured system are taken, matched by comparing
            // ExternalId with the string form of stored unit ids. int.Parse throws FormatException
            // if an ExternalId is not numeric.
            foreach (var detector in statusMap.Asset.GetAll(DataModels.AssetType.TrafficDetectionUnit).Where(a => a.SystemUid == config.FluxSystemUID && !(deviceIdsForRequests).Contains(a.ExternalId)))
            { 
                requestsToBeAdded.Add(new RequestHistoryDataDb()
                {
                    DetectionUnitId = int.Parse(detector.ExternalId),
                    StartTimestamp = startTimeStamp,
                    EndTimestamp = endTimeStamp,
                    IntervalAggregateData = config.IntervalAggregateData,
                    Replied = 0
                });
            }

            lock (requestHistoryRepository)
            {
                // Creation happens even when the TCP link is down, so rows wait here until a
                // connected tick sends them.
                requestHistoryRepository.Create(requestsToBeAdded);
            }

            var pendingRequests = new List<RequestHistoryDataDb>();
            lock (requestHistoryRepository)
            {
                // This selects all unreplied rows for the slot, including ones created on earlier
                // ticks, so a request is sent again on each tick in the same slot until a reply
                // marks it.
                pendingRequests = requestHistoryRepository.GetAll().Where(r => r.Replied == 0 && r.StartTimestamp == startTimeStamp && r.EndTimestamp == endTimeStamp).ToList();
            }

            Logger.Info($"Sending {pendingRequests.Count} requests for measures");

            if (connected)
            {
                foreach (var request in pendingRequests)
                {
                    tcpClient.Send(new FluxRequest(FluxRequestType.IntegratedDataHistory, FluxDeviceType.Detector, Utils.ConvertIntervalType(request.IntervalAggregateData), request.StartTimestamp, request.EndTimestamp, request.DetectionUnitId).Bytes);
                    // Sends are spaced 100 ms apart on the timer thread; with 50 pending requests
                    // the callback blocks for about 5 seconds.
                    Thread.Sleep(100);
                }
            }
        }

        // Receiving a Traffic Detections
        protected override void OnFluxResponse(FluxResponse fluxResponse)
        {
            // Only integrated history replies are handled; every other response type is ignored by
            // this task.
            if (fluxResponse.ResponseType != FluxResponseType.IntegratedDataHistory)
            {
                return;
            }

            Logger.Info($"Flux says {fluxResponse.ResponseType}, {nameof(fluxResponse.DataHistory)}: {fluxResponse.DataHistory.Count} records");

            List<Measurement> measures = new List<Measurement>();
            RequestHistoryDataDb request = null;
             
            lock (requestHistoryRepository)
            {
                // The request is matched on unit id and begin timestamp only; if none matches,
                // request stays null and no row is updated below.
                request = requestHistoryRepository.GetAll().Where(r => r.DetectionUnitId == fluxResponse.DeviceId && r.StartTimestamp == fluxResponse.BeginTimestamp).FirstOrDefault();
            }

            foreach (var dataHistory in fluxResponse.DataHistory)
            {
                // Each record is resolved by its ZoneId as a traffic detector, a different asset
                // type from the detection units used for requests.
                var detector = statusMap.Asset.Get(new AssetExternalKey(dataHistory.ZoneId.ToString(), config.FluxSystemUID, DataModels.AssetType.TrafficDetector));
                if (detector == null)
                {
                    Logger.Warn($"Unknown traffic Detector {dataHistory.ZoneId} {config.FluxSystemUID}");
                    // Records for unknown zones produce no measurement at all.
                    continue;
                }

                Measurement measure = new Measurement
                {
                    Type = MeasurementType.Aggregated,
                    DataType = MeasurementDataType.Raw,
                    MeasurementTime = fluxResponse.EndTimestamp,
                    AssociatedAsset = detector.Uid,
                    Classifications = new List<MeasurementClassificationData>(),
                    Samples = new List<Sample>
                    {
                        SampleFactory(fluxResponse.EndTimestamp, dataHistory.Confidence, SampleType.TotalTrafficIntensity, SampleUnitType.Vehicle, dataHistory.AggregatedHistory.NumVehicles),
                        SampleFactory(fluxResponse.EndTimestamp, dataHistory.Confidence, SampleType.AverageSpeed, SampleUnitType.KilometerPerHour, dataHistory.AggregatedHistory.Speed),
                        SampleFactory(fluxResponse.EndTimestamp, dataHistory.Confidence, SampleType.AverageGapTime, SampleUnitType.Millisecond, dataHistory.AggregatedHistory.GapTime),
                        SampleFactory(fluxResponse.EndTimestamp, dataHistory.Confidence, SampleType.TotalOccupancy, SampleUnitType.Percent, Convert.ToDouble(dataHistory.Occupancy)),
                    }
                };

                Logger.Info("Sending an aggregated (non classified) measure.");
                // The aggregated measurement is published per detector straight away, before any
                // classes are added. A failed send is only logged.
                if (!messageBroker.Send(config.QueueMeasures, new MeasurementCollection(measure)))
                {
                    Logger.Error("Failed sending measure");
                }
                 
                if (detector.MeasurementClassifications == null || detector.MeasurementClassifications.Count == 0)
                {
                    Logger.Warn($"MeasurementClassifications not available for traffic Detector {dataHistory.ZoneId} {config.FluxSystemUID}. Will skip classifications."); 
                }
                else 
                {
                 
                    Logger.Debug($"MeasurementClassification available with {detector.MeasurementClassifications.Count} classes for traffic Detector {dataHistory.ZoneId} {config.FluxSystemUID}");
                    var classificationCursor = 0;
                     
                    // With no class data the loop moves to the next record, so this detector's
                    // measurement is left out of the classified batch.
                    if (dataHistory.DataHistoryClasses.Any() == false)
                    {
                        Logger.Warn($"empty classified data for traffic Detector {dataHistory.ZoneId} {config.FluxSystemUID}");
                        continue;
                    }
                    foreach (var dataHistoryClass in dataHistory.DataHistoryClasses)
                    {
                        Logger.Debug($"Detector {dataHistory.ZoneId} - {nameof(classificationCursor)}: {classificationCursor} - {nameof(dataHistoryClass.NumVehicles)}:{dataHistoryClass.NumVehicles}");
                        // Classes are mapped by position onto the detector's classification list.
                        // With 3 configured classifications and 5 classes, classes 0 to 2 are
                        // mapped and 3 and 4 are skipped, the cursor still advancing.
                        if (classificationCursor >= detector.MeasurementClassifications.Count)
                        {
                            Logger.Warn($"MeasurementClassification #{classificationCursor} not available for device {detector.Uid}, skipping class!");
                            classificationCursor++;
                            continue;
                        }

                        MeasurementClassificationData classificationData = new MeasurementClassificationData
                        {
                            UId = detector.MeasurementClassifications[classificationCursor],
                            Samples = new List<Sample>()
                        {
                            SampleFactory(fluxResponse.EndTimestamp, dataHistory.Confidence, SampleType.TotalTrafficIntensity, SampleUnitType.Vehicle, dataHistoryClass.NumVehicles),
                            SampleFactory(fluxResponse.EndTimestamp, dataHistory.Confidence, SampleType.AverageSpeed, SampleUnitType.KilometerPerHour, dataHistoryClass.Speed),
                            SampleFactory(fluxResponse.EndTimestamp, dataHistory.Confidence, SampleType.AverageGapTime, SampleUnitType.Millisecond, dataHistoryClass.GapTime),
                        }
                        };

                        // Class samples are appended to the same measurement instance that was
                        // already sent as non-classified.
                        measure.Classifications.Add(classificationData);
                        classificationCursor++;
                    }
                    measures.Add(measure);
                }
            }

            lock (requestHistoryRepository)
            {
                // A reply counts only when a request was found and NumRecords is a positive value;
                // a null or zero count leaves the row unreplied, so the timer sends it again.
                if (request != null && fluxResponse.NumRecords != null && fluxResponse.NumRecords > 0)
                {
                    request.Replied = (fluxResponse.NumRecords != null && fluxResponse.NumRecords > 0) ? 1 : 0;

                    requestHistoryRepository.Update(request);
                }
            }

            // All classified measurements from this response go out together in a single
            // collection.
            if (measures.Any())
            {
                Logger.Info($"Sending {measures.Count} classified measures.");
                if (!messageBroker.Send(config.QueueMeasures, new MeasurementCollection(measures)))
                {
                    Logger.Error("Failure sending measure");
                }
            }
        }

        /// <summary>
        /// Builds one sample stamped with the response end time and the configured interval as its
        /// period. Accuracy is the confidence times ten, so a confidence of 7 gives 70. A boxed int
        /// such as 12 is stored as 12.0; any other value type is kept as passed.
        /// </summary>
        private Sample SampleFactory(DateTime endTimestamp, int confidence, SampleType sampleType, SampleUnitType sampleUnit, object value)
        {
            return new Sample
            {
                SampleTime = endTimestamp,
                Period = config.IntervalAggregateData,
                Accuracy = confidence * 10,
                Type = new SampleTypeInfo(sampleType, sampleUnit),
                Value = (value is int) ? Convert.ToDouble(value) : value,
            };
        }
#endregion
    }
}
