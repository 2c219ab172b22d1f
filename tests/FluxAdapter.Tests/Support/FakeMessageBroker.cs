/*
 * Keeps every Send as a (queue, message) pair, in order, so tests can query afterwards by queue
 * and message type. Subscribing and receiving do nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Braroro.Elvovia.TC.Libs.Messaging;

namespace Braroro.Elvovia.TC.Omnia.FluxAdapter.Tests.Support
{
    /// <summary>
    /// Broker that keeps every message sent, by queue.
    /// </summary>
    public class FakeMessageBroker : IMessageBroker
    {
        /// <summary>
        /// Written by the tasks' threads through Send and read by the test thread through On, so
        /// both take a lock on it.
        /// </summary>
        private readonly List<(string Queue, object Message)> sent = new List<(string, object)>();

        public string Name { get; set; }

        /// <summary>
        /// Handlers are neither stored nor called, so no message ever arrives through this broker.
        /// </summary>
        public event EventHandler<MessageEventArgs> MessageReceived
        {
            add { }
            remove { }
        }

        public void Subscribe(IEnumerable<string> queues)
        {
        }

        public bool Send(string queue, object message)
        {
            lock (sent)
            {
                sent.Add((queue, message));
            }

            // Every send reports success.
            return true;
        }

        public List<T> On<T>(string queue)
        {
            lock (sent)
            {
                // OfType skips messages of other types on the same queue. ToList copies the
                // result, so the caller iterates outside the lock.
                return sent.Where(s => s.Queue == queue).Select(s => s.Message).OfType<T>().ToList();
            }
        }

        public void Dispose()
        {
        }
    }
}
