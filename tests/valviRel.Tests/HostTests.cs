using System;
using valviRel.Host;
using Unity;
using Unity.Lifetime;
using Xunit;

namespace valviRel.Tests
{
    public class HostTests
    {
        public interface IFirst { }
        public interface ISecond { }
        public interface IThird { }
        public class Joined : IFirst, ISecond, IThird { }

        [Fact]
        public void OneServiceRegisteredUnderSeveralInterfacesIsOneInstanceOnceTheMapperIsDisposed()
        {
            var container = new UnityContainer();
            using (var mapper = new UnityContainerInterfaceMapper())
            {
                container.RegisterTypeWithMany<IFirst, ISecond, IThird, Joined>(new ContainerControlledLifetimeManager(), mutableInterfaceMapper: mapper);
                // The later interfaces are bound only when the mapper is disposed.
                Assert.False(container.IsRegistered<ISecond>());
            }

            var first = container.Resolve<IFirst>();
            Assert.Same(first, container.Resolve<ISecond>());
            Assert.Same(first, container.Resolve<IThird>());
        }
    }
}
