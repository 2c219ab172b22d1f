// Stand-in for the maker's message broker: each queue is a file of JSON lines,
// <MessageBroker:Folder>/<queue>.jsonl.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading;
using Braroro.Elvovia.TC.Libs.Abstractions.Logging;
using Microsoft.Extensions.Configuration;

namespace Braroro.Elvovia.TC.Libs.Messaging
{
    /// <summary>
    /// Send appends the message as one JSON line, enum values as names; Subscribe raises
    /// MessageReceived for each line that lands in the queue files after the call.
    /// </summary>
    public class FolderMessageBroker : IMessageBroker
    {
        private static readonly object Writing = new object();
        private static readonly JsonSerializerOptions Options = new JsonSerializerOptions { Converters = { new JsonStringEnumConverter() } };

        private readonly string folder;
        private readonly Dictionary<string, long> offsets = new Dictionary<string, long>();
        private Timer poller;

        public FolderMessageBroker(IConfiguration configuration)
        {
            folder = configuration["MessageBroker:Folder"];
        }

        public string Name { get; set; }

        public event EventHandler<MessageEventArgs> MessageReceived;

        public bool Send(string queue, object message)
        {
            try
            {
                var line = JsonSerializer.Serialize(message, message.GetType(), Options);
                lock (Writing)
                {
                    Directory.CreateDirectory(folder);
                    File.AppendAllText(PathOf(queue), line + "\n");
                }

                return true;
            }
            catch (Exception ex)
            {
                Logger.Error($"{Name} could not send to {queue}: {ex.Message}", ex);
                return false;
            }
        }

        public void Subscribe(IEnumerable<string> queues)
        {
            lock (offsets)
            {
                foreach (var queue in queues)
                {
                    offsets[queue] = File.Exists(PathOf(queue)) ? new FileInfo(PathOf(queue)).Length : 0;
                }
            }

            poller ??= new Timer(_ => Poll(), null, 500, 500);
        }

        private void Poll()
        {
            lock (offsets)
            {
                foreach (var queue in offsets.Keys.ToList().Where(q => File.Exists(PathOf(q))))
                {
                    using var stream = new FileStream(PathOf(queue), FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                    stream.Position = offsets[queue];
                    var text = new StreamReader(stream).ReadToEnd();
                    var complete = text[..(text.LastIndexOf('\n') + 1)];
                    offsets[queue] += Encoding.UTF8.GetByteCount(complete);

                    foreach (var line in complete.Split('\n', StringSplitOptions.RemoveEmptyEntries))
                    {
                        MessageReceived?.Invoke(this, new MessageEventArgs { Message = new Message { Queue = queue, Body = line } });
                    }
                }
            }
        }

        private string PathOf(string queue) => Path.Combine(folder, queue + ".jsonl");

        public void Dispose()
        {
            poller?.Dispose();
        }
    }
}
