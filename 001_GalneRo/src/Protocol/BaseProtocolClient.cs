/*
 * Defines the transport contract shared by the TCP and UDP clients and the reply checksum both use
 * to validate what they receive. Dispose maps to Close, so disposing a client closes its
 * connection.
 */
using System.Text;

namespace GalneRo.Protocol
{
    public abstract class BaseProtocolClient : IProtocolClient, System.IDisposable
    {
        public abstract string IP { get; }
        public abstract int Port { get; }

        public abstract int ConnectionType { get; }

        public abstract void Connect();

        public abstract bool SendCommand(string command, out string response, out string error);

        public abstract void Close();
        
        /// <summary>
        /// Bitwise CRC-16, most significant bit first, with polynomial 0x1021, start value 0xFFFF
        /// and no final XOR; the well-known check input "123456789" gives 0x29B1.
        /// </summary>
        public virtual uint CalculateCRC(string response)
        {
            //https://pycrc.org/models.html
            //https://stackoverflow.com/questions/16804155/crc-xmodem-algorithm-in-c-sharp

            //polynomial x16 + x12 + x5+ x0
            //initial value 65535
            uint crc = 0xFFFF; //65535
            uint polynomial = 0x1021; //4129
            byte[] bytes = Encoding.ASCII.GetBytes(response);

            foreach(var b in bytes)
            {
                for (int i = 0; i < 8; i++)
                {
                    // Takes the message bit and the register's top bit, shifts, and XORs in the
                    // polynomial when the two differ.
                    bool bit = ((b >> (7 - i) & 1) == 1);
                    bool c15 = ((crc >> 15 & 1) == 1);
                    crc <<= 1;
                    
                    if (c15 ^ bit)
                        crc ^= polynomial;
                }
            }

            // The left shifts carry bits past position 15 in the uint, so the result is masked
            // back to 16 bits before it is compared with the received value.
            crc &= 0xffff;

            return crc;
        }
        
        public virtual void Dispose() => Close();
    }
}
