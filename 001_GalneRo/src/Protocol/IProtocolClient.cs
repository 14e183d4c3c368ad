/*
 * A monitor connection; SendCommand reports success as a bool, with the reply and error text in
 * out parameters, and GetMonitorInfo copies IP, Port and ConnectionType.
 */
using System;

namespace GalneRo.Protocol
{
    public interface IProtocolClient : IDisposable
    {
        string IP { get; }

        int Port { get; }

        int ConnectionType { get; }

        void Connect();

        bool SendCommand(string command, out string response, out string error);

        void Close();
    }
}
