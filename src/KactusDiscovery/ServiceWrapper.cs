namespace KactusDiscovery {
    using System;
    using System.ServiceModel;

    /// <summary>
    /// Builds the channel to the application server at host and TCP port.
    /// The contract requires sessions, which net.tcp gives.
    /// </summary>
    public class ServiceWrapper<T> {
        public T Channel { get; private set; }

        public ServiceWrapper(string host, string port) {
            ChannelFactory<T> factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None),
                new EndpointAddress("net.tcp://" + host + ":" + port + "/"));
            this.Channel = factory.CreateChannel();
        }
    }
}
