/*
 * Shared base for the adapter's hosted tasks: it holds the configuration, TCP client, message
 * broker, status map and asset repository, and wires their events on start. Incoming TCP reads are
 * split into successive Flux responses, each passed to the OnFluxResponse hook, while broker
 * messages go to the OnProcessMessage hook; subclasses override these hooks. After a disconnect it
 * waits a growing delay and reconnects. Disposal detaches the handlers, disposes the broker and
 * disconnects the TCP client.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Braroro.Elvovia.TC.Libs.Abstractions;
using Braroro.Elvovia.TC.Libs.Abstractions.Logging;
using Braroro.Elvovia.TC.Libs.Abstractions.ServiceHosting;
using Braroro.Elvovia.TC.Libs.DataModels;
using Braroro.Elvovia.TC.Libs.Messaging;
using Braroro.Elvovia.TC.Libs.StatusMap;
using Braroro.Elvovia.TC.Omnia.FluxAdapter.Abstractions.Data;
using Braroro.Elvovia.TC.Omnia.FluxAdapter.Config;

namespace Braroro.Elvovia.TC.Omnia.FluxAdapter.Tasks
{
    public abstract class TaskServiceBase<TConfig> : HostedServiceBase where TConfig : ITaskConfig
    {
        protected readonly IMessageBroker messageBroker;
        protected readonly TConfig config;
        protected readonly Libs.Abstractions.TcpClient.ITcpClient tcpClient;
        protected readonly IStatusMap statusMap;
        protected readonly IAssetDbRepository assetDbRepository;
        /// <summary>
        /// Set by TcpConnected and cleared by TcpDisconnected; it reflects only those events.
        /// </summary>
        protected bool connected;

        /// <summary>
        /// Milliseconds to wait before the next reconnect attempt; it starts at 1000, grows by 5000
        /// after each attempt and is reset by TcpConnected.
        /// </summary>
        private int reconnectDelay = 1000;

        protected TaskServiceBase(TConfig config,
                                  Libs.Abstractions.TcpClient.ITcpClient tcpClient,
                                  Libs.Messaging.IMessageBroker messageBroker,
                                  IStatusMap statusMap,
                                  IAssetDbRepository assetDbRepository)
        {
            this.config = config ?? throw new ArgumentNullException(nameof(config));
            this.messageBroker = messageBroker ?? throw new ArgumentNullException(nameof(messageBroker));
            this.tcpClient = tcpClient ?? throw new ArgumentNullException(nameof(tcpClient));
            this.statusMap = statusMap ?? throw new ArgumentNullException(nameof(statusMap));
            this.assetDbRepository = assetDbRepository ?? throw new ArgumentNullException(nameof(assetDbRepository));
        }

        /// <summary>
        /// When disabled, nothing happens at all: no queue subscription, no connection and no
        /// timer.
        /// </summary>
        protected override Task ExecuteAsync(CancellationToken cancellationToken)
        {
            if ( !config.Enabled )
            {
                return Task.CompletedTask;
            }

            if ( config.Queues != null && config.Queues.Count > 0 )
            {
                messageBroker.Name = GetType().Name;
                messageBroker.MessageReceived += MessageBrokerMessageReceived;
                messageBroker.Subscribe(config.Queues);
            }

            tcpClient.Connected += TcpConnected;
            tcpClient.Disconnected += TcpDisconnected;
            tcpClient.SocketError += TcpSocketError;
            tcpClient.MessageReceived += TcpMessageReceived;

            tcpClient.Connect();

            // Only the count is used, for the log line.
            var detectionUnits = statusMap.Asset
                                          .GetAll(AssetType.DetectionUnit)
                                          .ToList();

            Logger.Info($"Detection Unit on Status Map: {detectionUnits.Count}");

            StartTimer(config.Timer);

            return Task.CompletedTask;
        }

        protected void MessageBrokerMessageReceived(object sender, MessageEventArgs e)
        {
            OnProcessMessage(e.Message);
        }

        protected virtual void OnFluxResponse(Data.FluxResponse fluxResponse)
        {
        }

        protected virtual void OnProcessMessage(IMessage message)
        {
        }

        protected void TcpMessageReceived(object sender, Libs.Abstractions.TcpClient.MessageReceivedEventArgs e)
        {
            // Size, not the buffer's length, bounds the parse, so any bytes past it are ignored.
            var buffer = e.Buffer;
            var numBytesRead = e.Size;

            var readBytesSoFar = 0;

            while ( readBytesSoFar < numBytesRead )
            {
                try
                {
                    // Each response is parsed from the current offset, and its Length moves the
                    // offset on; a 60-byte read holding two 30-byte responses parses at 0 and 30
                    // and stops at 60.
                    var fluxResponse = new Data.FluxResponse(buffer[readBytesSoFar..]);
                    readBytesSoFar += fluxResponse.Length;

                    // A failure in the hook is logged and parsing continues with the next
                    // response, since the offset was already advanced.
                    try
                    {
                        if ( config.ProcessMessages )
                        {
                            OnFluxResponse(fluxResponse);
                        }
                    }
                    catch ( Exception ex )
                    {
                        Logger.Error($"Error processing response from Flux. {fluxResponse.ResponseType} is skipped. Error was: {ex.Message}", ex);
                    }
                }
                catch ( Exception ex )
                {
                    // A parse failure abandons the rest of this read, because without a length the
                    // start of the next response is unknown.
                    Logger.Error($"Error parsing response from Flux. Response is skipped. Exit loop after reading {readBytesSoFar}/{numBytesRead}. Error was: {ex.Message}", ex);
                    break;
                }
                finally
                {
                    // Runs after every attempt, including the one that breaks. With processing
                    // off, responses are still parsed so the offset advances; only the hook is
                    // skipped.
                    if ( !config.ProcessMessages )
                    {
                        Logger.Debug($"Message not processed (config.ProcessMessage=false) at {readBytesSoFar}/{numBytesRead}");
                    }
                }
            }
        }

        protected void TcpConnected(object sender, Libs.Abstractions.TcpClient.ConnectionEventArgs e)
        {
            Logger.Info("Subsystem connected with ID: " + e.Id + ".");
            connected = true;
            reconnectDelay = 1000;
        }

        protected void TcpDisconnected(object sender, Libs.Abstractions.TcpClient.ConnectionEventArgs e)
        {
            Logger.Warn("Subsystem disconnected! ID: " + e.Id);
            connected = false;

            Logger.Info($"Retrying in {reconnectDelay / 1000} seconds.");
            // The wait blocks the thread raising Disconnected. Successive waits are 1, 6, 11
            // seconds and so on, with no cap here, until a Connected event resets the delay to 1
            // second.
            Thread.Sleep(reconnectDelay);
            tcpClient.Connect();
            reconnectDelay += 5000;
        }

        protected void TcpSocketError(object sender, Libs.Abstractions.TcpClient.ErrorEventArgs e)
        {
            Logger.Warn($"Socket error {sender}, {e.Error}");
        }

        protected override void Dispose(bool disposing)
        {
            // Base disposal runs first; then the broker handler is removed and the broker is
            // disposed.
            base.Dispose(disposing);

            if ( messageBroker != null )
            {
                messageBroker.MessageReceived -= MessageBrokerMessageReceived;
                messageBroker.Dispose();
            }

            // Connected and Disconnected go first, so a disconnect raised during Disconnect does
            // not reconnect the disposed task.
            if ( tcpClient != null )
            {
                tcpClient.Connected -= TcpConnected;
                tcpClient.Disconnected -= TcpDisconnected;
                tcpClient.MessageReceived -= TcpMessageReceived;
                tcpClient.SocketError -= TcpSocketError;
                tcpClient.Disconnect();
            }
        }
    }
}
