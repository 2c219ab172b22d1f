/*
 * ITcpClient that uses no network. Connect counts calls and raises Connected at once, and Send
 * stores the bytes. Tests push bytes in with Receive, or simulate a reset with Drop. Each instance
 * adds itself to a static list, so tests can find clients the factory created.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Braroro.Elvovia.TC.Libs.Abstractions.TcpClient;

namespace Braroro.Elvovia.TC.Omnia.FluxAdapter.Tests.Support
{
    /// <summary>
    /// Connection that connects at once, keeps what is sent and hands the test's frames to the
    /// task as one read.
    /// </summary>
    public class FakeTcpClient : ITcpClient
    {
        /// <summary>
        /// Static, so it lives across tests; additions are guarded by a lock on the list itself.
        /// </summary>
        public static readonly List<FakeTcpClient> Instances = new List<FakeTcpClient>();

        public FakeTcpClient()
        {
            lock (Instances)
            {
                Instances.Add(this);
            }
        }

        public event EventHandler<ConnectionEventArgs> Connected;
        public event EventHandler<ConnectionEventArgs> Disconnected;
        public event EventHandler<ErrorEventArgs> SocketError;
        public event EventHandler<MessageReceivedEventArgs> MessageReceived;

        /// <summary>
        /// Counts Connect calls, including those a task makes to reconnect after a drop.
        /// </summary>
        public int Connects { get; private set; }
        public List<byte[]> Sent { get; } = new List<byte[]>();

        public void Connect()
        {
            Connects++;
            // Connected is raised inside Connect, so the task's handler runs before Connect
            // returns.
            Connected?.Invoke(this, new ConnectionEventArgs { Id = "fake" });
        }

        /// <summary>
        /// Reports its own disconnect, as a client may.
        /// </summary>
        public void Disconnect()
        {
            // Raises only Disconnected, with no SocketError; StartTests expects a disconnect
            // caused by disposal not to lead to a new Connect.
            Disconnected?.Invoke(this, new ConnectionEventArgs { Id = "fake" });
        }

        public void Send(byte[] bytes)
        {
            lock (Sent)
            {
                // Locked because tasks send from timer threads while tests read Sent.
                Sent.Add(bytes);
            }
        }

        public void Receive(params byte[][] frames)
        {
            // All frames are joined into one buffer and delivered as one event on the caller's
            // thread, so assertions right after Receive see the handled result.
            var buffer = frames.SelectMany(f => f).ToArray();
            MessageReceived?.Invoke(this, new MessageReceivedEventArgs { Buffer = buffer, Size = buffer.Length });
        }

        public void Drop()
        {
            // SocketError comes before Disconnected, the order a reset connection reports in.
            SocketError?.Invoke(this, new ErrorEventArgs { Error = "reset" });
            Disconnected?.Invoke(this, new ConnectionEventArgs { Id = "fake" });
        }
    }
}
