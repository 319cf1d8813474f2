using System;
using System.ServiceModel;

namespace KactusDiscovery
{
    public class ServiceWrapper<T>
    {
        private readonly ChannelFactory<T> factory;

        public ServiceWrapper(string pStServidor, string pStServicio)
        {
            EndpointAddress address = new EndpointAddress("net.tcp://" + pStServidor + "/" + pStServicio);
            factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None), address);
        }

        public T Channel
        {
            // Every read opens a new channel, so callers should keep the one they get.
            get { return factory.CreateChannel(); }
        }
    }
}
