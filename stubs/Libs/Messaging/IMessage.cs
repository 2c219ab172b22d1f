// Stand-in for the maker's messaging library: a message taken from a queue.
namespace Braroro.Elvovia.TC.Libs.Messaging
{
    public interface IMessage
    {
        string Queue { get; }
        /// <summary>
        /// The message as JSON.
        /// </summary>
        string Body { get; }
    }
}
