/*
 * Drives a TaskDiagnostic with event, zone and history frames and follows the status collections
 * on "status". It also checks the watchdog that resets stale statuses and asks for the system
 * state, and the alarms opened and closed by events on "alarm".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Braroro.Elvovia.TC.Libs.Abstractions;
using Braroro.Elvovia.TC.Libs.DataModels;
using Braroro.Elvovia.TC.Omnia.FluxAdapter.Abstractions.Data;
using Braroro.Elvovia.TC.Omnia.FluxAdapter.Data;
using Braroro.Elvovia.TC.Omnia.FluxAdapter.Tasks;
using Braroro.Elvovia.TC.Omnia.FluxAdapter.Tests.Support;
using Xunit;

namespace Braroro.Elvovia.TC.Omnia.FluxAdapter.Tests
{
    public class TaskDiagnosticTests
    {
        /// <summary>
        /// Maps each asset in the newest status collection to its single parameter value;
        /// ToDictionary throws if an asset appears twice.
        /// </summary>
        private static Dictionary<string, int> LastStatuses(Harness harness) =>
            harness.Broker.On<DiagnosticStatusCollection>("status").Last().ToDictionary(s => s.AssociatedAsset, s => (int)s.Parameters.Single().Value);

        [Fact]
        public void StatusesStartNoInfo_ThenFollowEventsZoneDataAndHistory()
        {
            using var harness = new Harness();
            harness.Start<TaskDiagnostic>();
            var atStart = Assert.Single(harness.Broker.On<DiagnosticStatusCollection>("status"));
            // Start publishes one collection in which five statuses are 0: du-1, vbid-1, td-11,
            // td-12 and cam-1, the assets seen in later collections.
            Assert.Equal(5, atStart.Count(s => (int)s.Parameters.Single().Value == 0));

            harness.Tcp.Receive(Frames.Event(1, FluxEventType.CommunicationError, 7, true));
            // An active communication error on device 1 sets all five to 2.
            Assert.Equal(new Dictionary<string, int> { ["du-1"] = 2, ["vbid-1"] = 2, ["td-11"] = 2, ["td-12"] = 2, ["cam-1"] = 2 }, LastStatuses(harness));

            // Clearing the error brings the unit up, not its traffic detectors.
            harness.Tcp.Receive(Frames.Event(1, FluxEventType.CommunicationError, 7, false));
            Assert.Equal(new Dictionary<string, int> { ["du-1"] = 1, ["vbid-1"] = 1, ["td-11"] = 2, ["td-12"] = 2, ["cam-1"] = 1 }, LastStatuses(harness));

            // Zone data for zone 11 lifts td-11 alone to 1.
            harness.Tcp.Receive(Frames.Zone(1, 11));
            Assert.Equal((1, 2), (LastStatuses(harness)["td-11"], LastStatuses(harness)["td-12"]));

            // A history record for zone 12 lifts td-12 to 1, just as zone data would.
            harness.Tcp.Receive(Frames.History(1, DateTime.UtcNow, DateTime.UtcNow, Frames.Record(12)));
            Assert.Equal(1, LastStatuses(harness)["td-12"]);
        }

        [Fact]
        public void EachTickTheWatchdogSetsStaleStatusesToNoInfo_AndAsksForTheSystemState()
        {
            // Delay 0 and Interval 1 make the timer tick at once and repeatedly. With
            // MaxMinutesNoInfo 1, a status older than one minute counts as stale.
            using var harness = new Harness("TaskDiagnosticConfig:Timer:Delay=0", "TaskDiagnosticConfig:Timer:Interval=1", "TaskDiagnosticConfig:MaxMinutesNoInfo=1");
            var statuses = new StatusDbRepository(new FluxAdapterDbContext());
            // The test registers its own repository so it can change the same status entities the
            // task reads.
            harness.Factory.RegisterInstance<IStatusDbRepository>(statuses);
            harness.Start<TaskDiagnostic>();
            harness.Tcp.Receive(Frames.Zone(1, 11));

            lock (statuses)
            {
                // Backdates td-11 by two minutes, past the one-minute limit; du-1 keeps a fresh
                // timestamp.
                statuses.GetAll().First(s => s.AssociatedAsset == "td-11").LastUpdate = Clock.Now.AddMinutes(-2);
            }

            Harness.WaitFor(() => LastStatuses(harness)["td-11"] == 0);
            Assert.Equal(1, LastStatuses(harness)["du-1"]);
            lock (harness.Tcp.Sent)
            {
                // Byte 7 of a request holds the request type. Sent is locked because the timer
                // thread may still be adding to it.
                Assert.Contains(harness.Tcp.Sent, frame => frame[7] == (byte)FluxRequestType.SystemState);
            }
        }

        [Fact]
        public void AnActiveEventOpensAnAlarm_AndTheInactiveOnePublishesItsEndThenRemovesIt()
        {
            using var harness = new Harness();
            harness.Start<TaskDiagnostic>();

            // An event owned by no asset type opens no alarm.
            harness.Tcp.Receive(Frames.Event(1, FluxEventType.ConfigChanged, 41, true));
            Assert.Empty(harness.Broker.On<AlarmCollection>("alarm"));

            // StoppedVehicle maps to vbid-1. The alarm takes the event id as ExternalId and the
            // type name as Code, has no end time yet, and vbid-1's status becomes 1.
            harness.Tcp.Receive(Frames.Event(1, FluxEventType.StoppedVehicle, 42, true));
            var opened = Assert.Single(Assert.Single(harness.Broker.On<AlarmCollection>("alarm")));
            Assert.Equal(("vbid-1", "42", "StoppedVehicle", (DateTime?)null), (opened.AssociatedAsset, opened.ExternalId, opened.Code, opened.EndTime));
            Assert.Equal(1, LastStatuses(harness)["vbid-1"]);

            // The matching inactive event publishes one more collection with the same alarm, start
            // time kept and end time set, then removes it from the store.
            harness.Tcp.Receive(Frames.Event(1, FluxEventType.StoppedVehicle, 42, false));
            var ended = Assert.Single(harness.Broker.On<AlarmCollection>("alarm").Last());
            Assert.Equal(("42", opened.StartTime), (ended.ExternalId, ended.StartTime));
            Assert.NotNull(ended.EndTime);
            Assert.Empty(new AlarmDbRepository(new FluxAdapterDbContext()).GetAll());
        }
    }
}
