// Stand-in for the maker's messaging library: a received message.
using System;

namespace Braroro.Elvovia.TC.Libs.Messaging
{
    public class MessageEventArgs : EventArgs
    {
        public IMessage Message { get; set; }
    }
}
