/*
 * Runs TaskArchive's timer at once and checks the id-list requests it sends. It also checks the
 * asset collections published on "archive" for the two lists received, and that a second round
 * reuses the stored assets.
 */
using System.Linq;
using Braroro.Elvovia.TC.Libs.DataModels;
using Braroro.Elvovia.TC.Omnia.FluxAdapter.Abstractions.Data;
using Braroro.Elvovia.TC.Omnia.FluxAdapter.Data;
using Braroro.Elvovia.TC.Omnia.FluxAdapter.Tasks;
using Braroro.Elvovia.TC.Omnia.FluxAdapter.Tests.Support;
using Xunit;

namespace Braroro.Elvovia.TC.Omnia.FluxAdapter.Tests
{
    public class TaskArchiveTests
    {
        [Fact]
        public void EachTickAsksForTheIdLists_AndTheListedAssetsArePublishedWithUidsThatStay()
        {
            // Delay 0 fires the timer immediately; DelayBetweenRequests 0 sends both requests
            // without waiting.
            using var harness = new Harness("TaskArchiveConfig:Timer:Delay=0", "TaskArchiveConfig:DelayBetweenRequests=0");
            harness.Start<TaskArchive>();
            Harness.WaitFor(() => harness.Tcp.Sent.Count == 2);
            // Byte 10 of each request holds the device type asked for: detectors first, then
            // zones.
            Assert.Equal(new[] { (byte)FluxDeviceType.Detector, (byte)FluxDeviceType.Zone }, harness.Tcp.Sent.Select(frame => frame[10]));

            var lists = new[] { Frames.IdList(FluxDeviceType.Detector, (0, 1, "Detector 1")), Frames.IdList(FluxDeviceType.Zone, (1, 11, "Zone 11")) };
            harness.Tcp.Receive(lists);
            // The same lists arrive a second time to check that uids stay and stored rows are not
            // doubled.
            harness.Tcp.Receive(lists);

            var published = harness.Broker.On<AssetCollection>("archive");
            // One collection per list per round: 2 × 2.
            Assert.Equal(4, published.Count);
            var unit = published[0][0];
            // One listed detector turns into three assets; the zone list gives one traffic
            // detector linked to that unit.
            Assert.Equal(new[] { AssetType.DetectionUnit, AssetType.VideoBasedIncidentDetector, AssetType.Camera }, published[0].Select(a => a.Type));
            Assert.Equal(("1", "Detector 1", 1), (unit.ExternalId, unit.Code, unit.TypeId));
            Assert.All(published[0].Skip(1), a => Assert.Equal(unit.Uid, a.AssociatedAsset));
            var zone = Assert.Single(published[1]);
            Assert.Equal((AssetType.TrafficDetector, "11", "Zone 11", unit.Uid), (zone.Type, zone.ExternalId, zone.Code, zone.AssociatedAsset));

            // The second round publishes the same uids in the same order, and the store holds one
            // row for each of the four assets.
            Assert.Equal(published[0].Concat(published[1]).Select(a => a.Uid), published[2].Concat(published[3]).Select(a => a.Uid));
            Assert.Equal(4, new AssetDbRepository(new FluxAdapterDbContext()).GetAll().Count());
        }
    }
}
