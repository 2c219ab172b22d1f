// Stand-in for the maker's TCP client library: a socket error.
using System;

namespace Braroro.Elvovia.TC.Libs.Abstractions.TcpClient
{
    public class ErrorEventArgs : EventArgs
    {
        public string Error { get; set; }
    }
}
