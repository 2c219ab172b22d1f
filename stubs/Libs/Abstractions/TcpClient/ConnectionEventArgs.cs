// Stand-in for the maker's TCP client library: which connection an event is about.
using System;

namespace Braroro.Elvovia.TC.Libs.Abstractions.TcpClient
{
    public class ConnectionEventArgs : EventArgs
    {
        public string Id { get; set; }
    }
}
