using GalneRo;
using GalneRo.Protocol;
using CalistoView.Monitors;
using System;
using System.Linq;

namespace CalistoView.Monitors
{
    /// <summary>
    /// Old version of Calisto providing old API
    /// </summary>
    public class CalistoLegacyMonitor : IMultigasMonitor
    {
        /// <summary>
        /// Calisto connection
        /// </summary>
        private ValratoConnector _calisto;

        private string _ip;
        private int _port;
        private int _connType;
        private bool _ignoreclockDrifting;

        /// <summary>
        /// Constructor
        /// </summary>
        public CalistoLegacyMonitor(string ip, int port, int connType, bool ignoreclockDrifting)
        {
            _ip = ip;
            _port = port;
            _connType = connType;
            _ignoreclockDrifting = ignoreclockDrifting;

            // The connector is built once per instance; Connect later uses the address and options
            // stored here.
            _calisto = new ValratoConnector(new ProtocolFactory(), new ServerTime());
        }

        /// <summary>
        /// Connect to the monitor
        /// </summary>
        public bool Connect()
        {
            return _calisto.Connect(_ip, _port, _connType, _ignoreclockDrifting);
        }

        /// <summary>
        /// Get monitor info 
        /// </summary>
        public MonitorInfo GetMonitorInfo()
        {
            return _calisto.GetMonitorInfo();
        }

        /// <summary>
        /// Get the sample
        /// </summary>
        public bool GetSampleBefore(DateTime dtStart, DateTime dtEnd, int index, out MonitorSample sample)
        {
            // dtStart and dtEnd are ignored here; only index selects which sample is read.
            return _calisto.GetSampleBefore(index, out sample);
        }

        /// <summary>
        /// Get the sample
        /// </summary>
        public bool GetSampleAfter(DateTime dtStart, DateTime dtEnd, bool ignoreCheckEndDatabank, out MonitorSample sample)
        {
            // Only dtEnd is passed on; dtStart is ignored by this model.
            return _calisto.GetSampleAfter(dtEnd, ignoreCheckEndDatabank, out sample);
        }

        /// <summary>
        /// Diconnect from the monitor
        /// </summary>
        public bool Disconnect()
        {
            return _calisto.Disconnect();
        }
    }
}
