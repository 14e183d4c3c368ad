/*
 * Connects to a monitor through a protocol client from the factory, detects its generation and
 * firmware, and picks a command set, then reads data bank records through that set. Connect first
 * tries the old-generation firmware command and falls back to the new one when the device does not
 * recognise it; each detection also reads the status into MonitorInfo. Sample reads need a
 * successful Connect or ConnectDirectly, load the column headers on first use, and shift record
 * times by the monitor's TimeAdjustment in both directions.
 */
using GalneRo.CommandSets;
using Serilog;
using static GalneRo.CommandSets.MonitorUtility;
using GalneRo.Protocol;

namespace GalneRo
{

    /// <summary>
    /// Holds one protocol client and one communicator across calls; the communicator is picked once
    /// from the firmware reply and reused until Dispose or a new client clears it.
    /// </summary>
    public class ValratoConnector
    {
        /// <summary>
        /// Builds a client whenever the endpoint or transport changes.
        /// </summary>
        private IProtocolFactory protoFactory;
        /// <summary>
        /// Its UTC time is passed to MonitorUtility.GetMonitorInfo during detection.
        /// </summary>
        private IServerTime serverTime;
        private IProtocolClient client;
        private IMonitorCommunicator communicator;
        /// <summary>
        /// Set only by generation detection; kept across Disconnect and Dispose.
        /// </summary>
        private MonitorInfo monitorInfo;
        /// <summary>
        /// Stored before detection so GetMonitorInfo receives the latest setting.
        /// </summary>
        private bool ignoreclockDrifting;

        public ValratoConnector(IProtocolFactory protoFactory, IServerTime serverTime)
        {
            this.protoFactory = protoFactory;
            this.serverTime = serverTime;
        }

        /// <summary>
        /// Returns true when a communicator already exists for this client or when detection
        /// succeeds; a failed detection leaves the client open and the communicator null.
        /// </summary>
        public bool Connect(string ip, int port, int connType, bool ignoreclockDrifting)
        {
            this.ignoreclockDrifting = ignoreclockDrifting;

            UseClient(ip, port, connType);

            // While a communicator exists no detection runs again, so a repeated Connect to the
            // open device never refreshes monitorInfo or its time adjustment.
            return communicator != null || ConnectToOldGenMonitor();
        }

        /// <summary>
        /// Skips firmware detection and builds the communicator from a type name; monitorInfo stays
        /// as an earlier Connect left it, and without one no time adjustment is applied.
        /// </summary>
        public bool ConnectDirectly(string ip, int port, int connType, string classType)
        {
            UseClient(ip, port, connType);

            // If the same client is reused with its communicator, classType is ignored.
            if (communicator == null)
            {
                try
                {
                    communicator = CommunicatorFactory.CreateCommunicator(classType);
                }
                catch (System.TypeLoadException tle)
                {
                    Log.Error(tle, "An error occured while loading the valrato communicator.");
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Null until some detection has run; it reflects the last status read.
        /// </summary>
        public MonitorInfo GetMonitorInfo() => monitorInfo;

        /// <summary>
        /// Without monitor info, as after ConnectDirectly alone, no time adjustment is applied.
        /// </summary>
        private System.TimeSpan TimeAdjustment => monitorInfo?.TimeAdjustment ?? System.TimeSpan.Zero;

        /// <summary>
        /// Reads the record just before index; an index of 1 or lower gives 0 or less, which
        /// returns true with a null sample since no earlier record is read. For example index 5
        /// reads position 4.
        /// </summary>
        public bool GetSampleBefore(int index, out MonitorSample sample)
        {
            sample = null;
            if (client != null && communicator != null)
            {
                // Headers load once per communicator; a new client or communicator reloads them.
                if (communicator.HeaderIndexes.Count == 0)
                {
                    if (!GetHeaders())
                        return false;
                }

                var nextIdx = index - 1;
                if (nextIdx <= 0)
                {
                    sample = null;
                    return true;
                }

                if (GetSample(nextIdx, out sample))
                {
                    sample.Index = nextIdx;
                    // Record times are converted to server time by adding the monitor's
                    // adjustment.
                    sample.SampledDate = sample.SampledDate.Add(TimeAdjustment);
                    return true;
                }
                return false;
            }
            return false;
        }

        /// <summary>
        /// Returns true with a null sample at the end of the data bank or when the found record is
        /// not later than the adjusted time. Returns false when a command or parse fails.
        /// </summary>
        public bool GetSampleAfter(System.DateTime dt, bool ignoreCheckEndDatabank, out MonitorSample sample)
        {
            sample = null;
            if (client != null && communicator != null)
            {
                if (communicator.HeaderIndexes.Count == 0)
                {
                    if (!GetHeaders())
                        return false;
                }

                //ignore 15 minutes of the datasample to make sure we have no overlaping...
                //however then if data sampled has a different store time its okay, data will not be transmited
                //may have slight delay up to 15 minutes in the data transmited
                dt = dt.Subtract(TimeAdjustment).AddMinutes(15);

                int nextIdx;
                if (GetNextIndex(dt, out nextIdx))
                {
                    // -2 is GetNextIndex's end-of-data-bank result.
                    if (nextIdx == -2)//end of databank
                    {
                        return true;
                    }

                    if (GetSample(nextIdx, out sample))
                    {
                        // The comparison uses instrument time, before the adjustment is added
                        // back.
                        if (ignoreCheckEndDatabank || sample.SampledDate > dt)
                        {
                            sample.Index = nextIdx;
                            sample.SampledDate = sample.SampledDate.Add(TimeAdjustment);
                        }
                        else
                        {
                            //previously ignored data sample
                            sample = null;
                        }

                        return true;
                    }
                    return false;
                }
                return false;
            }
            return false;
        }

        /// <summary>
        /// Always reports true; a failing Close is only logged. The closed client is dropped, so the
        /// next Connect opens a new one.
        /// </summary>
        public bool Disconnect()
        {
            try
            {
                if (client != null) 
                {
                    client.Close();
                }
                
            }
            catch (System.Exception ex)
            {
                Log.Error(ex, "An error occurred during the disconnection.");
            }
            // The communicator is kept here, but UseClient clears it when the next Connect builds
            // a new client.
            client = null;

            return true;
        }

        /// <summary>
        /// Disposing the client also closes it. Clearing the communicator makes the next Connect
        /// detect the monitor again, while monitorInfo is kept.
        /// </summary>
        public void Dispose()
        {
            if (client != null) 
            {
                client.Dispose();
                client = null;
            }

            communicator = null;
        }

        /// <summary>
        /// A new client is built only when the endpoint or transport changes, or after Disconnect,
        /// so repeated calls to the same device reuse the open connection; the replaced client is
        /// disposed and its communicator dropped.
        /// </summary>
        private void UseClient(string ip, int port, int connType)
        {
            if (client == null || client.IP != ip || client.Port != port || client.ConnectionType != connType)
            {
                // Replacing the client disposes the old one first, which closes its connection.
                client?.Dispose();
                client = protoFactory.CreateProtocolClient(ip, port, connType);
                communicator = null;
            }
        }

        /// <summary>
        /// Sends the old-generation firmware command, reads the status with that command set, then
        /// builds the communicator from generation, firmware and model.
        /// </summary>
        private bool ConnectToOldGenMonitor()
        {
            bool newGenDevice = false;
            var cmd = CreateFirmwareCommand(newGenDevice);
            if (client.SendCommand(cmd, out var response, out var error))
            {
                Log.Error($"Sending the firmware command to old monitor. Response: {response}");
                
                var fwver = GetFirmwareVersion(response, newGenDevice, out var monitorError);
                Log.Error($"Old Firmware = {fwver} - Error Code: {monitorError}");
                // An unrecognised command is taken as a new-generation device, and detection
                // restarts with its command set.
                if (monitorError == MonitorError.UnrecognizedCommand)
                {
                    return ConnectToNewGenMonitor();
                }

                if (monitorError == MonitorError.None)
                {
                    cmd = CreateStatusCommand(newGenDevice);
                    if (client.SendCommand(cmd, out response, out error))
                    {
                        // monitorInfo is replaced by whatever GetMonitorInfo returns, even when it
                        // reports an error.
                        monitorInfo = MonitorUtility.GetMonitorInfo(client, response, serverTime.GetServerTime(), newGenDevice, ignoreclockDrifting, out monitorError);
                        if (monitorError == MonitorError.None)
                        {
                            communicator = CommunicatorFactory.CreateCommunicator(newGenDevice, fwver, monitorInfo.Model);
                            monitorInfo.CommunicatorClass = communicator.GetType().FullName;
                            // Links the info back to this connector so a holder of the info can
                            // reach the connection.
                            monitorInfo.Connector = this;
                            return true;
                        }
                        Log.Error(GetErrorMessage(monitorError));
                        return false;
                    }
                    return false;
                }
                Log.Error(GetErrorMessage(monitorError));
                return false;
            }
            return false;
        }

        /// <summary>
        /// Same steps as the old-generation path with the new command set; there is no further
        /// fallback if this one fails.
        /// </summary>
        private bool ConnectToNewGenMonitor()
        {
            bool newgenDevice = true;
            var cmd = CreateFirmwareCommand(newgenDevice);
            if (client.SendCommand(cmd, out var response, out var error))
            {
                Log.Error($"Sending the firmware command to new monitor. Response: {response}");
                var fwver = GetFirmwareVersion(response, newgenDevice, out var monitorError);
                Log.Error($"New Firmware = {fwver} - Error Code: {monitorError}");
                if (monitorError == MonitorError.None)
                {
                    cmd = CreateStatusCommand(newgenDevice);
                    if (client.SendCommand(cmd, out response, out error))
                    {
                        monitorInfo = MonitorUtility.GetMonitorInfo(client, response, serverTime.GetServerTime(), newgenDevice, ignoreclockDrifting, out monitorError);
                        if (monitorError == MonitorError.None)
                        {
                            communicator = CommunicatorFactory.CreateCommunicator(newgenDevice, fwver, monitorInfo.Model);
                            monitorInfo.CommunicatorClass = communicator.GetType().FullName;
                            monitorInfo.Connector = this;
                            return true;
                        }
                        Log.Error(GetErrorMessage(monitorError));
                        return false;
                    }
                    return false;
                }
                Log.Error(GetErrorMessage(monitorError));
                return false;
            }
            return false;
        }

        private bool GetSample(int nextIdx, out MonitorSample sample)
        {
            // A negative position sends nothing and returns false.
            if (nextIdx >= 0)
            {
                var cmd = communicator.CreateSampleCommand(nextIdx);
                if (client.SendCommand(cmd, out var response, out var error))
                {
                    sample = communicator.GetSample(response, out var comm_error);
                    // End-of-data-bank and empty-data-bank results count as failures here, since
                    // GetSample sets an error for them.
                    if (comm_error == MonitorError.None)
                    {
                        return true;
                    }
                    Log.Error(GetErrorMessage(comm_error));
                    return false;

                }
                else
                {
                    sample = null;
                    return false;
                }
            }
            sample = null;
            return false;
        }

        /// <summary>
        /// Returns true with a position of 0 or more, or true with -2 at the end of the data bank;
        /// -1 after a failed send.
        /// </summary>
        private bool GetNextIndex(System.DateTime dt, out int nextIdx)
        {
            var cmd = communicator.CreateNextSampleIndexCommand(dt);
            if (client.SendCommand(cmd, out var response, out var error))
            {
                nextIdx = communicator.GetDatabankNextPosition(response, out var comm_error);
                // A reply that parses to a negative number, such as "-5", has no error yet fails
                // this test and is logged as unparsable.
                if (comm_error == MonitorError.None && nextIdx >= 0)
                {
                    return true;
                }

                if (comm_error == MonitorError.EndOfDatabank)
                {
                    nextIdx = -2;
                    return true;
                }

                if (nextIdx < 0)
                {
                    Log.Error("The parser for next index command response was not able to parse a valid number. [" + response + "]");
                }
                else
                {
                    Log.Error(GetErrorMessage(comm_error));
                }

                return false;

            }
            
            nextIdx = -1;
            return false;
        }

        /// <summary>
        /// Fills communicator.HeaderIndexes; callers run it only while the map is empty, since
        /// adding a name twice throws.
        /// </summary>
        private bool GetHeaders()
        {
            var cmd = communicator.CreateHeadersCommand();
            if (client.SendCommand(cmd, out var response, out var error))
            {
                communicator.GetHeaders(response, out var comm_error);
                if (comm_error == MonitorError.None)
                {
                    return true;
                }
                Log.Error(GetErrorMessage(comm_error));
                return false;
            }   
            
            return false;
        }
    }
    /// <summary>
    /// Status details of one detected monitor, filled by MonitorUtility.GetMonitorInfo and
    /// completed by the connector with the communicator type and itself.
    /// </summary>
    public class MonitorInfo
    {
        public MonitorInfo() { }

        public string FriendlyName { get; set; }

        public string IP { get; set; }

        public int Port { get; set; }

        public int ConnectionType { get; set; }

        /// <summary>
        /// Full type name of the communicator picked for this monitor.
        /// </summary>
        public string CommunicatorClass { get; set; }

        public ValratoConnector Connector { get; set; }

        public string SerialNumber { get; set; }

        public string Model { get; set; }

        public System.DateTime InstrumentTime { get; set; }

        /// <summary>
        /// Added to instrument record times and subtracted from server times sent as queries, so
        /// both sides use matching clocks.
        /// </summary>
        public System.TimeSpan TimeAdjustment { get; set; }
    }
}
