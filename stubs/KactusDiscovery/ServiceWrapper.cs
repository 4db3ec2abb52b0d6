// Stand-in for the maker's channel helper, which can't be had here: it creates a channel of
// contract T to the application server at net.tcp://{host}:{port}/{name of T}.
using System.ServiceModel;

namespace KactusDiscovery
{
    public class ServiceWrapper<T>
    {
        public T Channel { get; private set; }

        public ServiceWrapper(string valueA, string valueB)
        {
            ChannelFactory<T> factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None),
                new EndpointAddress("net.tcp://" + valueA + ":" + valueB + "/" + typeof(T).Name));
            OperationKnownTypes.Apply(factory.Endpoint.Contract);
            Channel = factory.CreateChannel();
        }
    }
}
