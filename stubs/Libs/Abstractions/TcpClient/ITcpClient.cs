// Stand-in for the maker's TCP client library: the connection contract.
using System;

namespace Braroro.Elvovia.TC.Libs.Abstractions.TcpClient
{
    /// <summary>
    /// One client connection; its events come on the connection's own thread.
    /// </summary>
    public interface ITcpClient
    {
        event EventHandler<ConnectionEventArgs> Connected;
        event EventHandler<ConnectionEventArgs> Disconnected;
        event EventHandler<ErrorEventArgs> SocketError;
        event EventHandler<MessageReceivedEventArgs> MessageReceived;

        void Connect();
        void Disconnect();
        void Send(byte[] bytes);
    }
}
