// Stands in for the cloud service (WNDMX WCService), which can't be had. It hosts the IWCService
// contract on net.tcp, one service instance per session, for the users (name:password) and devices
// (name=profiles CSV file) it is given at start, and answers from those files.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.ServiceModel;
using System.Text;
using System.Threading;
using Wind.Data;
using WNDDAU.Data;
using WNDMX.WCService;

namespace MXServer
{
    /// <summary>
    /// The host, holding the users and devices it was started with.
    /// </summary>
    public class MXServiceHost : ServiceHost
    {
        public IDictionary<string, string> Users { get; private set; }
        public IDictionary<string, string> Devices { get; private set; }

        public MXServiceHost(IDictionary<string, string> users, IDictionary<string, string> devices)
            : base(typeof(MXService))
        {
            Users = users;
            Devices = devices;
        }
    }

    /// <summary>
    /// One session of the stand-in cloud service.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession)]
    public class MXService : IWCService
    {
        private string _user;
        private string _device;
        private Queue<WindDataBin> _query = new Queue<WindDataBin>();

        private static MXServiceHost Host { get { return (MXServiceHost)OperationContext.Current.Host; } }

        /// <summary>
        /// The ID handed out for a user: a hash of the name and password, so no password travels later.
        /// </summary>
        public static string MakeID(string userName, string password)
        {
            using (var sha = SHA256.Create())
                return Convert.ToBase64String(sha.ComputeHash(Encoding.UTF8.GetBytes(userName + ":" + password)));
        }

        public string Login(string userName, string password)
        {
            string known;
            _user = userName != null && Host.Users.TryGetValue(userName, out known) && known == password ? userName : null;
            return _user == null ? null : MakeID(userName, password);
        }

        public bool LoginWithID(string userName, string id)
        {
            string known;
            _user = userName != null && Host.Users.TryGetValue(userName, out known) && MakeID(userName, known) == id ? userName : null;
            return _user != null;
        }

        public WDLidarInfo AccessLidar(string devName, int mode)
        {
            CheckLogin();
            _device = devName != null && Host.Devices.ContainsKey(devName) ? devName : null;
            return _device == null ? null : new WDLidarInfo() { Name = devName };
        }

        public void BeginQueryRealtimeWindData(DateTime dtFrom, DateTime dtTo)
        {
            CheckLogin();
            if (_device == null) throw new FaultException("no device accessed");
            _query = new Queue<WindDataBin>(ProfileCsv.ProfileFile.Load(Host.Devices[_device])
                .Where(bin => bin.AcquiredTime >= dtFrom && bin.AcquiredTime <= dtTo));
        }

        public WindDataBin ReadNextRealtimeWindData()
        {
            CheckLogin();
            return _query.Count > 0 ? _query.Dequeue() : null;
        }

        public void Logout()
        {
            _user = null;
            _device = null;
            _query.Clear();
        }

        private void CheckLogin()
        {
            if (_user == null) throw new FaultException("not logged in");
        }
    }

    public static class Program
    {
        /// <summary>
        /// Hosts the stand-in at url (e.g. net.tcp://localhost:34580/WCService) and opens it.
        /// </summary>
        public static ServiceHost Start(string url, IDictionary<string, string> users, IDictionary<string, string> devices)
        {
            NetTcpBinding binding = new NetTcpBinding();
            binding.Security.Mode = SecurityMode.None;
            binding.ReaderQuotas = new System.Xml.XmlDictionaryReaderQuotas();
            binding.ReaderQuotas.MaxArrayLength = int.MaxValue;
            binding.ReaderQuotas.MaxStringContentLength = int.MaxValue;
            binding.MaxReceivedMessageSize = int.MaxValue;
            var host = new MXServiceHost(users, devices);
            host.AddServiceEndpoint(typeof(IWCService), binding, url);
            host.Open();
            return host;
        }

        /// <summary>
        /// MXServer.exe URL [--user name:password]... [--device name=profiles.csv]...
        /// </summary>
        public static void Main(string[] args)
        {
            var users = new Dictionary<string, string>();
            var devices = new Dictionary<string, string>();
            for (int i = 1; i + 1 < args.Length; i += 2)
            {
                string[] pair = args[i + 1].Split(new[] { args[i] == "--user" ? ':' : '=' }, 2);
                (args[i] == "--user" ? users : devices)[pair[0]] = pair[1];
            }
            Start(args[0], users, devices);
            Console.WriteLine("MXServer (cloud stand-in) listening at {0}", args[0]);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
