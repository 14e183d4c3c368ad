/*
 * Chooses the transport for a monitor: connection type 0 builds a TCP client, 1 a UDP client, and
 * any other value throws NotSupportedException. IPAddress.Parse throws FormatException on text
 * that is not an IP address.
 */
using System;

namespace GalneRo.Protocol
{
    public class ProtocolFactory : IProtocolFactory
    {
        public IProtocolClient CreateProtocolClient(string ip, int port, int connType)
        {
            IProtocolClient client;

            if (connType == 0)
            {
                client = new TcpProtocolClient(System.Net.IPAddress.Parse(ip), port);
            }
            else if (connType == 1)
            {
                client = new UdpProtocolClient(System.Net.IPAddress.Parse(ip), port);
            }
            else
            {
                throw new NotSupportedException(System.String.Format("The connection type {0} is not supported.", connType));
            }

            return client;
        }
    }
}
