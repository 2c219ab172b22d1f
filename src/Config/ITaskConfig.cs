/*
 * Holds the settings the task interfaces share: timer options, run and message-processing
 * switches, a TCP client, the Flux system UID, and a queue list that is the only settable member.
 */
using Braroro.Elvovia.TC.Libs.Abstractions.TcpClient;
using Braroro.Elvovia.TC.Libs.Abstractions.Util;
using System.Collections.Generic;

namespace Braroro.Elvovia.TC.Omnia.FluxAdapter.Config
{
    public interface ITaskConfig
    {
        public TimerOptions Timer { get; }
        public bool Enabled { get; }
        public bool ProcessMessages { get; }
        public List<string> Queues { get; set; }
        public ITcpClient tcpClient { get; }
        public string FluxSystemUID { get; }
    }
}
