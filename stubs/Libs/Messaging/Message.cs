// Stand-in for the maker's messaging library: a message read from a queue file.
namespace Braroro.Elvovia.TC.Libs.Messaging
{
    public class Message : IMessage
    {
        public string Queue { get; set; }
        public string Body { get; set; }
    }
}
