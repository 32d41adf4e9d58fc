/*
 * Caches announced endpoint metadata by address and answers resolve requests from that cache.
 * Online announcements add metadata to a per-address collection, created on first use. Offline
 * announcements remove the first entry whose extensions match and drop the address once its
 * collection is empty. Resolve returns a task with the first cached entry whose extensions match
 * the criteria, or default if the address is unknown, nothing matches, or the criteria's duration
 * runs out first.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Runtime.CompilerServices;
using System.ServiceModel;
using System.ServiceModel.Discovery;
using System.Threading.Tasks;
using System.Reactive.Concurrency;
using System.Reactive.Threading.Tasks;
using System.Reactive.Linq;

namespace Proxy.ResolveModule
{
    /// <summary>
    /// Implements a very simple service-side announcement endpoint that manages
    /// cached endpoint announcement data.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class AddressRepository : AnnouncementsBase<EndpointAddress>, IResolveTaskFactory
    {
        // Concrete derived announcement endpoint only reacts to announces and provides entity to discovery.
        protected override void OnOnlineAnnouncement(
            DiscoveryMessageSequence messageSequence,
            EndpointDiscoveryMetadata endpointDiscoveryMetadata)
        {

            var endpointCollection = _dictionary.GetOrAdd(endpointDiscoveryMetadata.Address, _endpointCollectionFactory) as IProducerConsumerCollection<EndpointDiscoveryMetadata>;
            endpointCollection.TryAdd(endpointDiscoveryMetadata);
        }

        protected override void OnOfflineAnnouncement(
            DiscoveryMessageSequence messageSequence,
            EndpointDiscoveryMetadata endpointDiscoveryMetadata)
        {
            if (!_dictionary.TryGetValue(endpointDiscoveryMetadata.Address, out var endpoints))
            {
                return;
            }

            var endpointCollection = endpoints as IProducerConsumerCollection<EndpointDiscoveryMetadata>;
            // Endpoints are taken up to the one that went offline, and the others are put back.
            var others = new List<EndpointDiscoveryMetadata>();
            // The matching entry ends the loop after being taken, so it is never re-added; if none
            // match, every entry is taken and later put back.
            while (endpointCollection.TryTake(out var endpoint) && !_extensionsPredicate(endpoint.Extensions, endpointDiscoveryMetadata.Extensions))
            {
                others.Add(endpoint);
            }
            others.ForEach(other => endpointCollection.TryAdd(other));
            // Removing empty collections lets Create treat the address as unknown.
            if (endpointCollection.Count == 0)
            {
                _dictionary.TryRemove(endpointDiscoveryMetadata.Address, out _);
            }
        }

        Task<EndpointDiscoveryMetadata> IResolveTaskFactory.Create(ResolveCriteria resolveCriteria)
        {

            if (!_dictionary.TryGetValue(resolveCriteria.Address, out var endpoints))
            {
                // An unknown address completes with default rather than faulting.
                return
                    Task.Factory.StartNew(() => default(EndpointDiscoveryMetadata));
            }

            // The delayed Return ends the scan after Duration. Take(1) stops at the first match,
            // and DefaultIfEmpty keeps ToTask from faulting on an empty sequence.
            return
                endpoints
                .ToObservable()
                .ObserveOn(Scheduler.NewThread)
                .TakeUntil(Observable.Return(default(EndpointDiscoveryMetadata)).Delay(resolveCriteria.Duration))
                .Where(endpoint => _extensionsPredicate(endpoint.Extensions, resolveCriteria.Extensions))
                .Take(1)
                .DefaultIfEmpty()
                .ToTask();
        }
    }
}
