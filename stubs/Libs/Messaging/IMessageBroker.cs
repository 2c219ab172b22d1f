// Stand-in for the maker's messaging library: the broker contract.
using System;
using System.Collections.Generic;

namespace Braroro.Elvovia.TC.Libs.Messaging
{
    public interface IMessageBroker : IDisposable
    {
        string Name { get; set; }
        event EventHandler<MessageEventArgs> MessageReceived;
        void Subscribe(IEnumerable<string> queues);
        /// <summary>
        /// Publishes the message on the queue; false when that failed.
        /// </summary>
        bool Send(string queue, object message);
    }
}
