/*
 * Checks how Utils.GetTimeSlot rounds a time down to the last whole interval, and that
 * ConvertIntervalType rejects an interval it has no code for.
 */
using System;
using Braroro.Elvovia.TC.Omnia.FluxAdapter.Data;
using Xunit;

namespace Braroro.Elvovia.TC.Omnia.FluxAdapter.Tests
{
    public class UtilsTests
    {
        [Fact]
        public void TheTimeSlotIsTheLastWholeIntervalBeforeNow()
        {
            // At 3:45:42 with 300-second steps, 3:45:00 is the latest boundary, so the slot is
            // 3:40 to 3:45. The expected values have no Kind, and DateTime equality ignores Kind.
            var slot = Utils.GetTimeSlot(new DateTime(2026, 12, 14, 3, 45, 42, DateTimeKind.Utc), 300);

            Assert.Equal((new DateTime(2026, 12, 14, 3, 40, 0), new DateTime(2026, 12, 14, 3, 45, 0)), slot);
        }

        [Fact]
        public void AnIntervalFluxHasNoCodeForThrows()
        {
            // 45 seconds has no interval code, so the call throws.
            Assert.Throws<ArgumentOutOfRangeException>(() => Utils.ConvertIntervalType(45));
        }
    }
}
