// Stand-in for the WND3000 lidar (a device that can't be had): the net.tcp host of the lidar
// service, holding the profiles of a CSV file and the device info derived from the file name.
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.ServiceModel;
using System.Text;
using Wind.Data;
using WND3000.Client.Service;
using WNDDAU.Data;

namespace WND3000Server
{
    public class LidarHost : ServiceHost
    {
        /// <summary>
        /// The profiles of the CSV file, in time order
        /// </summary>
        public List<WindDataBin> Profiles { get; private set; }

        /// <summary>
        /// Device name; DevID is derived from it
        /// </summary>
        public string DeviceName { get; private set; }

        private LidarHost(string csvPath, string name)
            : base(typeof(LidarService))
        {
            Profiles = ProfileCsv.ProfileFile.Load(csvPath);
            DeviceName = name ?? Path.GetFileNameWithoutExtension(csvPath);
        }

        /// <summary>
        /// Hosts the lidar service at net.tcp://localhost:PORT/WDLidarService and opens it
        /// </summary>
        public static LidarHost Start(string csvPath, int port, string name = null)
        {
            LidarHost host = new LidarHost(csvPath, name);
            NetTcpBinding binding = new NetTcpBinding();
            binding.Security.Mode = SecurityMode.None;
            binding.ReaderQuotas = new System.Xml.XmlDictionaryReaderQuotas();
            binding.ReaderQuotas.MaxArrayLength = int.MaxValue;
            binding.ReaderQuotas.MaxStringContentLength = int.MaxValue;
            binding.MaxReceivedMessageSize = int.MaxValue;
            host.AddServiceEndpoint(typeof(IWDLidarService), binding,
                string.Format("net.tcp://localhost:{0}/WDLidarService", port));
            host.Open();
            return host;
        }

        /// <summary>
        /// The device info answered by Connect
        /// </summary>
        public WDLidarInfo CreateInfo()
        {
            using (MD5 md5 = MD5.Create())
            {
                return new WDLidarInfo()
                {
                    DevID = new Guid(md5.ComputeHash(Encoding.UTF8.GetBytes(DeviceName))),
                    Name = DeviceName,
                    Model = "WND3000"
                };
            }
        }
    }
}
