namespace ValreviaDiscovery
{
    using System.ServiceModel;

    /// <summary>
    /// Crea el canal WCF hacia el servidor de aplicaciones.
    /// </summary>
    /// <typeparam name="T">Contrato del servicio.</typeparam>
    public class ServiceWrapper<T>
    {
        private readonly ChannelFactory<T> factory;

        /// <summary>
        /// Prepara la conexion a net.tcp://{valueA}/{valueB}.
        /// </summary>
        /// <param name="valueA">Servidor y puerto (host:port).</param>
        /// <param name="valueB">Nombre del servicio.</param>
        public ServiceWrapper(string valueA, string valueB)
        {
            factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None), new EndpointAddress("net.tcp://" + valueA + "/" + valueB));
        }

        /// <summary>
        /// Canal nuevo hacia el servicio (tambien es un IClientChannel).
        /// </summary>
        public T Channel
        {
            get { return factory.CreateChannel(); }
        }
    } //// End of Class ServiceWrapper
} //// End of namespace ValreviaDiscovery
