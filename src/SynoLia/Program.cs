/*
 * Hosts Service1 under WCF's web host at the baseAddress app setting; a missing setting makes new
 * Uri throw.
 */
using System;
using System.Configuration;
using System.ServiceModel.Web;
using System.Threading;

namespace SynoLia
{
    /// <summary>
    /// Self-hosted start of the service, in place of IIS and Service1.svc.
    /// </summary>
    public class Program
    {
        public static WebServiceHost Start()
        {
            WebServiceHost host = new WebServiceHost(typeof(Service1), new Uri(ConfigurationManager.AppSettings["baseAddress"]));
            host.Open();
            return host;
        }

        public static void Main(string[] args)
        {
            Start();
            Console.WriteLine("SynoLia is listening on " + ConfigurationManager.AppSettings["baseAddress"]);
            // Main blocks here forever, which keeps the process and the open host alive; nothing
            // closes the host.
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
