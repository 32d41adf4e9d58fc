using System.ServiceModel.Discovery;
using System.Threading.Tasks;

namespace Proxy.ResolveModule
{
    /// <summary>
    /// Creates a task that resolves an endpoint for the given resolve criteria.
    /// </summary>
    public interface IResolveTaskFactory
    {
        Task<EndpointDiscoveryMetadata> Create(ResolveCriteria resolveCriteria);
    }
}
