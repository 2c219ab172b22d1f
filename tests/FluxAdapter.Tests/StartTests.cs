/*
 * Runs the full DependencyFactory setup with a fresh fake connection for each task. It checks
 * which hosted services come out, in what order, that each one connects once, one configuration
 * value, and that a dropped connection is opened again.
 */
using System.Linq;
using Braroro.Elvovia.TC.Libs.Abstractions.ServiceHosting;
using Braroro.Elvovia.TC.Libs.Abstractions.TcpClient;
using Braroro.Elvovia.TC.Omnia.FluxAdapter.Config;
using Braroro.Elvovia.TC.Omnia.FluxAdapter.Tests.Support;
using Xunit;

namespace Braroro.Elvovia.TC.Omnia.FluxAdapter.Tests
{
    public class StartTests
    {
        [Fact]
        public void TheFactoryHostsFourTasksEachOnItsOwnConnection_AndADroppedConnectionIsOpenedAgainUntilTheTaskIsDisposed()
        {
            using var harness = new Harness();
            // Registered as a type rather than an instance, so each task that resolves ITcpClient
            // gets its own FakeTcpClient. The count at 136 relies on this.
            harness.Factory.RegisterType<ITcpClient, FakeTcpClient>();
            harness.Factory.Initialize();
            // Instances is static and outlives earlier tests, so it is emptied before the tasks
            // are resolved.
            FakeTcpClient.Instances.Clear();

            var services = harness.Factory.ResolveAll<HostedServiceBase>().ToList();
            services.ForEach(harness.Run);

            Assert.Equal(new[] { "TaskDiagnostic", "TaskArchive", "TaskLiveTraffic", "TaskRecover" }, services.Select(s => s.GetType().Name));
            Assert.Equal(4, FakeTcpClient.Instances.Count(c => c.Connects == 1));
            // The 60 comes from the shipped appsettings.json; the harness only overrides timer
            // delays.
            Assert.Equal(60, harness.Factory.Resolve<ITaskLiveTrafficConfig>().IntervalAggregateData);

            // Index 0 is the first client created after the clear, taken here as TaskDiagnostic's,
            // the first service listed.
            var diagnosticConnection = FakeTcpClient.Instances[0];
            // Drop raises SocketError and then Disconnected; the task's reconnect calls Connect
            // again, bringing Connects to 2.
            diagnosticConnection.Drop();
            Assert.Equal(2, diagnosticConnection.Connects);

            // Disposing disconnects, and that disconnect opens no connection again.
            services[0].Dispose();
            Assert.Equal(2, diagnosticConnection.Connects);
        }
    }
}
