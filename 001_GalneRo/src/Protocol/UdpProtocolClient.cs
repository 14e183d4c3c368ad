/*
 * Sends each command to the monitor as one UDP datagram and takes the next datagram received as
 * the whole reply. The reply must end in a "crc:" field with a decimal checksum and two trailing
 * characters; the checksum is recomputed over the text before that field, and only the text before
 * it is handed back. Connection and reply failures are logged, returned as an error text and
 * reported as false instead of thrown.
 */
using Serilog;
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace GalneRo.Protocol
{
    public class UdpProtocolClient : BaseProtocolClient
    {
        /// <summary>
        /// Target of every send; Receive overwrites it with the address the reply came from.
        /// </summary>
        private IPEndPoint endpoint;
        private UdpClient client;
        /// <summary>
        /// Stays false when the constructor's setup fails; SendCommand then returns false with the
        /// stored lastError and sends nothing.
        /// </summary>
        private bool isInitialized;

        private string lastError;

        private IPAddress ipAddr;
        private int port;

        /// <summary>
        /// Constructor that initialize a protocol for the UDP connection.
        /// </summary>
        /// <param name="ip">The Valrato instrument IP.</param>
        /// <param name="port">The Valrato instrument port.</param>
        public UdpProtocolClient(IPAddress ip, int port)
        {
            
            try
            {
                this.port = port;
                this.ipAddr = ip;

                endpoint = new IPEndPoint(this.ipAddr, Port);
                client = new UdpClient();
                // Receive blocks for at most 5000 ms; a timeout raises SocketException, which
                // SendCommand reports as false.
                client.Client.ReceiveTimeout = 5000;    //timeout of 5seconds
                client.Client.SendTimeout = 5000;       //timeout of 5seconds
                // Connect is called at once, so a new client is ready to send; a failure here is
                // recorded in lastError instead of thrown.
                Connect();
            }
            catch (SocketException sockEx)
            {
                Log.Error(sockEx, $"Unable to connecto to Valrato (IP: {this.ipAddr}, Port: {Port}).");
                lastError = sockEx.Message;
            }
            catch (InvalidOperationException opEx)
            {
                Log.Error(opEx, $"The connection to Caliso (IP: {this.ipAddr}, Port: {Port}) is invalid.");
                isInitialized = false;
                lastError = opEx.Message;
            }
        }

        public override string IP => this.ipAddr.ToString();

        public override int Port => this.port;

        public override int ConnectionType => 1;

        public override void Connect()
        {
            // For UDP this sets the default remote endpoint without a handshake, which lets Send
            // be called without an address.
            client.Connect(endpoint);
            isInitialized = true;
        }

        /// <summary>
        /// Sends a command to the Valrato instrument and read the response.
        /// </summary>
        /// <param name="command">The command to send.</param>
        /// <param name="response">The response received from the instrument.</param>
        /// <returns>The command was successfully sent and a response received.</returns>
        public override bool SendCommand(string command, out string response, out string error)
        {
            response = null;
            error = null;

            if (!isInitialized)
            {
                error = lastError;
                return false;
            }

            try
            {

                // ASCII turns any character outside 0-127 into '?' before sending.
                var buffer = System.Text.Encoding.ASCII.GetBytes(command);
                // A partial send is reported as a failure without waiting for a reply.
                if (client.Send(buffer, buffer.Length) == buffer.Length)
                {
                    var rxBuff = client.Receive(ref endpoint);

                    response = System.Text.Encoding.ASCII.GetString(rxBuff, 0, rxBuff.Length);
                    // Same "crc:<decimal>" plus two trailing characters layout as TCP; a missing
                    // marker or a bad value throws an exception that is caught below and reported
                    // as false.
                    int crcIdx = response.IndexOf("crc:");

                    // For example "AB;crc:513\r\n" has length 12 and the marker at 3, so
                    // receivedStr is "AB;" and the value read is Substring(7, 3), which is "513".
                    string receivedStr = response.Substring(0, crcIdx);
                    ushort receivedCrc = Convert.ToUInt16(response.Substring(crcIdx + 4, response.Length - (crcIdx + 6)));

                    var crc = CalculateCRC(receivedStr);

                    if (crc != receivedCrc)
                    {
                        error = $"Calculated CRC ({crc}) does not match the one in response ({receivedCrc}).";
                        Log.Error(error);
                        return false;
                    }

                    // Only the checked text before the marker is passed on to the parsers.
                    response = receivedStr;
                }
                else
                {
                    error = "Not all information have been sent.";
                    Log.Error(error);
                    return false;
                }

                return true;
            }

            catch (SocketException sockEx)
            {
                error = sockEx.Message;
                Log.Error(sockEx, $"An socket error occured while communicating with Calisot (IP: {this.ipAddr}, Port: {this.Port}).");
            }
            catch (DecoderFallbackException decEx)
            {
                error = decEx.Message;
                Log.Error(decEx, $"An decoding error occured while parsing the reply from Valrato (IP: {this.ipAddr}, Port: {this.Port}).");
            }
            catch (EncoderFallbackException encEx)
            {
                error = encEx.Message;
                Log.Error(encEx, $"An encoding error occurred while encoding the request for Valrato (IP: {this.ipAddr}, Port: {this.Port}).");
            }
            catch (InvalidOperationException opEx)
            {
                error = opEx.Message;
                Log.Error(opEx, $"The connection to Caliso (IP: {this.ipAddr}, Port: {this.Port}) is invalid.");
            }
            catch (IOException ioEx)
            {
                error = ioEx.Message;
                Log.Error(ioEx, $"A IO error occurred on the communication stream with Valrato (IP: {this.ipAddr}, Port: {this.Port}).");
            }
            catch (Exception crcEx) when (crcEx is ArgumentOutOfRangeException || crcEx is FormatException || crcEx is OverflowException)
            {
                error = crcEx.Message;
                Log.Error(crcEx, $"The reply from Valrato (IP: {this.ipAddr}, Port: {this.Port}) has no valid crc: {response}");
            }
            // Every caught exception lands here, so the caller never gets a partial reply with a
            // false result.
            response = null;
            return false;
        }

        /// <summary>
        /// Closing the UdpClient releases its socket; the instance is not reconnected afterwards.
        /// </summary>
        public override void Close()
        {
            if (client != null)
            {
                client.Close();
            }
        }
    }
}
