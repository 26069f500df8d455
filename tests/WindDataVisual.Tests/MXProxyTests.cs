/*
 * Runs the MXProxy login, connect, query and logout flow against MXServer hosts started in-process
 * with an account map and a device map. Every test instance gets its own temp folder holding the
 * profile CSV and the saved login file, and Dispose removes it. Each host is closed in a finally
 * block, so a failed assertion does not keep its fixed port held for the next start.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using WNDMX;
using Xunit;

namespace WindDataVisual.Tests
{
    /// <summary>
    /// The cloud client MXProxy against the cloud stand-in (stubs/MXServer) hosted in-process.
    /// </summary>
    public class MXProxyTests : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "mxproxy-" + Guid.NewGuid().ToString("N"));
        private readonly string _csv;

        public MXProxyTests()
        {
            Directory.CreateDirectory(_dir);
            _csv = Path.Combine(_dir, "profiles.csv");
            // Two rows share 10:00, and the others fall at 10:10 and 10:20 with one row each.
            File.WriteAllLines(_csv, new[]
            {
                "time,range,direction,speed,vertical,snr",
                "2024-05-01 10:00:00,50,90,3.5,0.1,12",
                "2024-05-01 10:00:00,100,95,4.0,0.2,10",
                "2024-05-01 10:10:00,50,180,5.0,-0.1,11",
                "2024-05-01 10:20:00,50,270,6.0,0.0,9",
            });
        }

        public void Dispose()
        {
            Directory.Delete(_dir, true);
        }

        private MXProxy NewProxy(string url)
        {
            // Proxies made in the same test share the saved login file, which is how a fresh proxy
            // finds an earlier login.
            return new MXProxy() { ServiceURL = url, IDInfoFile = Path.Combine(_dir, "WNDMX", "idinfo") };
        }

        /// <summary>
        /// Reads the arguments as key, value pairs. A repeated key keeps the later value, and no
        /// arguments give an empty map.
        /// </summary>
        private static Dictionary<string, string> Map(params string[] kv)
        {
            var map = new Dictionary<string, string>();
            for (int i = 0; i < kv.Length; i += 2) map[kv[i]] = kv[i + 1];
            return map;
        }

        [Fact]
        public void MXProxy_LogsInConnectsQueriesAndLogsOut()
        {
            const string url = "net.tcp://localhost:34581/WCService";
            var host = MXServer.Program.Start(url, Map("alice", "s3cret"), Map("WND-01", _csv));
            try
            {
                var proxy = NewProxy(url);
                // No login has been saved yet, so Connect asks for one.
                Assert.False(proxy.CheckIDInfo());
                Assert.Equal(LoginResult.NeedLogin, proxy.Connect());

                // A wrong password is reported as InvalidUserName and saves nothing.
                Assert.Equal(LoginResult.InvalidUserName, proxy.Login("alice", "wrong"));
                Assert.False(proxy.CheckIDInfo());
                Assert.Equal(LoginResult.Success, proxy.Login("alice", "s3cret"));
                proxy.Logout();
                // The saved login file must not hold the password as plain text.
                Assert.DoesNotContain("s3cret", File.ReadAllText(proxy.IDInfoFile));

                // A new proxy restores the user name from the file and connects without calling
                // Login.
                var fresh = NewProxy(url);
                Assert.True(fresh.CheckIDInfo());
                Assert.Equal("alice", fresh.UserName);
                Assert.Equal(LoginResult.Success, fresh.Connect());
                Assert.Null(fresh.Client.AccessLidar("WND-99", 1));
                Assert.Equal("WND-01", fresh.Client.AccessLidar("WND-01", 1).Name);

                // The window from 10:05 to 10:20 leaves out the 10:00 profile and takes 10:20 at
                // its closed end.
                fresh.Client.BeginQueryRealtimeWindData(new DateTime(2024, 5, 1, 10, 5, 0), new DateTime(2024, 5, 1, 10, 20, 0));
                var bins = new List<Wind.Data.WindDataBin>();
                for (var bin = fresh.Client.ReadNextRealtimeWindData(); bin != null; bin = fresh.Client.ReadNextRealtimeWindData())
                    bins.Add(bin);
                Assert.Equal(new[] { new DateTime(2024, 5, 1, 10, 10, 0), new DateTime(2024, 5, 1, 10, 20, 0) },
                    bins.Select(b => b.AcquiredTime));
                // Byte offset 4 is the second four-byte float of the first gate, the direction 180
                // of the 10:10 row.
                Assert.Equal(180f, BitConverter.ToSingle(bins[0].Data, 4));

                // Logout drops the client but keeps the login file, which a newer proxy still
                // finds.
                fresh.Logout();
                Assert.Null(fresh.Client);
                Assert.True(NewProxy(url).CheckIDInfo());
            }
            finally
            {
                host.Close();
            }
        }

        [Fact]
        public void MXProxy_Connect_RefusedIDOrNoService()
        {
            const string url = "net.tcp://localhost:34582/WCService";
            var host = MXServer.Program.Start(url, Map("alice", "s3cret"), Map());
            try
            {
                Assert.Equal(LoginResult.Success, NewProxy(url).Login("alice", "s3cret"));
            }
            finally
            {
                host.Close();
            }

            // The same address now knows only another account, so the login saved just before is
            // refused on Connect.
            host = MXServer.Program.Start(url, Map("bob", "pw"), Map());
            try
            {
                Assert.Equal(LoginResult.InvalidUserName, NewProxy(url).Connect());
            }
            finally
            {
                host.Close();
            }

            // With no host at the address, Connect reports NetworkTimeOut rather than throwing.
            Assert.Equal(LoginResult.NetworkTimeOut, NewProxy(url).Connect());
        }
    }
}
