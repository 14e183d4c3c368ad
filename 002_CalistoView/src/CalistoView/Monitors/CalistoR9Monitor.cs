/*
 * Adapts one cloud R9 device to IMultigasMonitor, alongside CalistoLegacyMonitor. Connect writes
 * an XML connection string for a single device under a fixed friendly name and opens a
 * CalistoR9ConnectorExtended. It then keeps that device's serial number as _monitorId.
 * GetSampleAfter resets a time cursor to dtStart and reads. Each successful read in either sample
 * method moves the cursor to 15 minutes past the returned sample. GetSampleBefore uses that cursor
 * both as its read start and as its end-of-range check. Disconnect closes and disposes the
 * connector.
 */
using GalneRo;
using BriteTix.DataSources.Core.Service;
using System;
using System.Linq;
using System.Security;

namespace CalistoView.Monitors
{
    /// <summary>
    /// The new Cloud based Calisto Monitor
    /// </summary>
    public class CalistoR9Monitor : IMultigasMonitor
    {
        /// <summary>
        /// Calisto connection
        /// </summary>
        private CalistoR9ConnectorExtended _calisto;

        /// <summary>
        /// Not needed here
        /// </summary>
        private const string fakepassword = "fakepassword";

        /// <summary>
        /// Not needed here
        /// </summary>
        private const string fakesalt = "fakesalt";

        /// <summary>
        /// The name of the CR9 device
        /// </summary>
        private const string _name = "CR9FriendlyName";

        /// <summary>
        /// Serial number of the device found by Connect, used as the instrument key by
        /// GetMonitorInfo and both sample methods.
        /// </summary>
        private string _monitorId;
        private string _ip;
        private string _username;
        private string _password;
        /// <summary>
        /// Read cursor, DateTime.MinValue until GetSampleAfter sets it or a read advances it.
        /// </summary>
        private DateTime _startTime;

        /// <summary>
        /// Constructor
        /// </summary>
        public CalistoR9Monitor(string ip, string username, string password)
        {
            _ip = ip;
            _username = username;
            _password = password;
        }

        public bool Connect()
        {
            // Username and password are XML-escaped so quotes or angle brackets in them keep the
            // attributes well formed. The ip becomes the host of an https URL.
            var setting = $"<?xml version=\"1.0\" encoding=\"utf-8\" ?>" +
                    $"<ConnectionString>" +
                        $"<Device fn=\"{_name}\" url=\"https://{_ip}\" user=\"{SecurityElement.Escape(_username)}\" password=\"{SecurityElement.Escape(_password)}\" />" +
                    $"</ConnectionString>";

            _calisto = new CalistoR9ConnectorExtended(setting, fakepassword, fakesalt);
            _calisto.Open();

            // The device is found by the fixed friendly name written into the XML above. If
            // several entries share it, the first is taken.
            var monitorInfo = _calisto.Monitors.Select(x => x.Value).Where(x=>x.FriendlyName == _name).FirstOrDefault();
            if (monitorInfo != null)
            {
                _monitorId = monitorInfo.SerialNumber;
                return true;
            }
            else
            {
                // On failure _calisto is closed and left null, so the other methods must not be
                // called until Connect succeeds.
                _calisto.Close();
                _calisto = null;
                return false;
            }
        }

        public MonitorInfo GetMonitorInfo()
        {
            var result = new MonitorInfo();
            // If _monitorId is not in the map, an empty MonitorInfo is returned rather than null.
            if(_calisto.Monitors.TryGetValue(_monitorId, out var monitorInfo))
            {
                result.SerialNumber = monitorInfo.SerialNumber;
                result.Model = monitorInfo.Model;
                result.FriendlyName = monitorInfo.FriendlyName;
                result.IP = monitorInfo.Url;
            }
            return result;
        }

        public bool GetSampleBefore(DateTime dtStart, DateTime dtEnd, int index, out MonitorSample monitorSample)
        {
            // Returning true with a null sample marks the end of the range, distinct from false,
            // which means no row was read. dtStart, dtEnd other than this check, and index are not
            // used for reading.
            if(_startTime > dtEnd)
            {
                monitorSample = null;
                return true;
            }

            var sample = _calisto.GetSample(_monitorId, _startTime, out bool isGood);
            if (isGood)
            {
                monitorSample = new MonitorSample()
                {
                    SampledDate = sample.SampledDate,
                    H2 = sample.H2,
                    C2H2 = sample.C2H2,
                    AmbientTemperature = sample.AmbientTemperature,
                    C2H4 = sample.C2H4,
                    C2H6 = sample.C2H6,
                    C3H6 = sample.C3H6,
                    C3H8 = sample.C3H8,
                    CH4 = sample.CH4,
                    CO = sample.CO,
                    CO2 = sample.CO2,
                    TDCG = sample.TDCG,
                    TDG = sample.TDG,
                    THCG = sample.THCG,
                    O2 = sample.O2,
                    N2 = sample.N2,
                    Water = sample.Water,
                    SF6 = sample.SF6,
                    Load = sample.Load,
                    TopOilTemperature = sample.TopOilTemperature,
                    RelativeSaturation = sample.RelativeSaturation,
                };

                // Example: a sample at 10:00 moves the cursor to 10:15, so a later call with dtEnd
                // 10:10 ends the range at the check above.
                _startTime = sample.SampledDate.AddMinutes(15);
            }
            else
            {
                monitorSample = null;
            }

            return isGood;
        }

        public bool GetSampleAfter(DateTime dtStart, DateTime dtEnd, bool ignoreCheckEndDatabank, out MonitorSample monitorSample)
        {
            // Resetting the cursor here restarts the sequence from dtStart. dtEnd and
            // ignoreCheckEndDatabank are not used.
            _startTime = dtStart;

            var sample = _calisto.GetSample(_monitorId, dtStart, out bool isGood);
            if (isGood)
            {
                monitorSample = new MonitorSample()
                {
                    SampledDate = sample.SampledDate,
                    H2 = sample.H2,
                    C2H2 = sample.C2H2,
                    AmbientTemperature = sample.AmbientTemperature,
                    C2H4 = sample.C2H4,
                    C2H6 = sample.C2H6,
                    C3H6 = sample.C3H6,
                    C3H8 = sample.C3H8,
                    CH4 = sample.CH4,
                    CO = sample.CO,
                    CO2 = sample.CO2,
                    TDCG = sample.TDCG,
                    TDG = sample.TDG,
                    THCG = sample.THCG,                
                    O2 = sample.O2,
                    N2 = sample.N2,
                    Water = sample.Water,
                    SF6 = sample.SF6,
                    Load = sample.Load,
                    TopOilTemperature = sample.TopOilTemperature,
                    RelativeSaturation = sample.RelativeSaturation,
                };

                _startTime = sample.SampledDate.AddMinutes(15);
            }
            else
            {
                monitorSample = null;
            }

            return isGood;
        }

        public bool Disconnect()
        {
            // Also handles a failed or never-made Connect, where _calisto is null. The method
            // always reports true.
            if (_calisto != null)
            {
                _calisto.Close();
                _calisto.Dispose();
            }
            _calisto = null;
            return true;
        }
    }
}
