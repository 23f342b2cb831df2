// Stand-in for the back-end application server, which is not part of this project: hosts
// AppServerService at net.tcp://localhost:{port}/IKNmViaNiWCF until the process is killed.
using System;
using System.ServiceModel;
using System.Threading;
using KNmViaNiBD.ServiceReference;

namespace AppServer
{
    public static class Program
    {
        public static ServiceHost Open(int port)
        {
            ServiceHost host = new ServiceHost(typeof(AppServerService));
            host.AddServiceEndpoint(typeof(IKNmViaNiWCF), new NetTcpBinding(SecurityMode.None),
                "net.tcp://localhost:" + port + "/" + typeof(IKNmViaNiWCF).Name);
            host.Open();
            return host;
        }

        public static void Main(string[] args)
        {
            ServiceHost host = Open(args.Length > 0 ? int.Parse(args[0]) : 8090);
            Console.WriteLine("Listening on " + host.Description.Endpoints[0].Address);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
