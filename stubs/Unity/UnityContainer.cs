// Stand-in for Unity 4 (namespaces Microsoft.Practices.Unity and Microsoft.Practices.ObjectBuilder2),
// which no registry here serves: only the members the filter-wheel plugin calls, written from its
// calls. The container holds registered instances and hands them out by type.
using System;
using System.Collections.Generic;

namespace Microsoft.Practices.Unity
{
    public interface IUnityContainer
    {
        IUnityContainer RegisterInstance(Type type, object instance);
        object Resolve(Type type);
    }

    /// <summary>
    /// Keeps one instance per registered type; a later registration of a type replaces the earlier.
    /// </summary>
    public class UnityContainer : IUnityContainer
    {
        private readonly Dictionary<Type, object> _instances = new Dictionary<Type, object>();

        public IUnityContainer RegisterInstance(Type type, object instance)
        {
            lock (_instances)
            {
                _instances[type] = instance;
            }
            return this;
        }

        public object Resolve(Type type)
        {
            lock (_instances)
            {
                if (_instances.TryGetValue(type, out var instance))
                {
                    return instance;
                }
            }
            throw new InvalidOperationException($"No instance of {type} is registered.");
        }
    }

    public static class UnityContainerExtensions
    {
        /// <summary>
        /// Registers the instance under its static type.
        /// </summary>
        public static IUnityContainer RegisterInstance<TInterface>(this IUnityContainer container, TInterface instance)
        {
            return container.RegisterInstance(typeof(TInterface), instance);
        }
    }
}

namespace Microsoft.Practices.ObjectBuilder2
{
    public static class EnumerableExtensions
    {
        public static void ForEach<TItem>(this IEnumerable<TItem> sequence, Action<TItem> action)
        {
            foreach (var item in sequence)
            {
                action(item);
            }
        }
    }
}
