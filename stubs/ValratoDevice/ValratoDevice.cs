// Stand-in for a legacy monitor (a device): answers the monitor's command protocol on TCP and UDP
// at 127.0.0.1, old generation (VERS, STS, DBHDRCM, DBPOSDATE, DBPRINTPOS) or, with newGen, the
// same commands under the M_ prefix. Its databank holds the rows of samples.csv beside the
// program, dated at a fixed spacing back from the device's start.
using GalneRo.CommandSets;
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace ValratoDevice
{
    public class ValratoDevice : IDisposable
    {
        public static readonly TimeSpan Spacing = TimeSpan.FromHours(12);

        private static readonly string[] Commands = { "VERS", "STS", "DBHDRCM", "DBPOSDATE", "DBPRINTPOS" };

        private readonly bool newGen;
        private readonly string[] columns;
        private readonly string[][] rows;
        private readonly DateTime[] dates;
        private readonly TcpListener tcp;
        private readonly UdpClient udp;
        private volatile bool disposed;

        /// <summary>
        /// Starts serving at once; port 0 takes a free port, which Port then gives.
        /// </summary>
        public ValratoDevice(int port, bool newGen)
        {
            this.newGen = newGen;
            var lines = File.ReadAllLines(Path.Combine(AppContext.BaseDirectory, "samples.csv")).Where(l => l.Length > 0 && !l.StartsWith("#")).ToArray();
            columns = lines[0].Split(',');
            rows = lines.Skip(1).Select(l => l.Split(',')).ToArray();

            // Position 1 is the oldest sample, position N the newest, one spacing before the start.
            var start = DateTime.UtcNow;
            start = start.AddTicks(-(start.Ticks % TimeSpan.TicksPerSecond));
            dates = rows.Select((r, i) => start - Spacing * (rows.Length - i)).ToArray();

            tcp = new TcpListener(IPAddress.Loopback, port);
            tcp.Start();
            Port = ((IPEndPoint)tcp.LocalEndpoint).Port;
            udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, Port));
            Task.Run(ServeTcp);
            Task.Run(ServeUdp);
        }

        public int Port { get; }

        public string Model => newGen ? "VALRATO-M" : "VALRATO";

        public string SerialNumber => newGen ? "VRM-2001" : "VR-1001";

        public string Firmware => newGen ? "1.83" : "2.85";

        /// <summary>
        /// The sample dates by position, index 0 holding position 1.
        /// </summary>
        public DateTime[] SampleDates => dates;

        /// <summary>
        /// Answers one request such as "#/00/DBPRINTPOS 3\r\n" with its full reply, CRC included.
        /// </summary>
        public string Answer(string request)
        {
            request = request.TrimEnd('\r', '\n');
            var name = request.StartsWith("#/00/") ? request.Substring(5) : request;
            string args = null;
            var space = name.IndexOf(' ');
            if (space >= 0)
            {
                args = name.Substring(space + 1).Trim();
                name = name.Substring(0, space);
            }

            var prefix = newGen ? "M_" : "";
            var command = name.StartsWith(prefix) ? name.Substring(prefix.Length) : null;
            string payload;
            switch (Commands.Contains(command) ? command : null)
            {
                case "VERS":
                    payload = Firmware + ";";
                    break;
                case "STS":
                    var now = DateTime.UtcNow;
                    payload = $"DATE:{now.ToString("yyyy/MM/dd", CultureInfo.InvariantCulture)};TIME:{now.ToString("HH:mm:ss", CultureInfo.InvariantCulture)};MDL:{Model};SN:{SerialNumber};";
                    break;
                case "DBHDRCM":
                    payload = "YYYYMMDD;HHMMSS;" + string.Concat(columns.Select(c => c + ";"));
                    break;
                case "DBPOSDATE":
                    payload = PositionOf(args);
                    break;
                case "DBPRINTPOS":
                    payload = Print(args);
                    break;
                default:
                    payload = "#01;";
                    break;
            }

            var reply = $"#/00/{name};{payload}";
            return $"{reply}crc:{MonitorUtility.CalculateCRC(reply)}\r\n";
        }

        private string PositionOf(string args)
        {
            if (string.IsNullOrEmpty(args))
                return "#04;";
            if (!DateTime.TryParseExact(args, "yyyyMMdd;HHmmss", CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal, out var time))
                return "#03;";

            var index = Array.FindIndex(dates, d => d >= time);
            return (index >= 0 ? index + 1 : dates.Length) + ";";
        }

        private string Print(string args)
        {
            if (string.IsNullOrEmpty(args))
                return "#04;";
            if (!int.TryParse(args, NumberStyles.None, CultureInfo.InvariantCulture, out var pos))
                return "#03;";
            if (rows.Length == 0)
                return $"{pos};NOF;";
            if (pos < 1 || pos > rows.Length)
                return $"{pos};BOF;";

            var date = dates[pos - 1];
            return $"{pos};{date.ToString("yyyyMMdd;HHmmss", CultureInfo.InvariantCulture)};" + string.Concat(rows[pos - 1].Select(v => v + ";"));
        }

        private async Task ServeTcp()
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = await tcp.AcceptTcpClientAsync();
                }
                catch (Exception) when (disposed)
                {
                    return;
                }
                _ = Task.Run(async () =>
                {
                    using (client)
                    using (var stream = client.GetStream())
                    using (var reader = new StreamReader(stream, Encoding.ASCII))
                    {
                        try
                        {
                            string line;
                            while ((line = await reader.ReadLineAsync()) != null)
                            {
                                var reply = Encoding.ASCII.GetBytes(Answer(line));
                                await stream.WriteAsync(reply, 0, reply.Length);
                            }
                        }
                        catch (IOException)
                        {
                        }
                    }
                });
            }
        }

        private async Task ServeUdp()
        {
            while (true)
            {
                try
                {
                    var request = await udp.ReceiveAsync();
                    var reply = Encoding.ASCII.GetBytes(Answer(Encoding.ASCII.GetString(request.Buffer)));
                    await udp.SendAsync(reply, reply.Length, request.RemoteEndPoint);
                }
                catch (SocketException) when (!disposed)
                {
                    // A datagram that could not be delivered does not stop the device.
                }
                catch (Exception) when (disposed)
                {
                    return;
                }
            }
        }


        public void Dispose()
        {
            disposed = true;
            tcp.Stop();
            udp.Dispose();
        }
    }
}
