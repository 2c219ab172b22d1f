// Stand-in for the maker's dependency injection library: a small reflection container.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Braroro.Elvovia.Libs.DependencyInjection
{
    /// <summary>
    /// A registered instance is given to every resolve; a registered type is built anew on every
    /// resolve, as is an unregistered concrete class. Objects are built through the public
    /// constructor with the most parameters, each parameter resolved in turn.
    /// </summary>
    public abstract class DependencyFactoryBase<TSelf> : IDependencyFactory where TSelf : DependencyFactoryBase<TSelf>, new()
    {
        private readonly Dictionary<Type, object> instances = new Dictionary<Type, object>();
        private readonly Dictionary<Type, List<Type>> types = new Dictionary<Type, List<Type>>();
        private bool initialized;

        public static TSelf Instance { get; } = new TSelf();

        /// <summary>
        /// Runs OnInitialize once, however often it is called.
        /// </summary>
        public void Initialize()
        {
            if (initialized)
            {
                return;
            }

            initialized = true;
            OnInitialize();
        }

        protected abstract void OnInitialize();

        public void RegisterType<TFrom, TTo>() where TTo : TFrom
        {
            if (!types.TryGetValue(typeof(TFrom), out var list))
            {
                types[typeof(TFrom)] = list = new List<Type>();
            }

            list.Add(typeof(TTo));
        }

        public void RegisterInstance<T>(T instance)
        {
            instances[typeof(T)] = instance;
        }

        public T Resolve<T>()
        {
            return (T)Resolve(typeof(T));
        }

        /// <summary>
        /// Builds every type registered for T, in the order of registration.
        /// </summary>
        public IEnumerable<T> ResolveAll<T>()
        {
            return types.TryGetValue(typeof(T), out var list) ? list.Select(type => (T)Build(type)).ToList() : new List<T>();
        }

        private object Resolve(Type type)
        {
            if (instances.TryGetValue(type, out var instance))
            {
                return instance;
            }

            return Build(types.TryGetValue(type, out var list) ? list[^1] : type);
        }

        private object Build(Type type)
        {
            var constructor = type.GetConstructors().OrderByDescending(c => c.GetParameters().Length).FirstOrDefault()
                ?? throw new InvalidOperationException($"Nothing is registered for {type.FullName}");

            return constructor.Invoke(constructor.GetParameters().Select(p => Resolve(p.ParameterType)).ToArray());
        }
    }
}
