using System.ServiceModel;

namespace KactusDiscovery
{
    /// <summary>
    /// Opens a sessionful channel of contract T to the application server at
    /// net.tcp://server:port/T.
    /// </summary>
    public class ServiceWrapper<T>
    {
        public ServiceWrapper(string server, string port)
        {
            var address = new EndpointAddress(string.Format("net.tcp://{0}:{1}/{2}", server, port, typeof(T).Name));
            Channel = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None), address).CreateChannel();
        }

        /// <summary>
        /// The channel to the application server.
        /// </summary>
        public T Channel { get; private set; }
    }
}
