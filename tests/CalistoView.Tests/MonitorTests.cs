/*
 * Runs the two monitor classes and the connector over loopback sockets against devices that the
 * tests start on free ports. One device speaks the legacy protocol and the other checks a user and
 * password. Fetch pages through samples with one GetSampleAfter call and then repeated
 * GetSampleBefore calls, each keyed by the last sample's Index. The tests compare the resulting
 * order and values with the device's own dates and readings. The connector tests build an XML
 * connection string for each device port and look instruments up by serial number.
 */
using BriteTix.InstrumentDataService.DataSource;
using CalistoView.Monitors;
using GalneRo;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using Xunit;

namespace CalistoView.Tests
{
    /// <summary>
    /// The two monitor types as MainWindow drives them, against the device stand-ins.
    /// </summary>
    public class MonitorTests
    {
        /// <summary>
        /// MainWindow.FetchData's calls: GetSampleAfter first, then GetSampleBefore with the index
        /// of the last sample, until a call fails or gives no sample.
        /// </summary>
        private static List<MonitorSample> Fetch(IMultigasMonitor monitor, DateTime start, DateTime end, out bool lastCall)
        {
            var samples = new List<MonitorSample>();
            // The fetch ends in one of two ways, and the two are told apart: a successful call
            // that gives no sample, or a failed call. That is why the bool result and the sample
            // are tracked separately.
            lastCall = monitor.GetSampleAfter(start, end, true, out var sample);
            while (lastCall && sample != null)
            {
                samples.Add(sample);
                // The out argument replaces sample, so the loop condition tests the new one. After
                // the last call, lastCall keeps its value for the caller to assert on.
                lastCall = monitor.GetSampleBefore(start, end, sample.Index, out sample);
            }
            return samples;
        }

        [Theory]
        [InlineData(0)]
        [InlineData(1)]
        public void LegacyMonitor_ConnectsAndFetchesNewestFirst(int connType)
        {
            // Port 0 lets the device take a free port, which is read back through device.Port.
            // False selects the older generation, as the new-generation connector test passes
            // true.
            using (var device = new ValratoDevice.ValratoDevice(0, false))
            {
                var monitor = new CalistoLegacyMonitor("127.0.0.1", device.Port, connType, true);

                // The same connType value is used for the whole test, so each value in the data
                // must both connect and page.
                Assert.True(monitor.Connect());
                Assert.Equal("VR-1001", monitor.GetMonitorInfo().SerialNumber);
                Assert.Equal("VALRATO", monitor.GetMonitorInfo().Model);

                var samples = Fetch(monitor, DateTime.UtcNow.AddDays(-7), DateTime.UtcNow, out var last);
                Assert.True(last);
                // The legacy monitor pages newest first, so the fetched dates are the device's
                // sample dates reversed; samples[0] is therefore the newest one.
                Assert.Equal(device.SampleDates.Reverse(), samples.Select(s => s.SampledDate));
                Assert.Equal(120, new Sample(samples[0]).H2);

                Assert.True(monitor.Disconnect());
            }
        }

        [Fact]
        public void LegacyMonitor_Unreachable_DoesNotConnect()
        {
            int port;
            // The device is disposed before connecting, so nothing listens on the freed port.
            // Connect must return false there rather than throw.
            using (var device = new ValratoDevice.ValratoDevice(0, false))
            {
                port = device.Port;
            }
            Assert.False(new CalistoLegacyMonitor("127.0.0.1", port, 0, true).Connect());
        }

        [Fact]
        public void CR9Monitor_ConnectsWithItsCredentialsOnly()
        {
            using (var device = new CalistoR9Device.CalistoR9Device(0, "1000", "secret"))
            {
                var monitor = new CalistoR9Monitor($"127.0.0.1:{device.Port}", "1000", "secret");
                Assert.True(monitor.Connect());

                var info = monitor.GetMonitorInfo();
                Assert.Equal("CR9-0042", info.SerialNumber);
                Assert.Equal("CR9", info.Model);
                // The reported IP is the host:port that was given, with an https scheme added.
                Assert.Equal($"https://127.0.0.1:{device.Port}", info.IP);
                Assert.True(monitor.Disconnect());

                // The same port and user with a wrong password must fail to connect.
                Assert.False(new CalistoR9Monitor($"127.0.0.1:{device.Port}", "1000", "wrong").Connect());
            }
        }

        [Fact]
        public void CR9Monitor_FetchesTheRangeOldestFirstOverSeveralPages()
        {
            using (var device = new CalistoR9Device.CalistoR9Device(0, "1000", "secret"))
            {
                // Each reading is a keyed entry; date_time is cast to DateTime to give the range
                // bounds.
                var readings = device.AllReadings;
                var monitor = new CalistoR9Monitor($"127.0.0.1:{device.Port}", "1000", "secret");
                Assert.True(monitor.Connect());

                // 121 readings: more than one page of 100, so a second page is fetched.
                var samples = Fetch(monitor, (DateTime)readings[50]["date_time"], (DateTime)readings[170]["date_time"], out var last);
                Assert.True(last);                               // past the range end: true, no sample
                // Skip(50).Take(121) is readings 50 to 170 inclusive, in order. Unlike the legacy
                // monitor, this one yields the oldest sample first.
                Assert.Equal(readings.Skip(50).Take(121).Select(r => r["date_time"]), samples.Select(s => (object)s.SampledDate));
                // Reading 52 has missing gases, which come back null rather than zero; its other
                // values are kept.
                var withGaps = samples.First(s => s.SampledDate == (DateTime)readings[52]["date_time"]);
                Assert.Null(withGaps.H2);
                Assert.Null(withGaps.TDCG);
                Assert.Equal(140, withGaps.CH4);
                Assert.Equal(530, withGaps.Load);
                Assert.Equal(58.9, withGaps.TopOilTemperature);

                // Once the readings run out the call fails with no sample, which ends the fetch.
                monitor = new CalistoR9Monitor($"127.0.0.1:{device.Port}", "1000", "secret");
                Assert.True(monitor.Connect());
                // The range starts at reading 190 and ends a day ahead. Ten samples, readings 190
                // to 199, are returned before a call fails.
                samples = Fetch(monitor, (DateTime)readings[190]["date_time"], DateTime.UtcNow.AddDays(1), out last);
                // Here lastCall is false, unlike the earlier fetch, which ended past the range end
                // with true.
                Assert.False(last);
                Assert.Equal(10, samples.Count);
            }
        }

        /// <summary>
        /// Builds one Device element per port, each named Main with user 1000.
        /// SecurityElement.Escape turns &amp; into &amp;amp; so that a password such as s&amp;cret
        /// keeps the XML valid.
        /// </summary>
        private static string ConnectionString(string password, params int[] ports) =>
            "<?xml version=\"1.0\" encoding=\"utf-8\" ?><ConnectionString>" +
            string.Concat(ports.Select(port => $"<Device fn=\"Main\" url=\"https://127.0.0.1:{port}\" user=\"1000\" password=\"{SecurityElement.Escape(password)}\" />")) +
            "</ConnectionString>";

        [Fact]
        public void CR9Connector_ListsItsInstrumentsAndRefusesUnknownOnes()
        {
            // The & in the password checks that the escaping carries it to the device intact.
            using (var device = new CalistoR9Device.CalistoR9Device(0, "1000", "s&cret"))
            {
                var guid = Guid.NewGuid();
                using (var connector = new CalistoR9ConnectorExtended(ConnectionString("s&cret", device.Port), "p", "s"))
                {
                    connector.Open();
                    // Exactly one instrument is listed. It carries the caller's guid, the fn
                    // attribute as its friendly name and the device's serial number.
                    var instrument = Assert.Single(connector.GetInstrumentsInfo(guid, "Station", "CR9"));
                    Assert.Equal("CR9-0042", instrument.SerialNumber);
                    Assert.Equal("Main", instrument.FriendlyName);
                    Assert.Equal(guid, instrument.DataSourceGuid);

                    var sample = connector.GetSample("CR9-0042", (DateTime)device.AllReadings[3]["date_time"], out var isGood);
                    Assert.True(isGood);
                    Assert.Equal(85, sample.H2);
                    // Assert.Throws matches the exact type, so an unknown serial number must raise
                    // a plain Exception, not a subtype.
                    Assert.Throws<Exception>(() => connector.GetSample("CR9-9999", DateTime.UtcNow, out _));
                }

                // With a wrong password, Open still returns normally and the device is left out of
                // the instrument list.
                using (var refused = new CalistoR9ConnectorExtended(ConnectionString("wrong", device.Port), "p", "s"))
                {
                    refused.Open();
                    Assert.Empty(refused.GetInstrumentsInfo(guid, "Station", "CR9"));
                }
            }
        }

        [Fact]
        public void CR9Connector_GivesEachInstrumentItsOwnReadings()
        {
            using (var first = new CalistoR9Device.CalistoR9Device(0, "1000", "secret"))
            using (var second = new CalistoR9Device.CalistoR9Device(0, "1000", "secret", "CR9-0043"))
            using (var connector = new CalistoR9ConnectorExtended(ConnectionString("secret", first.Port, second.Port), "p", "s"))
            {
                connector.Open();
                Assert.NotNull(connector.GetSample("CR9-0042", (DateTime)first.AllReadings[3]["date_time"], out _));

                // Each serial number must be routed to its own device. The matching date shows
                // that the sample came from the second device, not the first.
                var sample = connector.GetSample("CR9-0043", (DateTime)second.AllReadings[150]["date_time"], out var isGood);
                Assert.True(isGood);
                Assert.Equal(second.AllReadings[150]["date_time"], sample.SampledDate);
            }
        }
    }
}
