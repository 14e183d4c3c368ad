using Serilog;
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace GalneRo.Protocol
{
    /// <summary>
    /// Connects in the constructor; if that fails the instance still exists, but every SendCommand
    /// returns false carrying the stored error.
    /// </summary>
    public class TcpProtocolClient : BaseProtocolClient
    {
        private TcpClient client;
        private NetworkStream stream;
        private bool isInitialized;

        private string lastError;

        IPEndPoint endPoint;
        private IPAddress ipAddr;
        private int port;

        /// <summary>
        /// Constructor that initialize a protocol for the TCP/IP connection.
        /// </summary>
        /// <param name="ip">The Valrato instrument IP</param>
        /// <param name="port">The Valrato instrument pot</param>
        public TcpProtocolClient(IPAddress ip, int port)
        {
            try
            {
                this.port = port;
                this.ipAddr = ip;

                endPoint = new IPEndPoint(this.ipAddr, Port);
                client = new TcpClient();
                
                // With these timeouts a silent device makes Read throw IOException after 5
                // seconds, and that is logged and reported as false.
                client.SendTimeout = 5000;    //timeout of 5seconds
                client.ReceiveTimeout = 5000; //timeout of 5seconds

                // Connect errors other than SocketException and InvalidOperationException
                // propagate out of the constructor.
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

        public override int ConnectionType => 0;

        public override void Connect()
        {
            client.Connect(endPoint);
            stream = client.GetStream();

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
                
                var buffer = System.Text.Encoding.ASCII.GetBytes(command);
                stream.Write(buffer, 0, buffer.Length);

                if (stream.CanRead)
                {
                    byte[] localBuff = new byte[1024];
                    int count = 0;
                    // Reads until the reply's closing "\r\n" is in and no bytes are waiting, so a
                    // reply split over packets that arrive late is read whole; a closed connection
                    // ends the loop.
                    do
                    {
                        
                        count = stream.Read(localBuff, 0, localBuff.Length);
                        response += System.Text.Encoding.ASCII.GetString(localBuff, 0, count);
                    } while (count > 0 && (stream.DataAvailable || !response.EndsWith("\r\n")));
                }
                // Replies end in "crc:<decimal>" plus two trailing characters (length - (idx +
                // 6)); for "OK;crc:1234\r\n", idx is 3 and the digits are taken from 7 to 10.
                int crcIdx = response.IndexOf("crc:");

                // A missing marker gives -1, so Substring throws ArgumentOutOfRangeException; that
                // is caught below and reported as false.
                string receivedStr = response.Substring(0, crcIdx);
                // A value that is not a number or is above 65535 throws FormatException or
                // OverflowException, which are reported the same way.
                ushort receivedCrc = Convert.ToUInt16(response.Substring(crcIdx + 4, response.Length - (crcIdx + 6)));

                var crc = CalculateCRC(receivedStr);

                if (crc != receivedCrc)
                {
                    error = $"Calculated CRC ({crc}) does not match the one in response ({receivedCrc}).";
                    Log.Error(error);
                    return false;
                }
                // Callers get only the text before "crc:", so parsers never see the checksum.
                response = receivedStr;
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
            response = null;
            return false;
        }
       
        /// <summary>
        /// Closing does not reset isInitialized, so sends after Close reach a disposed stream and
        /// fail inside the catch blocks.
        /// </summary>
        public override void Close()
        {
            if (stream != null)
            {
                stream.Close();
                stream.Dispose();
            } 

            if (client != null)
            {
                client.Close();
            }
        }
    }
}
