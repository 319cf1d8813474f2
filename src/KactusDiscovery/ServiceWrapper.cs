using System;
using System.ServiceModel;

namespace KactusDiscovery
{
    public class ServiceWrapper<T>
    {
        private readonly ChannelFactory<T> factory;

        public ServiceWrapper(string valueA, string valueB)
        {
            EndpointAddress address = new EndpointAddress("net.tcp://" + valueA + "/" + valueB);
            factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None), address);
        }

        public T Channel
        {
            get { return factory.CreateChannel(); }
        }
    }
}
