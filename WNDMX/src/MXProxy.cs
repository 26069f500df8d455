/*
 * Wraps the generated WCF client for the cloud service. Login sends a user name and password and,
 * on success, writes the name and the returned ID to IDInfoFile; Connect later replays that pair
 * through LoginWithID. Both go through Open, which ends any current session, builds an unsecured
 * net.tcp binding with short timeouts, and keeps the client in Client only when the service
 * accepts. Timeouts, WCF communication errors and socket errors come back as LoginResult values
 * instead of being thrown.
 */
using System;
using System.IO;
using System.Net.Sockets;
using System.ServiceModel;
using WNDMX.WCService;

namespace WNDMX
{
    /// <summary>
    /// 云端客户端代理类
    /// </summary>
    public class MXProxy
    {
        /// <summary>
        /// 云端服务地址，如 net.tcp://host:port/WCService
        /// </summary>
        public string ServiceURL { get; set; }

        /// <summary>
        /// 用户名（CheckIDInfo 或登录成功后设置）
        /// </summary>
        public string UserName { get; private set; }

        /// <summary>
        /// 保存登录身份信息的文件，默认为 应用程序数据目录/WNDMX/idinfo
        /// </summary>
        public string IDInfoFile { get; set; }

        /// <summary>
        /// 服务客户端（Connect 或 Login 成功后设置）
        /// </summary>
        public WCServiceClient Client { get; private set; }

        public MXProxy()
        {
            // Both ReadIDInfo and Login use this path, so changing it before Login or Connect
            // redirects both the read and the write.
            IDInfoFile = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "WNDMX", "idinfo");
        }

        /// <summary>
        /// 检查是否保存了登录身份信息，有则设置 UserName
        /// </summary>
        /// <returns>是否已保存</returns>
        public bool CheckIDInfo()
        {
            string[] info = ReadIDInfo();
            if (info == null) return false;
            UserName = info[0];
            return true;
        }

        /// <summary>
        /// 用用户名和密码登录云端，成功时保存服务返回的身份信息（不保存密码）
        /// </summary>
        /// <param name="userName">用户名</param>
        /// <param name="password">密码</param>
        /// <returns>登录结果</returns>
        public LoginResult Login(string userName, string password)
        {
            return Open(client =>
            {
                string id = client.Login(userName, password);
                // A null or empty ID counts as a rejection, which Open reports as InvalidUserName.
                if (string.IsNullOrEmpty(id)) return false;
                // Creates the folder on the first save; Directory.CreateDirectory does nothing if
                // the folder already exists.
                Directory.CreateDirectory(Path.GetDirectoryName(IDInfoFile));
                // The file holds two lines, the user name and then the ID. ReadIDInfo accepts it
                // only if both lines are non-empty.
                File.WriteAllLines(IDInfoFile, new[] { userName, id });
                UserName = userName;
                return true;
            });
        }

        /// <summary>
        /// 用保存的身份信息登录云端，成功时设置 Client
        /// </summary>
        /// <returns>登录结果</returns>
        public LoginResult Connect()
        {
            string[] info = ReadIDInfo();
            if (info == null) return LoginResult.NeedLogin;
            // UserName is taken from the file before the service answers, so it keeps the saved
            // name even when Connect fails.
            UserName = info[0];
            return Open(client => client.LoginWithID(info[0], info[1]));
        }

        /// <summary>
        /// 注销，结束会话（保留保存的身份信息）
        /// </summary>
        public void Logout()
        {
            if (Client == null) return;
            try
            {
                // If either call throws, the channel is aborted instead. In both cases Client is
                // cleared afterwards.
                Client.Logout();
                Client.Close();
            }
            catch
            {
                Drop(Client);
            }
            Client = null;
        }

        /// <summary>
        /// 打开到 ServiceURL 的会话并登录，接受时保留为 Client
        /// </summary>
        private LoginResult Open(Func<WCServiceClient, bool> login)
        {
            // Any previous session is ended first, so a failed Open leaves Client null rather than
            // keeping the old client.
            Logout();
            NetTcpBinding binding = new NetTcpBinding();
            binding.Security.Mode = SecurityMode.None;
            // The quotas are raised to int.MaxValue so that large replies, such as wind data
            // blocks, are not rejected by the default limits.
            binding.ReaderQuotas = new System.Xml.XmlDictionaryReaderQuotas();
            binding.ReaderQuotas.MaxArrayLength = int.MaxValue;
            binding.ReaderQuotas.MaxStringContentLength = int.MaxValue;
            binding.MaxReceivedMessageSize = int.MaxValue;
            // 短超时：服务连接不上或应答太迟时尽快报告网络超时
            binding.OpenTimeout = TimeSpan.FromSeconds(5);
            // The binding stays with the client, so SendTimeout also limits every later call made
            // through Client.
            binding.SendTimeout = TimeSpan.FromSeconds(10);
            WCServiceClient client = new WCServiceClient(binding, new EndpointAddress(ServiceURL));
            try
            {
                if (login(client))
                {
                    Client = client;
                    return LoginResult.Success;
                }
                Drop(client);
                return LoginResult.InvalidUserName;
            }
            catch (Exception ex) when (ex is TimeoutException || ex is CommunicationException || ex is SocketException)
            {
                Drop(client);
                // FaultException derives from CommunicationException, so a fault sent back by the
                // service counts as rejected credentials, while other communication failures count
                // as a timeout. Other exceptions, such as file errors while saving, propagate to
                // the caller.
                return ex is FaultException ? LoginResult.InvalidUserName : LoginResult.NetworkTimeOut;
            }
        }

        /// <summary>
        /// 放弃客户端（通道可能从未建立，放弃时的异常不再报告）
        /// </summary>
        private static void Drop(WCServiceClient client)
        {
            // The channel may never have opened, so any error from Abort is swallowed.
            try { client.Abort(); }
            catch { }
        }

        /// <summary>
        /// 读取保存的身份信息：用户名和 ID，没有时为 null
        /// </summary>
        private string[] ReadIDInfo()
        {
            if (!File.Exists(IDInfoFile)) return null;
            string[] lines = File.ReadAllLines(IDInfoFile);
            // A file with fewer than two lines, or with an empty name or ID, is treated as
            // missing, which makes Connect return NeedLogin. Lines after the second are ignored.
            if (lines.Length < 2 || lines[0].Length == 0 || lines[1].Length == 0) return null;
            return lines;
        }
    }
}
