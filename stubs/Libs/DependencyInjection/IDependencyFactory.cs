// Stand-in for the maker's dependency injection library: the container contract.
using System.Collections.Generic;

namespace Braroro.Elvovia.Libs.DependencyInjection
{
    /// <summary>
    /// Registers types and instances and builds objects from them.
    /// </summary>
    public interface IDependencyFactory
    {
        void Initialize();
        void RegisterType<TFrom, TTo>() where TTo : TFrom;
        void RegisterInstance<T>(T instance);
        T Resolve<T>();
        IEnumerable<T> ResolveAll<T>();
    }
}
