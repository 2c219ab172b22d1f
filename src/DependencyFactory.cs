/*
 * Sets up the adapter's dependency registrations by overriding the base factory's OnInitialize
 * hook. It binds five configuration interfaces to concrete config classes and four repository
 * interfaces to their implementations, and it registers four task classes as services.
 */
#region Usings

#region Elvovia

using Braroro.Elvovia.Libs.DependencyInjection;
using Braroro.Elvovia.TC.Omnia.FluxAdapter.Abstractions.Data;
using Braroro.Elvovia.TC.Omnia.FluxAdapter.Config;
using Braroro.Elvovia.TC.Omnia.FluxAdapter.Data;
using Braroro.Elvovia.TC.Omnia.FluxAdapter.Tasks;
using Braroro.Elvovia.TC.Libs.Abstractions.Config;
using Braroro.Elvovia.TC.Libs.Abstractions.ServiceHosting;

#endregion

#endregion

namespace Braroro.Elvovia.TC.Omnia.FluxAdapter
{
    public sealed class DependencyFactory : DependencyFactoryBase<DependencyFactory>
    {
        #region Base-Class Overrides

        protected override void OnInitialize()
        {
            this.RegisterConfig<IFluxAdapterConfig, FluxAdapterConfig>();
            this.RegisterConfig<ITaskDiagnosticConfig, TaskDiagnosticConfig>();
            this.RegisterConfig<ITaskArchiveConfig, TaskArchiveConfig>();
            this.RegisterConfig<ITaskLiveTrafficConfig, TaskLiveTrafficConfig>();
            this.RegisterConfig<ITaskRecoverConfig, TaskRecoverConfig>();

            // The repositories go through the inherited RegisterType, while the configs and the
            // services use the RegisterConfig and RegisterService helpers.
            RegisterType<IAssetDbRepository, AssetDbRepository>();
            RegisterType<IRequestHistoryDataDbRepository, RequestHistoryDataDbRepository>();
            RegisterType<IAlarmDbRepository, AlarmDbRepository>();
            RegisterType<IStatusDbRepository, StatusDbRepository>();

            // The tasks are registered by concrete type alone, with no interface, unlike the
            // configs and repositories above.
            this.RegisterService<TaskDiagnostic>();
            this.RegisterService<TaskArchive>();
            this.RegisterService<TaskLiveTraffic>();
            this.RegisterService<TaskRecover>();
        }

        #endregion
    }
}
