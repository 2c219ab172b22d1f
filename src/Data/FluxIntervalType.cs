/*
 * Interval lengths numbered implicitly from 1: Seconds10 is 1, Minutes1 is 4, Years1 is 21;
 * inserting a member renumbers every member after it.
 */
namespace Braroro.Elvovia.TC.Omnia.FluxAdapter.Data
{
    public enum FluxIntervalType
    {
        Seconds10 = 1,
        Seconds20,
        Seconds30,
        Minutes1,
        Minutes2,
        Minutes3,
        Minutes5,
        Minutes6,
        Minutes10,
        Minutes15,
        Minutes20,
        Minutes30,
        Hours1,
        Hours2,
        Hours3,
        Hours4,
        Hours6,
        Hours12,
        Days1,
        Months1,
        Years1
    }
}
