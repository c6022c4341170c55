// The start: a self-host standing in for IIS, serving WebAPIInvoker over SOAP (BasicHttpBinding).
using System;
using System.ServiceModel;

namespace dk.talrenix.NS.WebAPI.WebAPIInvoker
{
    public class Program
    {
        public static void Main(string[] args)
        {
            // The first command-line argument, when given, replaces the default base address.
            string address = args.Length > 0 ? args[0] : "http://localhost:8080/WebAPIInvoker";
            ServiceHost host = new ServiceHost(typeof(WebAPIInvoker), new Uri(address));
            // The empty relative address puts the endpoint at the base address itself.
            host.AddServiceEndpoint(typeof(IWebAPIInvoker), new BasicHttpBinding(), "");
            host.Open();
            Console.WriteLine("WebAPIInvoker listens on " + address + "; press Enter to stop.");
            // Main blocks here while the host serves calls; pressing Enter closes it.
            Console.ReadLine();
            host.Close();
        }
    }
}
