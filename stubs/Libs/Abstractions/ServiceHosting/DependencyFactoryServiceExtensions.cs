// Stand-in for the maker's service hosting library: services registered for the chassis.
using Braroro.Elvovia.Libs.DependencyInjection;

namespace Braroro.Elvovia.TC.Libs.Abstractions.ServiceHosting
{
    public static class DependencyFactoryServiceExtensions
    {
        /// <summary>
        /// Registers TService as one of the hosted services the chassis builds and runs.
        /// </summary>
        public static void RegisterService<TService>(this IDependencyFactory factory) where TService : HostedServiceBase
        {
            factory.RegisterType<HostedServiceBase, TService>();
        }
    }
}
