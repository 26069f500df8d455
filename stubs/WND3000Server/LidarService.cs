// Stand-in for the WND3000 lidar (a device that can't be had): one client session of the lidar
// service, answering from the profiles of the host's CSV file.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using Wind.Data;
using WND3000.Client.Service;
using WNDDAU.Data;

namespace WND3000Server
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession)]
    public class LidarService : IWDLidarService
    {
        private readonly LidarHost _host = (LidarHost)OperationContext.Current.Host;
        private readonly WDLidarStates _states = new WDLidarStates();

        /// <summary>
        /// Index of the current realtime profile: GetRealtimeWindTime gives its time,
        /// GetRealtimeWind gives it and moves to the next one
        /// </summary>
        private int _current;

        private Queue<WindDataBin> _query = new Queue<WindDataBin>();

        public WDLidarInfo Connect()
        {
            _states.ConnectionState = CoreConnectionState.Connected;
            _states.IsReady = true;
            return _host.CreateInfo();
        }

        public WDLidarStates QueryStates()
        {
            return _states;
        }

        public bool StartAcquisition(int resolution)
        {
            _states.Resolution = resolution;
            _states.AcquisitionStatu = ItemStatu.Running;
            _current = 0;
            return true;
        }

        public void StopAcquisition()
        {
            _states.AcquisitionStatu = ItemStatu.Idle;
        }

        /// <summary>
        /// The current profile, or null when not acquiring or past the last profile
        /// </summary>
        private WindDataBin Current
        {
            get
            {
                if (_states.AcquisitionStatu != ItemStatu.Running || _current >= _host.Profiles.Count)
                    return null;
                return _host.Profiles[_current];
            }
        }

        public WindDataBin GetRealtimeWind()
        {
            WindDataBin bin = Current;
            if (bin != null)
                _current++;
            return bin;
        }

        public DateTime? GetRealtimeWindTime()
        {
            WindDataBin bin = Current;
            return bin == null ? (DateTime?)null : bin.AcquiredTime;
        }

        public void BeginQueryRealtimeWindData(DateTime dtFrom, DateTime dtTo)
        {
            _query = new Queue<WindDataBin>(_host.Profiles.Where(p => p.AcquiredTime >= dtFrom && p.AcquiredTime <= dtTo));
        }

        public WindDataBin ReadNextRealtimeWindData()
        {
            return _query.Count > 0 ? _query.Dequeue() : null;
        }
    }
}
