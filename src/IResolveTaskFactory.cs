/*
 * Contract for asynchronously resolving criteria to one endpoint's discovery metadata.
 */
using System.ServiceModel.Discovery;
using System.Threading.Tasks;

namespace Proxy.ResolveModule
{
    public interface IResolveTaskFactory
    {
        Task<EndpointDiscoveryMetadata> Create(ResolveCriteria resolveCriteria);
    }
}
