// Stand-in for the maker's microservice chassis: settings, the shared clients and a generic
// host for the registered services.
using System;
using System.Linq;
using System.Threading.Tasks;
using Braroro.Elvovia.Libs.DependencyInjection;
using Braroro.Elvovia.TC.Libs.Abstractions.Logging;
using Braroro.Elvovia.TC.Libs.Abstractions.ServiceHosting;
using Braroro.Elvovia.TC.Libs.Abstractions.TcpClient;
using Braroro.Elvovia.TC.Libs.Messaging;
using Braroro.Elvovia.TC.Libs.StatusMap;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;

namespace Braroro.Elvovia.TC.Libs.MicroserviceChassis
{
    public static class ServiceProgram
    {
        /// <summary>
        /// Reads appsettings.json from the application folder and the command line (so
        /// --Section:Key=value overrides a setting), registers them with the TCP client, broker
        /// and status map (read once and shared by the services), and runs every registered
        /// service until Ctrl+C.
        /// </summary>
        public static async Task Main(IDependencyFactory factory, string[] args)
        {
            var configuration = new ConfigurationBuilder()
                .SetBasePath(AppContext.BaseDirectory)
                .AddJsonFile("appsettings.json", optional: true)
                .AddCommandLine(args)
                .Build();

            factory.RegisterInstance<IConfiguration>(configuration);
            factory.RegisterType<ITcpClient, SocketTcpClient>();
            factory.RegisterType<IMessageBroker, FolderMessageBroker>();
            factory.RegisterInstance<IStatusMap>(new JsonStatusMap(configuration));
            factory.Initialize();

            var services = factory.ResolveAll<HostedServiceBase>().ToList();
            Logger.Info($"Hosting {string.Join(", ", services.Select(s => s.GetType().Name))}");

            using (var host = new HostBuilder()
                .ConfigureServices(collection => services.ForEach(service => collection.AddSingleton<IHostedService>(service)))
                .UseConsoleLifetime()
                .Build())
            {
                await host.RunAsync();
            }

            services.ForEach(service => service.Dispose());
        }
    }
}
