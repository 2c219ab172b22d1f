/*
 * Checks how frames from the detection system are split and parsed: several frames in one read, a
 * read that holds a frame that cannot be parsed, the ProcessMessages switch, FluxResponse's length
 * checks, and how history records of different device types are laid out. Two tests drive a
 * TaskDiagnostic through Harness and read the status collections the fake broker kept. The others
 * build a FluxResponse directly from bytes made by Frames.
 */
using System;
using System.Linq;
using Braroro.Elvovia.TC.Libs.DataModels;
using Braroro.Elvovia.TC.Omnia.FluxAdapter.Data;
using Braroro.Elvovia.TC.Omnia.FluxAdapter.Tasks;
using Braroro.Elvovia.TC.Omnia.FluxAdapter.Tests.Support;
using Xunit;

namespace Braroro.Elvovia.TC.Omnia.FluxAdapter.Tests
{
    public class FrameTests
    {
        /// <summary>
        /// Takes the most recently published status collection and reads the asset's single
        /// parameter as an int. Single throws if the asset is missing or listed twice.
        /// </summary>
        private static int Status(Harness harness, string asset) =>
            (int)harness.Broker.On<DiagnosticStatusCollection>("status").Last().Single(s => s.AssociatedAsset == asset).Parameters.Single().Value;

        [Fact]
        public void SeveralResponsesInOneReadAreAllHandled_AndOneThatCannotBeParsedDropsTheRestOfTheRead()
        {
            using var harness = new Harness();
            harness.Start<TaskDiagnostic>();

            // Both zone frames arrive in one MessageReceived call, so the parser has to step past
            // the first frame to reach the second.
            harness.Tcp.Receive(Frames.Zone(1, 11), Frames.Zone(1, 12));
            Assert.Equal((1, 1), (Status(harness, "td-11"), Status(harness, "td-12")));

            // The six hand-made bytes form a frame header whose length word claims far more than
            // the read holds. du-1 must still read 1 afterwards, which shows the event frame
            // behind them was dropped with them.
            harness.Tcp.Receive(new byte[] { 0, 200, 0, 1, 0, 1 }, Frames.Event(1, FluxEventType.NoVideo, 3, true));
            Assert.Equal(1, Status(harness, "du-1"));
        }

        [Fact]
        public void WithProcessMessagesOffNoResponseIsHandled()
        {
            using var harness = new Harness("TaskDiagnosticConfig:ProcessMessages=false");
            harness.Start<TaskDiagnostic>();

            harness.Tcp.Receive(Frames.Zone(1, 11));

            // The one collection present is the one published at start; the zone frame added none.
            Assert.Single(harness.Broker.On<DiagnosticStatusCollection>("status"));
        }

        [Theory]
        [InlineData(new byte[] { 0, 4, 0, 0, 0 })]
        [InlineData(new byte[] { 0, 3, 0, 0, 0, 1, 0 })]
        [InlineData(new byte[] { 0, 9, 0, 0, 0, 1, 1 })]
        public void AResponseShorterThanItsHeaderOrLongerThanTheReadIsAFormatError(byte[] bytes)
        {
            // Header layout as Frames.Frame writes it: three big-endian words, then the body. The
            // first case has five bytes, too few for the six-byte header. The second has a length
            // word of 3, below the 4 that even an empty body gets. The third claims 9 while only
            // seven bytes arrive.
            Assert.Throws<FormatException>(() => new FluxResponse(bytes));
        }

        [Fact]
        public void AHistoryRecordOfType3HasNoAggregate_AndTheNextRecordIsReadAfterIt()
        {
            var begin = new DateTime(2026, 12, 14, 3, 44, 0, DateTimeKind.Utc);
            // The first record has device type 3 and one class of 5 vehicles at 60. Record(12)
            // defaults to type 45, which appends the aggregate of 30 vehicles.
            var frame = Frames.History(1, begin, begin.AddMinutes(1), Frames.Record(3, 11, (5, 60)), Frames.Record(12));

            // The appended zone frame makes the read longer than the history frame, so Length must
            // stop at the history frame's own end.
            var response = new FluxResponse(frame.Concat(Frames.Zone(1, 11)).ToArray());

            Assert.Equal((frame.Length, 1, begin, 2), (response.Length, response.DeviceId, response.BeginTimestamp, response.NumRecords));
            Assert.Null(response.DataHistory[0].AggregatedHistory);
            Assert.Equal(5, response.DataHistory[0].DataHistoryClasses.Single().NumVehicles);
            // The 30.0 is the aggregate Class(30, 80) that Frames.Record appends only for device
            // type 45.
            Assert.Equal((12, 30.0), (response.DataHistory[1].ZoneId, response.DataHistory[1].AggregatedHistory.NumVehicles));
        }
    }
}
