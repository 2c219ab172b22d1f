// Stand-in for the maker's TCP client library: one connection over System.Net.Sockets to the
// Host and Port of the settings section TcpClient.
using System;
using System.Net.Sockets;
using System.Threading;
using Microsoft.Extensions.Configuration;

namespace Braroro.Elvovia.TC.Libs.Abstractions.TcpClient
{
    /// <summary>
    /// Connect returns at once and connects on a background thread, which then reads. A failed
    /// connect, or a connection closed or broken by the other side, raises SocketError where
    /// there is an error, then Disconnected; Disconnect closes the connection quietly.
    /// </summary>
    public class SocketTcpClient : ITcpClient
    {
        private readonly string host;
        private readonly int port;
        private readonly object sync = new object();
        private Socket socket;

        public SocketTcpClient(IConfiguration configuration)
        {
            host = configuration["TcpClient:Host"];
            port = int.Parse(configuration["TcpClient:Port"]);
        }

        public event EventHandler<ConnectionEventArgs> Connected;
        public event EventHandler<ConnectionEventArgs> Disconnected;
        public event EventHandler<ErrorEventArgs> SocketError;
        public event EventHandler<MessageReceivedEventArgs> MessageReceived;

        /// <summary>
        /// Does nothing while connecting or connected.
        /// </summary>
        public void Connect()
        {
            Socket current;
            lock (sync)
            {
                if (socket != null)
                {
                    return;
                }

                socket = current = new Socket(SocketType.Stream, ProtocolType.Tcp);
            }

            new Thread(() => Run(current)) { IsBackground = true }.Start();
        }

        public void Disconnect()
        {
            Socket current;
            lock (sync)
            {
                current = socket;
                socket = null;
            }

            current?.Close();
        }

        public void Send(byte[] bytes)
        {
            Socket current;
            lock (sync)
            {
                current = socket;
            }

            (current ?? throw new InvalidOperationException("Not connected")).Send(bytes);
        }

        private void Run(Socket current)
        {
            var id = $"{host}:{port}";
            string error = null;
            try
            {
                current.Connect(host, port);
                Connected?.Invoke(this, new ConnectionEventArgs { Id = id });

                var buffer = new byte[65536];
                int size;
                while ((size = current.Receive(buffer)) > 0)
                {
                    MessageReceived?.Invoke(this, new MessageReceivedEventArgs { Buffer = buffer[..size], Size = size });
                }
            }
            catch (Exception ex) when (ex is SocketException || ex is ObjectDisposedException)
            {
                error = ex.Message;
            }

            lock (sync)
            {
                // Closed by Disconnect, which already let the connection go.
                if (socket != current)
                {
                    return;
                }

                socket = null;
            }

            current.Close();
            if (error != null)
            {
                SocketError?.Invoke(this, new ErrorEventArgs { Error = error });
            }

            Disconnected?.Invoke(this, new ConnectionEventArgs { Id = id });
        }
    }
}
