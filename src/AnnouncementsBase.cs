/*
 * Base for a discovery announcement service keyed by TKey. The constructor routes the service's
 * online and offline announcement events to two abstract hooks, which subclasses implement against
 * a shared concurrent map from key to endpoint collection. Helper fields supply a new collection
 * per key and test endpoint extensions against requested ones.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel.Discovery;
using System.Xml.Linq;

namespace Proxy.ResolveModule
{
    public abstract class AnnouncementsBase<TKey> : AnnouncementService
    {
        protected readonly ConcurrentDictionary<TKey, IEnumerable<EndpointDiscoveryMetadata>> _dictionary =
            new ConcurrentDictionary<TKey, IEnumerable<EndpointDiscoveryMetadata>>();

        /// <summary>
        /// Each call yields a new, empty ConcurrentBag, and the key argument is ignored.
        /// </summary>
        protected readonly Func<TKey, IEnumerable<EndpointDiscoveryMetadata>> _endpointCollectionFactory =
            key => new ConcurrentBag<EndpointDiscoveryMetadata>();

        // An endpoint passes when it carries every extension that the request asks for.
        protected readonly Func<IEnumerable<XElement>, IEnumerable<XElement>, bool> _extensionsPredicate =
            (endpointExtensions, requestedExtensions) =>
                requestedExtensions.All(requested => endpointExtensions.Any(extension => XNode.DeepEquals(extension, requested)));

        protected AnnouncementsBase()
        {
            // Only the message sequence and the metadata from the event arguments reach the hooks;
            // the sender is dropped.
            OnlineAnnouncementReceived += (sender, e) => OnOnlineAnnouncement(e.MessageSequence, e.EndpointDiscoveryMetadata);
            OfflineAnnouncementReceived += (sender, e) => OnOfflineAnnouncement(e.MessageSequence, e.EndpointDiscoveryMetadata);
        }

        protected abstract void OnOnlineAnnouncement(DiscoveryMessageSequence messageSequence, EndpointDiscoveryMetadata endpointDiscoveryMetadata);

        protected abstract void OnOfflineAnnouncement(DiscoveryMessageSequence messageSequence, EndpointDiscoveryMetadata endpointDiscoveryMetadata);
    }
}
