// Stand-in application server: the real one can't be had here. Hosts KNmInsisWCF on
// net.tcp://localhost:PORT/KNmInsisWCF until it is stopped.
namespace AppServer
{
    using System;
    using System.ServiceModel;
    using System.Threading;
    using KNmInsisBD.ServiceReference;

    /// <summary>
    /// Arranque del servidor de aplicaciones de prueba.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Abre el servicio en el puerto dado (el mismo arranque que usan las pruebas).
        /// </summary>
        public static ServiceHost Start(int port)
        {
            ServiceHost host = new ServiceHost(typeof(KNmInsisWCF), new Uri("net.tcp://localhost:" + port + "/KNmInsisWCF"));
            host.AddServiceEndpoint(typeof(IKNmInsisWCF), new NetTcpBinding(SecurityMode.None), "");
            host.Open();
            return host;
        }

        public static void Main(string[] args)
        {
            Console.WriteLine("KNmInsisWCF en " + Start(int.Parse(args[0])).BaseAddresses[0]);
            Thread.Sleep(Timeout.Infinite);
        }
    } //// End of Class Program
} //// End of namespace AppServer
