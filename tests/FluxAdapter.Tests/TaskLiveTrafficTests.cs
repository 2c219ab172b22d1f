/*
 * Covers TaskLiveTraffic. Each tick stores a one-interval request and sends it. A matching history
 * reply publishes measurements on "measures" and marks the request replied, while empty replies,
 * unknown zones and records without classes are handled as the second test shows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Braroro.Elvovia.TC.Libs.DataModels;
using Braroro.Elvovia.TC.Omnia.FluxAdapter.Abstractions.Data;
using Braroro.Elvovia.TC.Omnia.FluxAdapter.Data;
using Braroro.Elvovia.TC.Omnia.FluxAdapter.Data.Models;
using Braroro.Elvovia.TC.Omnia.FluxAdapter.Tasks;
using Braroro.Elvovia.TC.Omnia.FluxAdapter.Tests.Support;
using Xunit;

namespace Braroro.Elvovia.TC.Omnia.FluxAdapter.Tests
{
    public class TaskLiveTrafficTests
    {
        /// <summary>
        /// Uses a fresh context on each call, so it reads the rows the task committed.
        /// </summary>
        private static List<RequestHistoryDataDb> Requests() => new RequestHistoryDataDbRepository(new FluxAdapterDbContext()).GetAll().ToList();

        [Fact]
        public void EachTickStoresAndSendsARequestForTheLastSlot_AndTheReplyPublishesMeasuresAndMarksItReplied()
        {
            using var harness = new Harness("TaskLiveTrafficConfig:Timer:Delay=0");
            harness.Start<TaskLiveTraffic>();
            Harness.WaitFor(() => harness.Tcp.Sent.Count == 1);

            var request = Assert.Single(Requests());
            // The request is for unit 1, not yet replied, and spans 60 seconds, the
            // IntervalAggregateData from appsettings.json.
            Assert.Equal((1, 0, 60.0), (request.DetectionUnitId, request.Replied, (request.EndTimestamp - request.StartTimestamp).TotalSeconds));
            var frame = harness.Tcp.Sent[0];
            // Bytes 7 to 10 of the request carry the fixed bytes 45, 0, 1 and the detector device
            // type. Byte 23 holds the interval code, Minutes1 for a 60-second interval.
            Assert.Equal(new byte[] { 45, 0, 1, (byte)FluxDeviceType.Detector }, frame[7..11]);
            Assert.Equal((byte)FluxIntervalType.Minutes1, frame[23]);

            // The reply covers exactly the stored request's range. Zone 11 has classes (20, 90)
            // and (4, 70); zone 12 has (3, 60).
            harness.Tcp.Receive(Frames.History(1, request.StartTimestamp, request.EndTimestamp, Frames.Record(11, (20, 90), (4, 70)), Frames.Record(12, (3, 60))));

            var sent = harness.Broker.On<MeasurementCollection>("measures");
            // Unclassified measures for td-11 and td-12 come first; then td-11 comes again alone
            // with classes, as only td-11 has classifications in the status map.
            Assert.Equal(new[] { "td-11", "td-12", "td-11" }, sent.SelectMany(c => c).Select(m => m.AssociatedAsset));
            // 30 is the aggregate that Frames.Record adds for device type 45, not the sum of the
            // classes.
            Assert.Equal(30.0, sent[0][0].Samples[0].Value);
            var classified = Assert.Single(sent[2]);
            Assert.Equal(new[] { "cars", "trucks" }, classified.Classifications.Select(c => c.UId));
            // The trucks entry takes the second class's 4 vehicles.
            Assert.Equal(4.0, classified.Classifications[1].Samples[0].Value);
            Assert.Equal(1, Assert.Single(Requests()).Replied);
        }

        [Fact]
        public async Task AnEmptyReplyLeavesTheRequestOpen_UnknownZonesAreSkipped_AndRecordsWithoutClassDataStayUnclassified()
        {
            // No setting here starts the timer, so the only request is the one the test stores.
            using var harness = new Harness();
            harness.Start<TaskLiveTraffic>();
            var start = new DateTime(2026, 12, 14, 3, 44, 0);
            await new RequestHistoryDataDbRepository(new FluxAdapterDbContext())
                .Create(new RequestHistoryDataDb { DetectionUnitId = 1, StartTimestamp = start, EndTimestamp = start.AddMinutes(1), IntervalAggregateData = 60 });

            // A history with zero records leaves Replied at 0.
            harness.Tcp.Receive(Frames.History(1, start, start.AddMinutes(1)));
            Assert.Equal(0, Assert.Single(Requests()).Replied);

            // Zone 13 is not in the status map and is skipped. Record(11) carries no classes, so
            // only the one unclassified td-11 measure is published.
            harness.Tcp.Receive(Frames.History(1, start, start.AddMinutes(1), Frames.Record(13, (1, 50)), Frames.Record(11)));
            var sent = Assert.Single(harness.Broker.On<MeasurementCollection>("measures"));
            Assert.Equal("td-11", Assert.Single(sent).AssociatedAsset);
        }
    }
}
