/*
 * Tests ValratoConnector, using the real ProtocolFactory, against a local device created for each
 * test and shut down by Dispose. Connect picks a communicator class from the device's generation
 * and firmware. It records that class with the serial, model, address, port and clock in
 * GetMonitorInfo, and the sample calls then read databank positions through it. The tests walk
 * positions 8 down to 1 and check how each flag sets values and comments. They also check that
 * sample times shift by the offset from IServerTime, and that a connection can be rebuilt from the
 * recorded class name.
 */
using GalneRo;
using GalneRo.CommandSets;
using GalneRo.Protocol;
using System;
using System.Collections.Generic;
using Xunit;

namespace GalneRo.Tests
{
    /// <summary>
    /// ValratoConnector with the real ProtocolFactory against the legacy monitor
    /// stand-in, whose databank holds the eight rows of stubs/ValratoDevice/samples.csv.
    /// </summary>
    public class ConnectorTests : IDisposable
    {
        /// <summary>
        /// xUnit creates this class once per test, so every test gets a fresh device on its own
        /// port.
        /// </summary>
        private readonly ValratoDevice.ValratoDevice device = new ValratoDevice.ValratoDevice(0, false);

        public void Dispose() => device.Dispose();

        private static ValratoConnector Connect(ValratoDevice.ValratoDevice device, int connType, IServerTime time = null)
        {
            // The fourth argument is true only when no IServerTime is supplied, so a test that
            // passes FixedServerTime connects with it false.
            var connector = new ValratoConnector(new ProtocolFactory(), time ?? new ServerTime());
            Assert.True(connector.Connect("127.0.0.1", device.Port, connType, time == null));
            return connector;
        }

        [Theory]
        [InlineData(0)]
        [InlineData(1)]
        public void Connect_OldGeneration_GivesMonitorInfo(int connType)
        {
            var info = Connect(device, connType).GetMonitorInfo();

            Assert.Equal("VR-1001", info.SerialNumber);
            Assert.Equal("VALRATO", info.Model);
            Assert.Equal("127.0.0.1", info.IP);
            Assert.Equal(device.Port, info.Port);
            Assert.Equal(connType, info.ConnectionType);
            Assert.Equal(typeof(OldGenMonitorCommunicator_2_83).FullName, info.CommunicatorClass);
            // InstrumentTime must lie within a minute either side of the test's clock.
            Assert.InRange(info.InstrumentTime, DateTime.UtcNow.AddMinutes(-1), DateTime.UtcNow.AddMinutes(1));
        }

        [Fact]
        public void Connect_NewGeneration_FallsBackToTheNewCommandSet()
        {
            using (var newGen = new ValratoDevice.ValratoDevice(0, true))
            {
                var connector = Connect(newGen, 0);
                // A new-generation device makes Connect settle on the new command set rather than
                // the old one.
                Assert.Equal(typeof(NewGenMonitorCommunicator_1_81).FullName, connector.GetMonitorInfo().CommunicatorClass);
                Assert.Equal("VRM-2001", connector.GetMonitorInfo().SerialNumber);

                // Asking for the sample before position 9 gives position 8, the newest of the
                // eight rows.
                Assert.True(connector.GetSampleBefore(9, out var sample));
                Assert.Equal(8, sample.Index);
                Assert.Equal(120, sample.H2);
            }
        }

        [Fact]
        public void GetSampleAfter_ReadsTheFirstSampleAfterTheTime()
        {
            var connector = Connect(device, 0);

            // The connector asks for 15 minutes past the time given, so this lands on position 3.
            Assert.True(connector.GetSampleAfter(device.SampleDates[2].AddMinutes(-16), false, out var sample));

            Assert.Equal(3, sample.Index);
            Assert.Equal(device.SampleDates[2], sample.SampledDate);
            Assert.Equal(55, sample.H2);
            Assert.Equal(0, sample.C2H2);                       // flag 2: below detection limit
            Assert.Equal("C2H2 (LDL)" + Environment.NewLine, sample.Comments);
            Assert.Equal(437, sample.TDCG.Value, 6);            // 0.0437 scaled by 10000
            Assert.Equal(122, sample.THCG.Value, 6);
            Assert.Equal(51.3, sample.TopOilTemperature);
        }

        [Fact]
        public void GetSampleAfter_NothingNewer_GivesNullSample()
        {
            var connector = Connect(device, 0);

            // With no sample newer than the time, the call still succeeds but the sample is null;
            // that null is what ends a paging loop.
            Assert.True(connector.GetSampleAfter(DateTime.UtcNow.AddDays(1), false, out var sample));
            Assert.Null(sample);

            // Asked to ignore that check, it hands back the newest sample.
            Assert.True(connector.GetSampleAfter(DateTime.UtcNow.AddDays(1), true, out sample));
            // Position 8 is the newest row.
            Assert.Equal(8, sample.Index);
        }

        [Fact]
        public void GetSampleBefore_WalksBackToTheStartOfTheDatabank()
        {
            var connector = Connect(device, 1);
            var samples = new Dictionary<int, MonitorSample>();

            // Ignoring the time check starts the walk at the newest sample.
            Assert.True(connector.GetSampleAfter(DateTime.UtcNow, true, out var sample));
            while (sample != null)
            {
                samples.Add(sample.Index, sample);
                // Every step must succeed. The walk ends when the step before position 1 gives a
                // null sample, and Add would throw if a position came back twice.
                Assert.True(connector.GetSampleBefore(sample.Index, out sample));
            }

            Assert.Equal(new[] { 8, 7, 6, 5, 4, 3, 2, 1 }, samples.Keys);
            Assert.Equal(5200, samples[7].C2H4);                // flag 3: kept, over the range
            Assert.Equal("C2H4 (TOR)" + Environment.NewLine, samples[7].Comments);
            Assert.Null(samples[6].H2);                         // flag 0: dropped
            Assert.Equal(160, samples[6].CH4);
            Assert.Null(samples[5].H2);                         // INIT
            Assert.Null(samples[5].Comments);
            // Position 1 carries SampleDates[0], so SampleDates is in databank order, oldest
            // first.
            Assert.Equal(device.SampleDates[0], samples[1].SampledDate);
        }

        private class FixedServerTime : IServerTime
        {
            /// <summary>
            /// A public field, so each test sets the server time it wants the connector to see.
            /// </summary>
            public DateTime Time;
            public DateTime GetServerTime() => Time;
        }

        [Fact]
        public void Samples_AreShiftedByTheClockOffset()
        {
            // A server clock two hours ahead gives an adjustment of about 120 minutes. The range
            // allows for the time that passes between the two clock reads.
            var connector = Connect(device, 0, new FixedServerTime { Time = DateTime.UtcNow.AddHours(2) });
            Assert.InRange(connector.GetMonitorInfo().TimeAdjustment, TimeSpan.FromMinutes(119), TimeSpan.FromMinutes(121));

            Assert.True(connector.GetSampleBefore(4, out var sample));
            // GetSampleBefore(4) gives position 3, whose device date is SampleDates[2], so the
            // difference must equal the adjustment exactly.
            Assert.Equal(connector.GetMonitorInfo().TimeAdjustment, sample.SampledDate - device.SampleDates[2]);
        }

        [Fact]
        public void ConnectDirectly_RebuildsTheRecordedCommunicator()
        {
            var connector = Connect(device, 0);
            // Only the communicator's full type name is kept. After Dispose, ConnectDirectly
            // rebuilds the communicator by that name and takes the same device port.
            var communicator = connector.GetMonitorInfo().CommunicatorClass;
            connector.Dispose();

            Assert.True(connector.ConnectDirectly("127.0.0.1", device.Port, 0, communicator));
            Assert.True(connector.GetSampleBefore(3, out var sample));
            // The sample before position 3 is position 2.
            Assert.Equal(14, sample.H2);

            // A fresh connector has no monitor info, so its samples keep the device's time.
            var fresh = new ValratoConnector(new ProtocolFactory(), new ServerTime());
            Assert.True(fresh.ConnectDirectly("127.0.0.1", device.Port, 0, communicator));
            Assert.True(fresh.GetSampleBefore(3, out sample));
            // SampleDates[1] is position 2's own date, unshifted.
            Assert.Equal(device.SampleDates[1], sample.SampledDate);

            // A type name that matches no communicator makes ConnectDirectly return false rather
            // than throw.
            Assert.False(new ValratoConnector(new ProtocolFactory(), new ServerTime())
                .ConnectDirectly("127.0.0.1", device.Port, 0, "GalneRo.CommandSets.NoSuchCommunicator"));
        }

        [Fact]
        public void DisconnectThenDispose_ClosesAndLetsConnectDetectAgain()
        {
            var connector = Connect(device, 0);

            Assert.True(connector.Disconnect());
            // After Disconnect, sample calls return false until Connect is called again.
            Assert.False(connector.GetSampleBefore(3, out _));
            Assert.True(connector.Connect("127.0.0.1", device.Port, 0, true));
            Assert.True(connector.GetSampleBefore(3, out var sample));

            // The same connector object can connect again after Dispose, and position 2 comes back
            // as before.
            connector.Dispose();
            Assert.True(connector.Connect("127.0.0.1", device.Port, 0, true));
            Assert.True(connector.GetSampleBefore(3, out sample));
            Assert.Equal(2, sample.Index);
        }

        [Fact]
        public void Connect_ToAnotherMonitor_DetectsItAgain()
        {
            using (var newGen = new ValratoDevice.ValratoDevice(0, true))
            {
                var connector = Connect(device, 0);
                // Connecting an already connected connector to another port replaces both the
                // communicator and the monitor info.
                Assert.True(connector.Connect("127.0.0.1", newGen.Port, 0, true));

                Assert.Equal("VRM-2001", connector.GetMonitorInfo().SerialNumber);
                Assert.Equal(typeof(NewGenMonitorCommunicator_1_81).FullName, connector.GetMonitorInfo().CommunicatorClass);
            }
        }
    }
}
