/*
 * Tests the repository by subclassing it, which lets the tests call its protected announcement
 * handlers directly. Hello and Bye run the begin/end online or offline pair synchronously with
 * null callback and state, and Resolve goes through the IResolveTaskFactory view. Test endpoints
 * sit under a localhost base and carry a tier extension.
 */
using System.ServiceModel;
using System.ServiceModel.Discovery;
using System.Xml.Linq;
using Xunit;

namespace Proxy.ResolveModule.Tests
{
    public class AddressRepositoryTests : AddressRepository
    {
        /// <summary>
        /// With no tier, an empty tier element is still added, so every test endpoint carries
        /// exactly one extension.
        /// </summary>
        static EndpointDiscoveryMetadata Endpoint(string path, string tier = null) =>
            new EndpointDiscoveryMetadata { Address = new EndpointAddress("http://localhost/" + path), Extensions = { new XElement("tier", tier) } };

        void Hello(EndpointDiscoveryMetadata endpoint) =>
            OnEndOnlineAnnouncement(OnBeginOnlineAnnouncement(null, endpoint, null, null));

        void Bye(string path, string tier = null) =>
            OnEndOfflineAnnouncement(OnBeginOfflineAnnouncement(null, Endpoint(path, tier), null, null));

        EndpointDiscoveryMetadata Resolve(string path, string tier = null)
        {
            var criteria = new ResolveCriteria(Endpoint(path).Address);
            // Without a tier, the criteria request no extension at all.
            if (tier != null) criteria.Extensions.Add(new XElement("tier", tier));
            return ((IResolveTaskFactory)this).Create(criteria).Result;
        }

        [Fact]
        public void HelloCachesEachEndpointUnderItsAddress()
        {
            var first = Endpoint("first");
            Hello(first);
            Hello(Endpoint("second"));
            Assert.Same(first, Resolve("first"));
            Assert.Null(Resolve("never"));
        }

        [Fact]
        public void ByeDropsAnAddressOnceEachHelloIsTakenBack()
        {
            Hello(Endpoint("twice", "silver"));
            Hello(Endpoint("twice", "gold"));
            // Withdrawing an address that was never announced must not throw or disturb the other
            // entries.
            Bye("never");
            Bye("twice", "silver");
            Assert.Null(Resolve("twice", "silver"));
            Assert.NotNull(Resolve("twice", "gold"));
            Bye("twice", "gold");
            // Because no tier is requested here, a null result means no endpoint at all remains
            // under the address.
            Assert.Null(Resolve("twice"));
        }

        [Fact]
        public void ResolveTakesOnlyAnEndpointWithTheRequestedExtensions()
        {
            var gold = Endpoint("gold", "gold");
            Hello(gold);
            Assert.Same(gold, Resolve("gold", "gold"));
            Assert.Null(Resolve("gold", "silver"));
        }
    }
}
