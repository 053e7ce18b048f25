namespace KactusDiscovery {
    using System;
    using System.ServiceModel;

    /// <summary>
    /// Builds the channel to the application server: valueA is its host and valueB its TCP port.
    /// The contract requires sessions, which net.tcp gives.
    /// </summary>
    public class ServiceWrapper<T> {
        public T Channel { get; private set; }

        public ServiceWrapper(string valueA, string valueB) {
            ChannelFactory<T> factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None),
                new EndpointAddress("net.tcp://" + valueA + ":" + valueB + "/"));
            this.Channel = factory.CreateChannel();
        }
    }
}
