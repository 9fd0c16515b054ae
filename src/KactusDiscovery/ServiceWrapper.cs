using System.ServiceModel;

namespace KactusDiscovery
{
    /// <summary>
    /// Builds a WCF client channel of contract T to the app server at net.tcp://servidor:puerto/T.
    /// </summary>
    public class ServiceWrapper<T>
    {
        public T Channel { get; private set; }

        public ServiceWrapper(string servidor, string puerto)
        {
            NetTcpBinding enlace = new NetTcpBinding(SecurityMode.None);
            EndpointAddress direccion = new EndpointAddress("net.tcp://" + servidor + ":" + puerto + "/" + typeof(T).Name);
            Channel = new ChannelFactory<T>(enlace, direccion).CreateChannel();
        }
    }
}
