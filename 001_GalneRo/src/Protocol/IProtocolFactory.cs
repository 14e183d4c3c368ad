namespace GalneRo.Protocol
{
    /// <summary>
    /// connType is passed through unchanged and comes back as the client's ConnectionType.
    /// </summary>
    public interface IProtocolFactory
    {
        /// <summary>
        /// Creates a protocol client that is used to create a connection and send command to the monitor.
        /// </summary>
        /// <param name="ip">ipaddress of the monitor.</param>
        /// <param name="port">port to connect the monitor.</param>
        /// <param name="connType">The type of connection to use.</param>
        IProtocolClient CreateProtocolClient(string ip, int port, int connType);
    }
}
