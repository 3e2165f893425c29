using System.ServiceModel;

namespace KactusDiscovery
{
    /// <summary>
    /// Opens the way to the application server: valueA is its host and valueB its TCP port, and
    /// the endpoint is named after the contract T. Retries and teardown are left to the caller.
    /// </summary>
    public class ServiceWrapper<T>
    {
        public ServiceWrapper(string valueA, string valueB)
        {
            ChannelFactory<T> factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None),
                new EndpointAddress("net.tcp://" + valueA + ":" + valueB + "/" + typeof(T).Name));
            Channel = factory.CreateChannel();
        }

        public T Channel { get; private set; }
    }
}
