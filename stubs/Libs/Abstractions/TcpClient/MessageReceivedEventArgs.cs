// Stand-in for the maker's TCP client library: the bytes of one read.
using System;

namespace Braroro.Elvovia.TC.Libs.Abstractions.TcpClient
{
    public class MessageReceivedEventArgs : EventArgs
    {
        /// <summary>
        /// Exactly the Size bytes of one read.
        /// </summary>
        public byte[] Buffer { get; set; }
        public int Size { get; set; }
    }
}
