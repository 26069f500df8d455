namespace WND3000.Client.Service {
    using System.ServiceModel;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="Service.IWDLidarService")]
    public interface IWDLidarService {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IWDLidarService/Connect", ReplyAction="http://tempuri.org/IWDLidarService/ConnectResponse")]
        WNDDAU.Data.WDLidarInfo Connect();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IWDLidarService/QueryStates", ReplyAction="http://tempuri.org/IWDLidarService/QueryStatesResponse")]
        WNDDAU.Data.WDLidarStates QueryStates();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IWDLidarService/StartAcquisition", ReplyAction="http://tempuri.org/IWDLidarService/StartAcquisitionResponse")]
        bool StartAcquisition(int resolution);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IWDLidarService/StopAcquisition", ReplyAction="http://tempuri.org/IWDLidarService/StopAcquisitionResponse")]
        void StopAcquisition();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IWDLidarService/GetRealtimeWind", ReplyAction="http://tempuri.org/IWDLidarService/GetRealtimeWindResponse")]
        Wind.Data.WindDataBin GetRealtimeWind();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IWDLidarService/GetRealtimeWindTime", ReplyAction="http://tempuri.org/IWDLidarService/GetRealtimeWindTimeResponse")]
        System.Nullable<System.DateTime> GetRealtimeWindTime();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IWDLidarService/BeginQueryRealtimeWindData", ReplyAction="http://tempuri.org/IWDLidarService/BeginQueryRealtimeWindDataResponse")]
        void BeginQueryRealtimeWindData(System.DateTime dtFrom, System.DateTime dtTo);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IWDLidarService/ReadNextRealtimeWindData", ReplyAction="http://tempuri.org/IWDLidarService/ReadNextRealtimeWindDataResponse")]
        Wind.Data.WindDataBin ReadNextRealtimeWindData();
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class WDLidarServiceClient : System.ServiceModel.ClientBase<IWDLidarService>, IWDLidarService {
        
        public WDLidarServiceClient() {
        }
        
        public WDLidarServiceClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public WDLidarServiceClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public WDLidarServiceClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public WDLidarServiceClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        public WNDDAU.Data.WDLidarInfo Connect() {
            return base.Channel.Connect();
        }

        public WNDDAU.Data.WDLidarStates QueryStates() {
            return base.Channel.QueryStates();
        }
        
        public bool StartAcquisition(int resolution) {
            return base.Channel.StartAcquisition(resolution);
        }
        
        public void StopAcquisition() {
            base.Channel.StopAcquisition();
        }
        
        public Wind.Data.WindDataBin GetRealtimeWind() {
            return base.Channel.GetRealtimeWind();
        }
        
        public System.Nullable<System.DateTime> GetRealtimeWindTime() {
            return base.Channel.GetRealtimeWindTime();
        }
        
        public void BeginQueryRealtimeWindData(System.DateTime dtFrom, System.DateTime dtTo) {
            base.Channel.BeginQueryRealtimeWindData(dtFrom, dtTo);
        }
        
        public Wind.Data.WindDataBin ReadNextRealtimeWindData() {
            return base.Channel.ReadNextRealtimeWindData();
        }
    }
}
