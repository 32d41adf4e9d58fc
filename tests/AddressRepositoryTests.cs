using System;
using System.ServiceModel;
using System.ServiceModel.Discovery;
using System.Xml.Linq;
using Xunit;

namespace Proxy.ResolveModule.Tests
{
    public class AddressRepositoryTests : AddressRepository
    {
        static EndpointDiscoveryMetadata Endpoint(string path) =>
            new EndpointDiscoveryMetadata { Address = new EndpointAddress("http://localhost/" + path) };

        void Hello(EndpointDiscoveryMetadata endpoint) =>
            OnEndOnlineAnnouncement(OnBeginOnlineAnnouncement(null, endpoint, null, null));

        void Bye(string path) =>
            OnEndOfflineAnnouncement(OnBeginOfflineAnnouncement(null, Endpoint(path), null, null));

        EndpointDiscoveryMetadata Resolve(string path, string tier = null)
        {
            var criteria = new ResolveCriteria(Endpoint(path).Address);
            if (tier != null) criteria.Extensions.Add(new XElement("tier", tier));
            return ((IResolveTaskFactory)this).Create(criteria).Result;
        }

        [Fact]
        public void HelloCachesEachEndpointUnderItsAddress()
        {
            var first = Endpoint("first");
            var second = Endpoint("second");
            Hello(first);
            Hello(second);
            Assert.Same(first, Resolve("first"));
            Assert.Same(second, Resolve("second"));
            Assert.Null(Resolve("never"));
        }

        [Fact]
        public void ByeDropsAnAddressOnceEachHelloIsTakenBack()
        {
            Hello(Endpoint("twice"));
            Hello(Endpoint("twice"));
            Bye("never");
            Bye("twice");
            Assert.NotNull(Resolve("twice"));
            Bye("twice");
            Assert.Null(Resolve("twice"));
        }

        [Fact]
        public void ResolveTakesOnlyAnEndpointWithTheRequestedExtensions()
        {
            var gold = Endpoint("gold");
            gold.Extensions.Add(new XElement("tier", "gold"));
            Hello(gold);
            Assert.Same(gold, Resolve("gold", "gold"));
            Assert.ThrowsAny<Exception>(() => Resolve("gold", "silver"));
        }
    }
}
