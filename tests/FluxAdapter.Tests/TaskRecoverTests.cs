/*
 * Covers TaskRecover. Each tick deletes replied requests older than the current slot and asks
 * again for unreplied old ones. The reply is published on "recover-measures" against the zone's
 * Detector asset, with class names from the unit, and its request is then deleted.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Braroro.Elvovia.TC.Libs.Abstractions;
using Braroro.Elvovia.TC.Libs.DataModels;
using Braroro.Elvovia.TC.Omnia.FluxAdapter.Abstractions.Data;
using Braroro.Elvovia.TC.Omnia.FluxAdapter.Data;
using Braroro.Elvovia.TC.Omnia.FluxAdapter.Data.Models;
using Braroro.Elvovia.TC.Omnia.FluxAdapter.Tasks;
using Braroro.Elvovia.TC.Omnia.FluxAdapter.Tests.Support;
using Xunit;

namespace Braroro.Elvovia.TC.Omnia.FluxAdapter.Tests
{
    public class TaskRecoverTests
    {
        /// <summary>
        /// A one-hour request with IntervalAggregateData 3600, replied or not as given.
        /// </summary>
        private static RequestHistoryDataDb Request(DateTime start, int replied, int unitId = 1) =>
            new RequestHistoryDataDb { DetectionUnitId = unitId, StartTimestamp = start, EndTimestamp = start.AddHours(1), IntervalAggregateData = 3600, Replied = replied };

        [Fact]
        public async Task EachTickDeletesOldRepliedRequestsAndAsksAgainForOldOpenOnes_AndTheReplyIsPublishedAndDeleted()
        {
            // Delay 0 fires the timer at once; 3600 makes the slot one hour.
            using var harness = new Harness("TaskRecoverConfig:Timer:Delay=0", "TaskRecoverConfig:IntervalAggregateData=3600");
            // slotStart is the start of the last whole hour before now, as GetTimeSlot returns.
            var (slotStart, _) = Utils.GetTimeSlot(Clock.Now, 3600);
            var store = new RequestHistoryDataDbRepository(new FluxAdapterDbContext());
            // The last one ends where the current slot starts, so it is not old yet.
            await store.Create(new[] { Request(slotStart.AddHours(-5), 1), Request(slotStart.AddHours(-4), 0), Request(slotStart.AddHours(-1), 0) });

            harness.Start<TaskRecover>();
            Harness.WaitFor(() => harness.Tcp.Sent.Count == 1);
            // Bytes 11 to 16 carry the start time in Frames.Time's encoding; byte 23 holds Hours1
            // for 3600 seconds.
            Assert.Equal(Frames.Time(slotStart.AddHours(-4)), harness.Tcp.Sent[0][11..17]);
            Assert.Equal((byte)FluxIntervalType.Hours1, harness.Tcp.Sent[0][23]);

            // Zone 11 carries three classes and zone 13 is unknown, so only one measure comes out.
            harness.Tcp.Receive(Frames.History(1, slotStart.AddHours(-4), slotStart.AddHours(-3), Frames.Record(11, (20, 90), (4, 70), (1, 10)), Frames.Record(13)));

            var measure = Assert.Single(Assert.Single(harness.Broker.On<MeasurementCollection>("recover-measures")));
            // It goes to det-11, the Detector asset of zone 11, with the aggregate of 30 as text.
            Assert.Equal(("det-11", "30"), (measure.AssociatedAsset, measure.Samples[0].Value));
            // Only two names appear although the record has three classes; du-1, the unit, lists
            // two.
            Assert.Equal(new[] { "cars", "trucks" }, measure.Classifications.Select(c => c.UId));
            // Only the request from one hour back remains: the old replied one was deleted by the
            // tick, the other after its reply.
            Assert.Equal(new[] { slotStart.AddHours(-1) }, new RequestHistoryDataDbRepository(new FluxAdapterDbContext()).GetAll().Select(r => r.StartTimestamp));
        }

        [Fact]
        public async Task AReplyForAUnitTheStatusMapDoesNotKnowIsPublishedWithoutClassesAndItsRequestDeleted()
        {
            using var harness = new Harness();
            // Unit 2 is absent from the status map.
            var start = new DateTime(2026, 1, 1, 8, 0, 0, DateTimeKind.Utc);
            await new RequestHistoryDataDbRepository(new FluxAdapterDbContext()).Create(new[] { Request(start, 0, unitId: 2) });

            harness.Start<TaskRecover>();
            // The device id in the reply matches the stored request's unit.
            harness.Tcp.Receive(Frames.History(2, start, start.AddHours(1), Frames.Record(11, (20, 90))));

            var measure = Assert.Single(Assert.Single(harness.Broker.On<MeasurementCollection>("recover-measures")));
            Assert.Equal("det-11", measure.AssociatedAsset);
            // With no unit in the map there are no class names, so the list is empty rather than
            // missing.
            Assert.Empty(measure.Classifications);
            Assert.Empty(new RequestHistoryDataDbRepository(new FluxAdapterDbContext()).GetAll());
        }
    }
}
