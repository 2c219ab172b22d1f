/*
 * Recovers aggregated detector data that was requested from the Flux device but never answered,
 * and publishes it as measurements. On each timer tick it reads the stored history requests whose
 * window ended before the current aggregation slot. It deletes those marked as replied and resends
 * the unreplied ones over TCP. Responses parsed by the base class reach HandleResponse, which maps
 * each zone to a detector asset, builds a Measurement with total and per-class samples, deletes
 * the matching stored request and sends the batch to the recovery queue. The repository is locked
 * on every access because the timer callback and the TCP response path both read from it and
 * delete from it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Braroro.Elvovia.TC.Libs.Abstractions;
using Braroro.Elvovia.TC.Libs.Abstractions.Logging;
using Braroro.Elvovia.TC.Libs.Abstractions.Util;
using Braroro.Elvovia.TC.Libs.DataModels;
using Braroro.Elvovia.TC.Libs.Messaging;
using Braroro.Elvovia.TC.Libs.StatusMap;
using Braroro.Elvovia.TC.Omnia.FluxAdapter.Abstractions.Data;
using Braroro.Elvovia.TC.Omnia.FluxAdapter.Config;
using Braroro.Elvovia.TC.Omnia.FluxAdapter.Data;
using Braroro.Elvovia.TC.Omnia.FluxAdapter.Data.Models;

namespace Braroro.Elvovia.TC.Omnia.FluxAdapter.Tasks
{
    public class TaskRecover : TaskServiceBase<ITaskRecoverConfig>
    {
        protected readonly IRequestHistoryDataDbRepository requestHistoryDataDbRepository;

        public TaskRecover(ITaskRecoverConfig config,
                           Libs.Abstractions.TcpClient.ITcpClient tcpClient,
                           Libs.Messaging.IMessageBroker messageBroker,
                           IStatusMap statusMap,
                           IAssetDbRepository assetDbRepository,
                           IRequestHistoryDataDbRepository requestHistoryDataDbRepository) : base(config,
                                                                                                  tcpClient,
                                                                                                  messageBroker,
                                                                                                  statusMap,
                                                                                                  assetDbRepository)
        {
            this.requestHistoryDataDbRepository = requestHistoryDataDbRepository ?? throw new ArgumentNullException(nameof(requestHistoryDataDbRepository));
        }

        /// <summary>
        /// Replaces the base start-up with the same queue subscription, socket handlers and timer,
        /// but attaches no Connected or Disconnected handlers, so the connected flag and the
        /// reconnect wait in TcpDisconnected are not driven for this task.
        /// </summary>
        protected override Task ExecuteAsync(CancellationToken cancellationToken)
        {
            if ( !config.Enabled )
            {
                return Task.CompletedTask;
            }

            Logger.Info("Starting TaskRecover");

            if ( config.Queues != null && config.Queues.Count > 0 )
            {
                messageBroker.Name = GetType().Name;
                messageBroker.MessageReceived += MessageBrokerMessageReceived;
                messageBroker.Subscribe(config.Queues);
            }

            tcpClient.MessageReceived += TcpMessageReceived;
            tcpClient.SocketError += TcpSocketError;

            tcpClient.Connect();

            StartTimer(config.Timer);

            return Task.CompletedTask;
        }

        protected override void OnTimerElapsed(object state)
        {
            var items = new List<RequestHistoryDataDb>();
            // Item1 of the slot computed from the current time and the aggregation interval is the
            // cut-off: only requests whose EndTimestamp is strictly earlier are handled, and a
            // request ending at or after it waits for a later tick.
            var timeSlot = Data.Utils.GetTimeSlot(Clock.Now, config.IntervalAggregateData);

            var startTimeStamp = timeSlot.Item1;

            lock ( requestHistoryDataDbRepository )
            {
                // ToList runs the query inside the lock, so the filtering below works on a
                // materialised list rather than on the repository.
                items = requestHistoryDataDbRepository.GetAll()
                                                      .Where(r => r.EndTimestamp < startTimeStamp)
                                                      .ToList();
            }

            Logger.Info($"Recovering {items.Where(r => r.Replied == 0).Count()} measures");
            Logger.Info($"Deleting {items.Where(r => r.Replied == 1).Count()} old requests");

            // Delete old requests
            lock ( requestHistoryDataDbRepository )
            {
                // Requests marked 1 are only purged; a request with any Replied value other than 0
                // or 1 is neither deleted nor resent.
                requestHistoryDataDbRepository.Delete(items.Where(r => r.Replied == 1));
            }

            // Unreplied requests are not removed here; each stays stored and is resent on every
            // tick until HandleResponse finds a response with the same unit and start timestamp
            // and deletes it.
            foreach ( var request in items.Where(r => r.Replied == 0) )
            {
                Logger.Info($"Recover {request.DetectionUnitId} from {request.StartTimestamp} to {request.EndTimestamp}");

                // The stored interval is converted to the device's interval type, and the stored
                // window and unit are reused; these are the values HandleResponse later compares
                // with the response's DeviceId and BeginTimestamp.
                tcpClient.Send(new FluxRequest(FluxRequestType.IntegratedDataHistory,
                                               FluxDeviceType.Detector,
                                               Data.Utils.ConvertIntervalType(request.IntervalAggregateData),
                                               request.StartTimestamp,
                                               request.EndTimestamp,
                                               request.DetectionUnitId).Bytes);

                // Spaces the sends 100 ms apart on the timer thread, so 20 pending requests keep
                // this callback busy for at least 2 seconds.
                Thread.Sleep(100);
            }
        }

        protected override void OnFluxResponse(Data.FluxResponse fluxResponse)
        {
            HandleResponse(fluxResponse);
        }

        public void HandleResponse(Data.FluxResponse fluxResponse)
        {
            // Any other response type is ignored, so nothing is deleted or published for it.
            if ( fluxResponse.ResponseType == FluxResponseType.IntegratedDataHistory )
            {
                Logger.Info($"Flux says {fluxResponse.ResponseType}, {fluxResponse.NumRecords} records");

                var measures = new List<Measurement>();
                RequestHistoryDataDb requestHistoryDataDb = null;

                lock ( requestHistoryDataDbRepository )
                {
                    // The stored request is found by detection unit and start timestamp only; if
                    // several match, the first is taken, and if none match, the measurements are
                    // still built and published.
                    requestHistoryDataDb = requestHistoryDataDbRepository.GetAll()
                                                                         .Where(r => r.DetectionUnitId == fluxResponse.DeviceId &&
                                                                                     r.StartTimestamp == fluxResponse.BeginTimestamp)
                                                                         .FirstOrDefault();
                }

                // Classification ids are matched to the response's classes by position, so their
                // order must follow the order the device reports classes in; a unit unknown to the
                // status map, or one without classifications, has none and every class is skipped.
                var classifications = statusMap.Asset
                                               .Get(new AssetExternalKey(externalId: fluxResponse.DeviceId.ToString(),
                                                                         systemUId: config.FluxSystemUID,
                                                                         type: AssetType.DetectionUnit))
                                               ?.MeasurementClassifications ?? new List<string>();

                foreach ( var item in fluxResponse.DataHistory )
                {
                    // Each item's ZoneId is looked up as a detector asset under the same Flux
                    // system; the detection unit's own id is not part of this key.
                    var detector = statusMap.Asset
                                            .Get(new AssetExternalKey(externalId: item.ZoneId.ToString(),
                                                                      systemUId: config.FluxSystemUID,
                                                                      type: AssetType.Detector));

                    if ( detector == null )
                    {
                        Logger.Warn($"Unknown device {item}");
                        continue;
                    }

                    // Every sample here and in the classes is stamped with the response's
                    // EndTimestamp and the item's confidence. Totals come from AggregatedHistory,
                    // and the item's occupancy, length, headway and density are not used.
                    var msr = new Measurement
                    {
                        Type = MeasurementType.Current,
                        DataType = MeasurementDataType.Individual,
                        MeasurementTime = fluxResponse.EndTimestamp,
                        AssociatedAsset = detector.Uid,
                        Samples = new List<Sample>
                        {
                            SampleFactory(fluxResponse.EndTimestamp, item.Confidence, SampleType.VehiclesCount, SampleUnitType.integer, item.AggregatedHistory.NumVehicles),
                            SampleFactory(fluxResponse.EndTimestamp, item.Confidence, SampleType.AverageSpeed, SampleUnitType.kilometersPerHour, item.AggregatedHistory.Speed),
                            SampleFactory(fluxResponse.EndTimestamp, item.Confidence, SampleType.MeanGapTime, SampleUnitType.seconds, item.AggregatedHistory.GapTime)
                        }
                    };

                    msr.Classifications = new List<MeasurementClassificationData>();

                    // i counts only the classes that were added, so once it reaches the
                    // classification count every later class also takes the skip branch. With 2
                    // classifications and 4 classes, classes 0 and 1 are mapped and both warnings
                    // report #2.
                    int i = 0;
                    foreach ( var dataHistoryClass in item.DataHistoryClasses )
                    {
                        if ( i >= classifications.Count )
                        {
                            Logger.Warn($"MeasurementClassification #{i} not available for device {detector.Uid}, skipping class!");
                            continue;
                        }

                        var measurementClassification = new MeasurementClassificationData
                        {
                            UId = classifications[i],
                            Samples = new List<Sample>
                            {
                                SampleFactory(fluxResponse.EndTimestamp, item.Confidence, SampleType.VehiclesCount, SampleUnitType.integer, dataHistoryClass.NumVehicles),
                                SampleFactory(fluxResponse.EndTimestamp, item.Confidence, SampleType.AverageSpeed, SampleUnitType.kilometersPerHour, dataHistoryClass.Speed),
                                SampleFactory(fluxResponse.EndTimestamp, item.Confidence, SampleType.MeanGapTime, SampleUnitType.seconds, dataHistoryClass.GapTime)
                            }
                        };

                        msr.Classifications.Add(measurementClassification);
                        i++;
                    }

                    measures.Add(msr);
                }

                // Deletion runs under a fresh lock after all items are processed, and the request
                // is removed even when every zone was unknown.
                lock ( requestHistoryDataDbRepository )
                {
                    if ( requestHistoryDataDb != null )
                    {
                        requestHistoryDataDbRepository.Delete(requestHistoryDataDb);
                    }
                }

                // The collection is sent even when it is empty, for example when no zone matched a
                // detector.
                messageBroker.Send(config.QueueRecoverMeasures, new MeasurementCollection(measures));
            }
        }

        /// <summary>
        /// Accuracy is the confidence times 10, so a confidence of 9 gives 90. Period is always the
        /// configured aggregation interval, not the stored request's interval, and Value is the
        /// value's string form.
        /// </summary>
        private Sample SampleFactory(DateTime endTimestamp, int confidence, SampleType sampleType, SampleUnitType sampleUnit, object value)
        {
            return new Sample
            {
                SampleTime = endTimestamp,
                Period = config.IntervalAggregateData,
                Accuracy = confidence * 10,
                Type = new SampleTypeInfo
                {
                    Type = sampleType,
                    Unit = sampleUnit
                },
                Value = value.ToString()
            };
        }
    }
}
