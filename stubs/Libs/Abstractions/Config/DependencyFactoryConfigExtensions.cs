// Stand-in for the maker's configuration library: settings classes bound from IConfiguration.
using Braroro.Elvovia.Libs.DependencyInjection;
using Microsoft.Extensions.Configuration;

namespace Braroro.Elvovia.TC.Libs.Abstractions.Config
{
    public static class DependencyFactoryConfigExtensions
    {
        /// <summary>
        /// Binds a TConfig from the configuration section named like the class and registers it
        /// as the instance for TInterface.
        /// </summary>
        public static void RegisterConfig<TInterface, TConfig>(this IDependencyFactory factory) where TConfig : TInterface, new()
        {
            var config = factory.Resolve<IConfiguration>().GetSection(typeof(TConfig).Name).Get<TConfig>() ?? new TConfig();
            factory.RegisterInstance<TInterface>(config);
        }
    }
}
