/*
 * Lets one concrete type be registered under two to four interfaces in a Unity container. The
 * first interface is registered at once with the given lifetime manager, while registering the
 * others is queued as an action that resolves the first interface and stores the result as an
 * instance. Those actions run only when the UnityContainerInterfaceMapper is disposed, so it has
 * to be disposed after every registration that resolving TType depends on.
 */
namespace valviRel.Host
{
    using System;
    using System.Collections.Generic;

    using Unity;
    using Unity.Injection;
    using Unity.Lifetime;
    using Unity.Resolution;

    /// <summary>
    /// Extension entry points that register one implementation under two to four interfaces,
    /// deferring the extra interfaces until the mapper is disposed. Each returns the container, so
    /// registrations chain.
    /// </summary>
    public static class UnityContainerInterfaceMapperExtensions
    {
        /// <summary>
        /// Only forwards to the mapper; TI2 is not available from the container until the mapper is
        /// disposed.
        /// </summary>
        public static IUnityContainer RegisterTypeWithMany<TI1, TI2, TType>(this IUnityContainer container, ITypeLifetimeManager lifetimeManager, UnityContainerInterfaceMapper mutableInterfaceMapper)
            where TType: class, TI1, TI2
        {
            mutableInterfaceMapper.BindRegisterOnDispose<TI1, TI2, TType>(container, lifetimeManager);
            return container;
        }

        public static IUnityContainer RegisterTypeWithMany<TI1, TI2, TI3, TType>(this IUnityContainer container, ITypeLifetimeManager lifetimeManager, UnityContainerInterfaceMapper mutableInterfaceMapper)
            where TType: class, TI1, TI2, TI3
        {
            mutableInterfaceMapper.BindRegisterOnDispose<TI1, TI2, TI3, TType>(container, lifetimeManager);
            return container;
        }

        public static IUnityContainer RegisterTypeWithMany<TI1, TI2, TI3, TI4, TType>(this IUnityContainer container, ITypeLifetimeManager lifetimeManager, UnityContainerInterfaceMapper mutableInterfaceMapper)
            where TType: class, TI1, TI2, TI3, TI4
        {
            mutableInterfaceMapper.BindRegisterOnDispose<TI1, TI2, TI3, TI4, TType>(container, lifetimeManager);
            return container;
        }
    }

    /// <summary>
    /// Holds the deferred instance registrations made by the BindRegisterOnDispose overloads until
    /// Dispose runs them.
    /// </summary>
    public class UnityContainerInterfaceMapper : IDisposable
    {
        /// <summary>
        /// One action per BindRegisterOnDispose call, run in the order added.
        /// </summary>
        private readonly List<Action> _disposeActions = new List<Action>();

        public void BindRegisterOnDispose<TI1, TI2, TType>(IUnityContainer container, ITypeLifetimeManager lifetimeManager)
            where TType: class, TI1, TI2
        {
            container.RegisterType<TI1, TType>(lifetimeManager);
            // The cast to TType checks that the resolved object is TType before it is stored as
            // the TI2 instance.
            _disposeActions.Add(() => container.RegisterInstance<TI2>((TType)container.Resolve<TI1>()));
        }

        public void BindRegisterOnDispose<TI1, TI2, TI3, TType>(IUnityContainer container, ITypeLifetimeManager lifetimeManager)
            where TType: class, TI1, TI2, TI3
        {
            container.RegisterType<TI1, TType>(lifetimeManager);
            _disposeActions.Add(() => {
                // Each line resolves TI1 on its own, so TI2 and TI3 get the same object only when
                // the lifetime manager returns one instance on every Resolve.
                container.RegisterInstance<TI2>((TType)container.Resolve<TI1>());
                container.RegisterInstance<TI3>((TType)container.Resolve<TI1>());
            });
        }

        public void BindRegisterOnDispose<TI1, TI2, TI3, TI4, TType>(IUnityContainer container, ITypeLifetimeManager lifetimeManager)
            where TType: class, TI1, TI2, TI3, TI4
        {
            container.RegisterType<TI1, TType>(lifetimeManager);
            _disposeActions.Add(() =>
                                {
                                    container.RegisterInstance<TI2>((TType)container.Resolve<TI1>());
                                    container.RegisterInstance<TI3>((TType)container.Resolve<TI1>());
                                    container.RegisterInstance<TI4>((TType)container.Resolve<TI1>());
                                });
        }

        public void Dispose()
        {
            // Resolving here creates the TI1 object if the lifetime manager holds none yet; an
            // exception stops the remaining actions and skips the Clear.
            _disposeActions.ForEach(x => x.Invoke());
            // Clearing makes a second Dispose do nothing.
            _disposeActions.Clear();
        }
    }
}
