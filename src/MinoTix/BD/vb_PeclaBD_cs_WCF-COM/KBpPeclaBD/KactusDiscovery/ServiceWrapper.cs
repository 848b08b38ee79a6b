namespace KactusDiscovery
{
    /// <summary>
    /// Canal WCF (net.tcp) hacia el servicio del servidor de aplicaciones (host:puerto)
    /// </summary>
    public class ServiceWrapper<T>
    {
        public T Channel { get; private set; }

        public ServiceWrapper(string servidor, string servicio)
        {
            // Default NetTcpBinding settings, so the host must expose a matching binding.
            System.ServiceModel.NetTcpBinding binding = new System.ServiceModel.NetTcpBinding();
            System.ServiceModel.EndpointAddress address = new System.ServiceModel.EndpointAddress("net.tcp://" + servidor + "/" + servicio);
            Channel = new System.ServiceModel.ChannelFactory<T>(binding, address).CreateChannel();
        }
    }
}
