using System.ServiceModel;

namespace KactusDiscovery
{
    /// <summary>
    /// Abre el canal al servidor de aplicaciones: valueA es el host o su direccion, valueB el
    /// puerto TCP. net.tcp da la sesion que pide el contrato.
    /// </summary>
    public class ServiceWrapper<T>
    {
        public T Channel { get; private set; }

        public ServiceWrapper(string valueA, string valueB)
        {
            EndpointAddress direccion = new EndpointAddress("net.tcp://" + valueA + ":" + valueB + "/" + typeof(T).Name);
            Channel = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None), direccion).CreateChannel();
        }
    }
}
