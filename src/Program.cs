/*
 * Builds an AddressRepository through a MEF container over this assembly and hosts it on an
 * unsecured WS-HTTP announcement endpoint. It then runs a console loop that resolves each typed
 * address and prints the resolved endpoint or "not found".
 */
using System;
using System.ComponentModel.Composition.Hosting;
using System.ServiceModel;
using System.ServiceModel.Discovery;

namespace Proxy.ResolveModule
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var addressRepository = new CompositionContainer(new AssemblyCatalog(typeof(Program).Assembly))
                .GetExportedValue<AddressRepository>();
            var host = new ServiceHost(addressRepository);
            host.AddServiceEndpoint(new AnnouncementEndpoint(new WSHttpBinding(SecurityMode.None),
                new EndpointAddress(args.Length > 0 ? args[0] : "http://localhost:9021/Announcement")));
            host.Open();
            Console.WriteLine("Listening on " + host.Description.Endpoints[0].Address);

            string line;
            // The loop ends on an empty line, or at end of input, where ReadLine returns null.
            while (!string.IsNullOrEmpty(line = Console.ReadLine()))
            {
                // Result blocks until the task finishes, so each lookup completes before the next
                // line is read.
                var endpoint = ((IResolveTaskFactory)addressRepository)
                    .Create(new ResolveCriteria(new EndpointAddress(line))).Result;
                Console.WriteLine(endpoint == null ? "not found" : endpoint.Address.ToString());
            }
            host.Close();
        }
    }
}
