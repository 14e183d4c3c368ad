/*
 * Covers the failure paths of the protocol layer: unreachable or misbehaving monitors and the CRC
 * checks over TCP and UDP. It also covers the firmware floors that choose a communicator, and the
 * mapping of device reply codes to MonitorError. Answer plays a scripted monitor on a TcpListener
 * while the test connects to the same port. Each async test awaits that script after its
 * assertion, so a fault in the script still surfaces. The code-mapping tests send raw commands
 * through a protocol client to the local device and parse its replies with the communicator or
 * MonitorUtility.
 */
using GalneRo;
using GalneRo.CommandSets;
using GalneRo.Protocol;
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Xunit;

namespace GalneRo.Tests
{
    /// <summary>
    /// Failures come back as false; unsupported firmware throws; device error codes map to
    /// MonitorError.
    /// </summary>
    public class ErrorTests
    {
        [Theory]
        [InlineData(0)]
        [InlineData(1)]
        public void Connect_UnreachableMonitor_GivesFalse(int connType)
        {
            // Binding to port 0 and stopping at once gives a port that was free a moment ago, so
            // connecting to it finds no listener.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            Assert.False(new ValratoConnector(new ProtocolFactory(), new ServerTime()).Connect("127.0.0.1", port, connType, true));
        }

        /// <summary>
        /// A test's own monitor: takes one TCP connection and answers each request line with the
        /// next reply, its CRC off by crcOffset or left out when that is null. The CRC part comes
        /// as a later segment.
        /// </summary>
        private static async Task Answer(TcpListener listener, int? crcOffset, params string[] replies)
        {
            using (var client = await listener.AcceptTcpClientAsync())
            using (var stream = client.GetStream())
            {
                // The reader is used only to wait for request lines; replies are written straight
                // to the stream.
                var reader = new StreamReader(stream, Encoding.ASCII);
                foreach (var body in replies)
                {
                    // Each reply waits for one request line, which keeps the replies in step with
                    // the connector's commands.
                    await reader.ReadLineAsync();
                    var bytes = Encoding.ASCII.GetBytes(body);
                    await stream.WriteAsync(bytes, 0, bytes.Length);
                    // The pause makes the CRC arrive in a separate segment, so the client has to
                    // join the reads into one reply.
                    await Task.Delay(100);
                    // The offset is added before the mask to 16 bits, so an offset of 1 gives a
                    // CRC one off and 0 gives the correct one; null sends only the line end.
                    bytes = Encoding.ASCII.GetBytes(crcOffset == null ? "\r\n" : $"crc:{(MonitorUtility.CalculateCRC(body) + crcOffset) & 0xffff}\r\n");
                    await stream.WriteAsync(bytes, 0, bytes.Length);
                }
            }
        }

        /// <summary>
        /// Builds a fresh connector for each call and connects it, with connection type 0, to
        /// whatever port the listener took.
        /// </summary>
        private static bool Connect(TcpListener listener)
            => new ValratoConnector(new ProtocolFactory(), new ServerTime()).Connect("127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port, 0, true);

        [Theory]
        [InlineData(1)]
        [InlineData(null)]
        public async Task Connect_ReplyWithWrongOrNoCrc_GivesFalse(int? crcOffset)
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            // Only the version reply is scripted, so Connect has to fail on that reply alone.
            var device = Answer(listener, crcOffset, "#/00/VERS;2.85;");

            Assert.False(Connect(listener));
            await device;
            listener.Stop();
        }

        [Fact]
        public async Task Connect_ReplySplitOverSegments_IsReadWhole()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            // The version reply comes first, then the status reply, each followed by a correct CRC
            // after the pause. Success shows that both were read as whole replies.
            var device = Answer(listener, 0, "#/00/VERS;2.85;", "#/00/STS;DATE:2026/12/13;TIME:10:00:00;MDL:VALRATO;SN:1;");

            Assert.True(Connect(listener));
            await device;
            listener.Stop();
        }

        [Fact]
        public async Task UdpReplyWithoutCrc_GivesFalse()
        {
            using (var monitor = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            using (var client = new UdpProtocolClient(IPAddress.Loopback, ((IPEndPoint)monitor.Client.LocalEndPoint).Port))
            {
                var device = Task.Run(async () =>
                {
                    var request = await monitor.ReceiveAsync();
                    // The reply is an error-code reply with no CRC field, sent back to the
                    // sender's endpoint.
                    var bytes = Encoding.ASCII.GetBytes("#/00/VERS;#01;\r\n");
                    await monitor.SendAsync(bytes, bytes.Length, request.RemoteEndPoint);
                });

                // SendCommand reports the missing CRC by returning false and filling in the error,
                // rather than by throwing.
                Assert.False(client.SendCommand("#/00/VERS\r\n", out _, out var error));
                Assert.NotNull(error);
                await device;
            }
        }

        [Fact]
        public void Crc_IsCrc16WithPolynomial1021AndStartFFFF()
        {
            // The standard check value of this CRC over "123456789".
            Assert.Equal(0x29B1u, MonitorUtility.CalculateCRC("123456789"));
            // The protocol client's own CRC must agree with MonitorUtility's, since Answer builds
            // its CRCs with the latter.
            Assert.Equal(0x29B1u, new TcpProtocolClient(IPAddress.Loopback, 1).CalculateCRC("123456789"));
        }

        /// <summary>
        /// Old-generation firmware from 2.83 up is accepted, whatever suffix it has, and 3 is
        /// accepted too. Lower versions, a bare 2 and non-numeric strings are refused.
        /// New-generation firmware needs 1.81 or higher.
        /// </summary>
        [Theory]
        [InlineData(false, "2.83", typeof(OldGenMonitorCommunicator_2_83))]
        [InlineData(false, "2.90b", typeof(OldGenMonitorCommunicator_2_83))]
        [InlineData(false, "2.85a", typeof(OldGenMonitorCommunicator_2_83))]
        [InlineData(false, "2.83.1b_LOCK", typeof(OldGenMonitorCommunicator_2_83))]
        [InlineData(false, "3", typeof(OldGenMonitorCommunicator_2_83))]
        [InlineData(false, "2.62a", null)]
        [InlineData(false, "2.61.5b_LOCK", null)]
        [InlineData(false, "2", null)]
        [InlineData(false, "x.85", null)]
        [InlineData(false, "DR3", null)]
        [InlineData(true, "1.81", typeof(NewGenMonitorCommunicator_1_81))]
        [InlineData(true, "2.0", typeof(NewGenMonitorCommunicator_1_81))]
        [InlineData(true, "1.80", null)]
        public void CreateCommunicator_FollowsTheFirmwareFloors(bool newGen, string firmware, Type expected)
        {
            // A null expected type in the data means the version must be refused with
            // NotSupportedException.
            if (expected == null)
            {
                Assert.Throws<NotSupportedException>(() => CommunicatorFactory.CreateCommunicator(newGen, firmware, "VALRATO"));
            }
            else
            {
                Assert.IsType(expected, CommunicatorFactory.CreateCommunicator(newGen, firmware, "VALRATO"));
            }
        }

        [Fact]
        public async Task Connect_UnsupportedFirmware_Throws()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            // The version is well formed but below the floor. Connect lets the
            // NotSupportedException through instead of returning false.
            var device = Answer(listener, 0, "#/00/VERS;2.62a;", "#/00/STS;DATE:2026/12/13;TIME:10:00:00;MDL:VALRATO;SN:1;");

            Assert.Throws<NotSupportedException>(() => Connect(listener));
            await device;
            listener.Stop();
        }

        /// <summary>
        /// Positions 9 and 0 both lie outside the eight databank rows, and both map to
        /// EndOfDatabank.
        /// </summary>
        [Theory]
        [InlineData("#/00/DBPRINTPOS abc\r\n", MonitorError.InvalidParameter)]
        [InlineData("#/00/DBPRINTPOS\r\n", MonitorError.MissingParameter)]
        [InlineData("#/00/DBPRINTPOS 9\r\n", MonitorError.EndOfDatabank)]
        [InlineData("#/00/DBPRINTPOS 0\r\n", MonitorError.EndOfDatabank)]
        public void SampleReplies_MapDeviceCodes(string command, MonitorError expected)
        {
            using (var device = new ValratoDevice.ValratoDevice(0, false))
            using (var client = new TcpProtocolClient(IPAddress.Loopback, device.Port))
            {
                var communicator = new OldGenMonitorCommunicator_2_83();
                // Sending succeeds even when the device answers with an error code; the mapping
                // happens in GetSample, which must return null along with the error.
                Assert.True(client.SendCommand(command, out var response, out _));

                Assert.Null(communicator.GetSample(response, out var error));
                Assert.Equal(expected, error);
            }
        }

        [Theory]
        [InlineData("#/00/DBPOSDATE\r\n", MonitorError.MissingParameter)]
        [InlineData("#/00/DBPOSDATE 2026;1\r\n", MonitorError.InvalidParameter)]
        [InlineData("#/00/M_DBPOSDATE 20261213;000000\r\n", MonitorError.WrongReply)]
        public void PositionReplies_MapDeviceCodes(string command, MonitorError expected)
        {
            using (var device = new ValratoDevice.ValratoDevice(0, false))
            using (var client = new UdpProtocolClient(IPAddress.Loopback, device.Port))
            {
                Assert.True(client.SendCommand(command, out var response, out _));

                // The -1 result means that no position was read.
                Assert.Equal(-1, new OldGenMonitorCommunicator_2_83().GetDatabankNextPosition(response, out var error));
                Assert.Equal(expected, error);
            }
        }

        /// <summary>
        /// Both the #01 and #ERR02 forms map to errors, and an unlisted code falls to UnknownError.
        /// A reply that names another command maps to WrongReply.
        /// </summary>
        [Theory]
        [InlineData("#/00/VERS;#01;", MonitorError.UnrecognizedCommand)]
        [InlineData("#/00/VERS;#ERR02;", MonitorError.UnauthorizedAccess)]
        [InlineData("#/00/VERS;#07;", MonitorError.UnknownError)]
        [InlineData("#/00/STS;2.85;", MonitorError.WrongReply)]
        public void FirmwareReplies_MapDeviceCodes(string reply, MonitorError expected)
        {
            Assert.Null(MonitorUtility.GetFirmwareVersion(reply, false, out var error));
            Assert.Equal(expected, error);
        }
    }
}
