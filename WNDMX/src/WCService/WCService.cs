namespace WNDMX.WCService {
    using System.ServiceModel;
    
    /// <summary>
    /// 云端服务契约（每个会话一个服务实例，登录在会话内有效）
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="WCService.IWCService", SessionMode=System.ServiceModel.SessionMode.Required)]
    public interface IWCService {
        
        /// <summary>
        /// 用用户名和密码登录
        /// </summary>
        /// <returns>登录身份信息（ID），用户名或密码错误时为 null</returns>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IWCService/Login", ReplyAction="http://tempuri.org/IWCService/LoginResponse")]
        string Login(string userName, string password);
        
        /// <summary>
        /// 用保存的身份信息（Login 返回的 ID）登录
        /// </summary>
        /// <returns>是否接受</returns>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IWCService/LoginWithID", ReplyAction="http://tempuri.org/IWCService/LoginWithIDResponse")]
        bool LoginWithID(string userName, string id);
        
        /// <summary>
        /// 访问设备
        /// </summary>
        /// <param name="devName">设备名称</param>
        /// <param name="mode">访问方式</param>
        /// <returns>设备信息，设备不存在时为 null</returns>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IWCService/AccessLidar", ReplyAction="http://tempuri.org/IWCService/AccessLidarResponse")]
        WNDDAU.Data.WDLidarInfo AccessLidar(string devName, int mode);
        
        /// <summary>
        /// 启动一次时间段数据查询（所访问的设备）
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IWCService/BeginQueryRealtimeWindData", ReplyAction="http://tempuri.org/IWCService/BeginQueryRealtimeWindDataResponse")]
        void BeginQueryRealtimeWindData(System.DateTime dtFrom, System.DateTime dtTo);
        
        /// <summary>
        /// 读取查询结果的下一个风廓线，读完时为 null
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IWCService/ReadNextRealtimeWindData", ReplyAction="http://tempuri.org/IWCService/ReadNextRealtimeWindDataResponse")]
        Wind.Data.WindDataBin ReadNextRealtimeWindData();
        
        /// <summary>
        /// 注销，结束会话
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IWCService/Logout", ReplyAction="http://tempuri.org/IWCService/LogoutResponse")]
        void Logout();
    }
    
    /// <summary>
    /// 云端服务客户端
    /// </summary>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class WCServiceClient : System.ServiceModel.ClientBase<IWCService>, IWCService {
        
        public WCServiceClient() {
        }
        
        public WCServiceClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public WCServiceClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public WCServiceClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public WCServiceClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        public string Login(string userName, string password) {
            return base.Channel.Login(userName, password);
        }
        
        public bool LoginWithID(string userName, string id) {
            return base.Channel.LoginWithID(userName, id);
        }
        
        public WNDDAU.Data.WDLidarInfo AccessLidar(string devName, int mode) {
            return base.Channel.AccessLidar(devName, mode);
        }
        
        public void BeginQueryRealtimeWindData(System.DateTime dtFrom, System.DateTime dtTo) {
            base.Channel.BeginQueryRealtimeWindData(dtFrom, dtTo);
        }
        
        public Wind.Data.WindDataBin ReadNextRealtimeWindData() {
            return base.Channel.ReadNextRealtimeWindData();
        }
        
        public void Logout() {
            base.Channel.Logout();
        }
    }
}
