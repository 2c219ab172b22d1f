/*
 * Info message kinds; only the codes 1, 8 and 9 are named.
 */
namespace Braroro.Elvovia.TC.Omnia.FluxAdapter.Data
{
    public enum FluxInfoType
    {
        PollDone = 1,
        ConnectInfo = 8,
        KeepAlive = 9,
    }
}
