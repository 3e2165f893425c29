using System.ServiceModel;

namespace KactusDiscovery
{
    /// <summary>
    /// Opens the way to the application server at host and TCP port, with the endpoint named
    /// after the contract T. Retries and teardown are left to the caller.
    /// </summary>
    public class ServiceWrapper<T>
    {
        public ServiceWrapper(string host, string port)
        {
            ChannelFactory<T> factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None),
                new EndpointAddress("net.tcp://" + host + ":" + port + "/" + typeof(T).Name));
            Channel = factory.CreateChannel();
        }

        public T Channel { get; private set; }
    }
}
