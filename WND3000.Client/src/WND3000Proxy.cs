/*
 * Wraps a generated WCF client for the lidar service and keeps one connection in _proxy. Connect
 * builds a net.tcp endpoint from address and port, replaces any earlier client and calls the
 * service's Connect. Every other method forwards to the matching service operation only while a
 * client exists; otherwise it returns null or false, or does nothing. Disconnect closes the
 * client, aborts it if closing throws, and clears it. Exceptions from forwarded calls are not
 * caught here and reach the caller.
 */
using System;
using WND3000.Client.Service;
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace WND3000.Client
{
    /// <summary>
    /// 雷达客户端代理类
    /// </summary>
    public class WND3000Proxy
    {
        /// <summary>
        /// Null until Connect runs and again after Disconnect; all forwarding methods check it
        /// first.
        /// </summary>
        private WDLidarServiceClient _proxy;

        /// <summary>
        /// 连接雷达服务器
        /// </summary>
        /// <param name="address">地址</param>
        /// <param name="port">端口</param>
        /// <returns>雷达信息</returns>
        public WNDDAU.Data.WDLidarInfo Connect(string address, int port)
        {
            // 断开之前的代理
            if (_proxy != null)
            {
                // If Close throws, the client is aborted instead; either way _proxy is replaced a
                // few lines below.
                try
                {
                    _proxy.Close();
                    _proxy = null;
                }
                catch { _proxy.Abort(); }
            }

            string strUrl = string.Format("net.tcp://{0}:{1}/WDLidarService", address, port);
            NetTcpBinding binding = new NetTcpBinding();
            // No transport or message security is used, so the server's binding must use the same
            // mode for the channel to open.
            binding.Security.Mode = SecurityMode.None;
            // Limits are raised to int.MaxValue so large wind data blocks are not rejected by the
            // default reader and message size limits.
            binding.ReaderQuotas = new System.Xml.XmlDictionaryReaderQuotas();
            binding.ReaderQuotas.MaxArrayLength = int.MaxValue;
            binding.ReaderQuotas.MaxStringContentLength = int.MaxValue;
            binding.MaxReceivedMessageSize = int.MaxValue;
            _proxy = new WDLidarServiceClient(binding, new System.ServiceModel.EndpointAddress(strUrl));
            // If this call throws, _proxy stays set to the new client.
            return _proxy.Connect();
        }

        /// <summary>
        /// 查询雷达状况
        /// </summary>
        /// <returns>雷达状态</returns>
        public WNDDAU.Data.WDLidarStates GetLidarStates()
        {
            // A null result can mean either that there is no connection or that the service
            // returned null.
            WNDDAU.Data.WDLidarStates states = null;
            if (_proxy != null)
                states = _proxy.QueryStates();
            return states;
        }

        /// <summary>
        /// 开始数据采集和显示
        /// </summary>
        /// <param name="resolution">采样分辨率（角度）</param>
        /// <returns>是否成功</returns>
        public bool StartAcq(int resolution)
        {
            bool success = false;
            if (_proxy != null)
            {
                success = _proxy.StartAcquisition(resolution);
            }
            return success;
        }

        /// <summary>
        /// 停止数据采集和显示
        /// </summary>
        public void StopAcq()
        {
            if (_proxy != null)
                _proxy.StopAcquisition();
        }

        /// <summary>
        /// 获取当前的精细风数据的时间
        /// </summary>
        /// <returns>时间</returns>
        public DateTime? GetRealtimeDataTime()
        {
            DateTime? time = null;
            if (_proxy != null)
                time = _proxy.GetRealtimeWindTime();
            return time;
        }

        /// <summary>
        /// 获取当前的精细风数据
        /// </summary>
        /// <returns>数据块</returns>
        public Wind.Data.WindDataBin GetRealtimeData()
        {
            Wind.Data.WindDataBin bin = null;
            if (_proxy != null)
                bin = _proxy.GetRealtimeWind();
            return bin;
        }

        /// <summary>
        /// 启动一次时间段数据查询
        /// </summary>
        /// <param name="dtFrom">起始时间</param>
        /// <param name="dtTo">结束时间</param>
        public void BeginQueryWindData(DateTime dtFrom, DateTime dtTo)
        {
            // The range is only passed to the service; this class keeps no query state.
            if (_proxy != null)
                _proxy.BeginQueryRealtimeWindData(dtFrom, dtTo);
        }

        /// <summary>
        /// 读取下一个时间段的风数据，用于实时数据采集显示
        /// </summary>
        public Wind.Data.WindDataBin ReadNextRealtimeWindData()
        {
            Wind.Data.WindDataBin data = null;
            if (_proxy != null)
                data = _proxy.ReadNextRealtimeWindData();
            return data;
        }

        /// <summary>
        /// 断开客户端代理
        /// </summary>
        public void Disconnect()
        {
            if (_proxy != null)
            {
                // 通道出错时Close会抛出异常，此时放弃通道
                try { _proxy.Close(); }
                catch { _proxy.Abort(); }
                // Cleared so later calls return defaults until Connect is called again.
                _proxy = null;
            }
        }

    }
}
