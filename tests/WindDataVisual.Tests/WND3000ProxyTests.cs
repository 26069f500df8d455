/*
 * Drives WND3000Proxy against a LidarHost in the same process. It covers connecting, states,
 * realtime reads, a time-range query and a second session, plus the error when nothing listens.
 * The realtime order is checked against a CSV that lists 12:00:20 before 12:00:10, so it proves
 * the profiles are sorted by time.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Wind.Data;
using WND3000.Client;
using WND3000Server;
using WNDDAU.Data;
using Xunit;

// Mono's WCF reads its configuration and runs its listeners without guarding against a second
// host starting at the same time, so the test classes run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace WindDataVisual.Tests
{
    public class WND3000ProxyTests
    {
        [Fact]
        public void ProxyReadsStatesRealtimeAndQueriedProfilesFromTheLidarStandIn()
        {
            string csv = Path.GetTempFileName();
            // The two 12:00:00 rows make one profile with two gates.
            File.WriteAllLines(csv, new[] { "time,range,direction,speed,vertical,snr",
                "2026-12-01 12:00:00,100,180,5,0.1,-12", "2026-12-01 12:00:00,200,185,6,0.2,-15",
                "2026-12-01 12:00:20,100,182,6,0,-14", "2026-12-01 12:00:10,100,181,5.5,0,-13",
                "2026-12-01 12:00:30,100,183,6.5,0,-15" });
            DateTime t0 = new DateTime(2026, 12, 1, 12, 0, 0);
            // The name lidar1 replaces the temp file name as the device name and is what the
            // MD5-derived DevID is hashed from.
            LidarHost host = LidarHost.Start(csv, 34571, "lidar1");
            try
            {
                WND3000Proxy proxy = new WND3000Proxy(), other = new WND3000Proxy();
                WDLidarInfo info = proxy.Connect("localhost", 34571);
                Assert.Equal("lidar1", info.Name);
                Assert.NotEqual(Guid.Empty, info.DevID);
                WDLidarStates states = proxy.GetLidarStates();
                Assert.Equal(CoreConnectionState.Connected, states.ConnectionState);
                Assert.Equal(ItemStatu.Idle, states.AcquisitionStatu);
                // Before StartAcq the session is Idle, so no realtime profile is given.
                Assert.Null(proxy.GetRealtimeData());

                Assert.True(proxy.StartAcq(30));
                states = proxy.GetLidarStates();
                Assert.Equal(ItemStatu.Running, states.AcquisitionStatu);
                Assert.Equal(30f, states.Resolution);
                // GetRealtimeDataTime only peeks at the current profile; GetRealtimeData returns
                // that same profile and then moves past it.
                Assert.Equal(t0, proxy.GetRealtimeDataTime());
                WindDataBin bin = proxy.GetRealtimeData();
                Assert.Equal(t0, bin.AcquiredTime);
                Assert.Equal(2, bin.NumberOfDoors);
                // Gate 1 is the 200 row of the first profile.
                WindRawData gate = bin.Data.ToWindRawDataArray()[1];
                Assert.Equal(new[] { 200f, 185f, 6f, 0.2f, -15f },
                    new[] { gate.Range, gate.WindDirection, gate.WindSpeed, gate.VerticalAirFlow, gate.WindSNR });
                // The next profile is 12:00:10, the earlier time, even though the file lists it
                // after 12:00:20.
                Assert.Equal(t0.AddSeconds(10), proxy.GetRealtimeDataTime());
                Assert.Equal(t0.AddSeconds(10), proxy.GetRealtimeData().AcquiredTime);
                // sessions keep their own state
                other.Connect("localhost", 34571);
                Assert.Equal(ItemStatu.Idle, other.GetLidarStates().AcquisitionStatu);
                other.Disconnect();
                proxy.StopAcq();
                Assert.Equal(ItemStatu.Idle, proxy.GetLidarStates().AcquisitionStatu);
                // Once stopped, the current time is null because realtime reads need a running
                // acquisition.
                Assert.Null(proxy.GetRealtimeDataTime());

                // The query needs no acquisition and includes both ends, 10 s and 20 s, while
                // leaving out 0 s and 30 s.
                proxy.BeginQueryWindData(t0.AddSeconds(10), t0.AddSeconds(20));
                List<DateTime> times = new List<DateTime>();
                for (WindDataBin d; (d = proxy.ReadNextRealtimeWindData()) != null; )
                    times.Add(d.AcquiredTime);
                Assert.Equal(new[] { t0.AddSeconds(10), t0.AddSeconds(20) }, times);
                proxy.Disconnect();
                // After Disconnect, GetLidarStates gives null instead of throwing.
                Assert.Null(proxy.GetLidarStates());
            }
            finally
            {
                host.Close();
                File.Delete(csv);
            }
        }

        [Fact]
        public void ConnectThrowsConnectionRefusedWhenNothingListens()
        {
            // Port 0 lets the system choose a free port, and stopping the listener leaves nothing
            // listening there.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            // Mono's WCF lets the socket error through (.NET Framework wraps it in EndpointNotFoundException)
            SocketException ex = Assert.Throws<SocketException>(() => new WND3000Proxy().Connect("localhost", port));
            Assert.Equal(SocketError.ConnectionRefused, ex.SocketErrorCode);
        }
    }
}
