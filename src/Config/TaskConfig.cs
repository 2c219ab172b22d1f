using Braroro.Elvovia.TC.Libs.Abstractions.TcpClient;
using Braroro.Elvovia.TC.Libs.Abstractions.Util;
using System.Collections.Generic;

namespace Braroro.Elvovia.TC.Omnia.FluxAdapter.Config
{
    /// <summary>
    /// Settings every task shares, bound from the task's own settings section.
    /// </summary>
    public class TaskConfig : ITaskConfig
    {
        public TimerOptions Timer { get; set; }
        public bool Enabled { get; set; }
        public bool ProcessMessages { get; set; }
        public List<string> Queues { get; set; }
        /// <summary>
        /// Not bound; each task's connection comes from the container.
        /// </summary>
        public ITcpClient tcpClient { get; set; }
        public string FluxSystemUID { get; set; }
    }
}
