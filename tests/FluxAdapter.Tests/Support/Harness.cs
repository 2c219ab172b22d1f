/*
 * Wires the program's DependencyFactory to the shipped appsettings.json plus per-test settings and
 * fakes, after emptying the SQLite tables. Start and Run run a task's start synchronously, and
 * Dispose disposes every task they ran. Test parallelization is off for the assembly because all
 * tests share the database file and FakeTcpClient.Instances.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Braroro.Elvovia.TC.Libs.Abstractions.ServiceHosting;
using Braroro.Elvovia.TC.Libs.Abstractions.TcpClient;
using Braroro.Elvovia.TC.Libs.Messaging;
using Braroro.Elvovia.TC.Libs.StatusMap;
using Braroro.Elvovia.TC.Omnia.FluxAdapter.Data;
using Braroro.Elvovia.TC.Omnia.FluxAdapter.Data.Models;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Braroro.Elvovia.TC.Omnia.FluxAdapter.Tests.Support
{
    /// <summary>
    /// The program's DependencyFactory over the shipped appsettings.json and its SQLite file,
    /// emptied first, with fakes for the connection, broker and status map. Timers stay quiet
    /// unless a setting given here starts them.
    /// </summary>
    public sealed class Harness : IDisposable
    {
        /// <summary>
        /// Every task passed to Run, disposed in that order by Dispose.
        /// </summary>
        private readonly List<HostedServiceBase> started = new List<HostedServiceBase>();

        public Harness(params string[] settings)
        {
            using (var context = new FluxAdapterDbContext())
            {
                // EnsureCreated builds the schema if the file lacks it. ExecuteDelete then removes
                // rows without loading them, so each test starts with empty asset, alarm, status
                // and request tables.
                context.Database.EnsureCreated();
                context.Set<AssetDb>().ExecuteDelete();
                context.Set<AlarmDb>().ExecuteDelete();
                context.Set<StatusDb>().ExecuteDelete();
                context.Set<RequestHistoryDataDb>().ExecuteDelete();
            }

            // A 3600 delay in each task's timer section keeps timers from firing during a test
            // unless the test passes its own Delay.
            var quiet = new[] { "TaskDiagnosticConfig", "TaskArchiveConfig", "TaskLiveTrafficConfig", "TaskRecoverConfig" }
                .Select(section => $"{section}:Timer:Delay=3600");
            // Later sources override earlier ones, so test settings beat the quiet delays, which
            // beat the JSON file.
            var configuration = new ConfigurationBuilder()
                .AddJsonFile(Path.Combine(AppContext.BaseDirectory, "appsettings.json"))
                .AddInMemoryCollection(Pairs(quiet))
                .AddInMemoryCollection(Pairs(settings))
                .Build();

            Factory.RegisterInstance<IConfiguration>(configuration);
            // Factory and Broker are property initializers, so both exist before the constructor
            // body runs. Tests may still register more, such as a repository, before Start calls
            // Initialize.
            Factory.RegisterInstance<IMessageBroker>(Broker);
            Factory.RegisterInstance<IStatusMap>(new FakeStatusMap());
        }

        public DependencyFactory Factory { get; } = new DependencyFactory();
        public FakeMessageBroker Broker { get; } = new FakeMessageBroker();
        public FakeTcpClient Tcp { get; private set; }

        /// <summary>
        /// Builds the task as the chassis does, on one shared fake connection, and runs its start.
        /// </summary>
        public T Start<T>() where T : HostedServiceBase
        {
            // One connection per harness; a second Start reuses it, and Tcp stays the first
            // client.
            if (Tcp == null)
            {
                Factory.RegisterInstance<ITcpClient>(Tcp = new FakeTcpClient());
            }

            Factory.Initialize();
            var task = Factory.Resolve<T>();
            Run(task);
            return task;
        }

        public void Run(HostedServiceBase task)
        {
            started.Add(task);
            // Waits for StartAsync, then for ExecuteTask when the task has one, so work begun at
            // start is done when Run returns.
            task.StartAsync(CancellationToken.None).Wait();
            task.ExecuteTask?.Wait();
        }

        private static IEnumerable<KeyValuePair<string, string>> Pairs(IEnumerable<string> settings) =>
            settings.Select(s => s.Split('=')).Select(s => new KeyValuePair<string, string>(s[0], s[1]));

        /// <summary>
        /// Polls every 20 ms and fails the test once 10 seconds pass without the condition holding.
        /// </summary>
        public static void WaitFor(Func<bool> condition)
        {
            var watch = Stopwatch.StartNew();
            while (!condition())
            {
                Assert.True(watch.Elapsed < TimeSpan.FromSeconds(10), "condition not met in time");
                Thread.Sleep(20);
            }
        }

        public void Dispose()
        {
            // Disposes only the tasks; the factory and the fake connection are left as they are.
            started.ForEach(task => task.Dispose());
        }
    }
}
