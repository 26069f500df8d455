/*
 * Passes data-loading steps to subscribers as events. Callers call the begin, add, end and clear
 * methods, and each one raises its event only when a handler is attached. Device ID, device name
 * and aerosol parameters are carried as plain auto-properties. Two event-argument classes each
 * carry one WindDataBin.
 */
using System;
using System.ComponentModel;
using LidarWare.Tools;
using Wind.Data;

namespace WindDataVisual
{
    public class DataLoadingNotifier : INotifyPropertyChanged
    {
        public event EventHandler DownloadingDataBegin;
        public event EventHandler DownloadingDataEnd;
        public event EventHandler<RawDataLoadedEventArgs> RawDataLoaded;
        public event EventHandler ClearDataRequested;

        public DataLoadingNotifier()
        {
        }

        public Guid DevID
        {
            get;
            set;
        }

        public string DevName
        {
            get;
            set;
        }

        public AlgrithmParams AerosolComputingParameter
        {
            get;
            set;
        }

        public void BeginLoadingRawData()
        {
            if (null != DownloadingDataBegin) DownloadingDataBegin(this, new EventArgs());
        }
        public void EndLoadingRawData()
        {
            if (null != DownloadingDataEnd) DownloadingDataEnd(this, new EventArgs());
        }
        /// <summary>
        /// Each call raises RawDataLoaded once, with a new args object that wraps the given data.
        /// </summary>
        public void AddRawData(WindDataBin rawData)
        {
            if (null != RawDataLoaded) RawDataLoaded(this, new RawDataLoadedEventArgs() { Data = rawData });
        }
        public void ClearData()
        {
            if (null != ClearDataRequested) ClearDataRequested(this, new EventArgs());
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged for the given name when anyone is subscribed.
        /// </summary>
        private void NotifyPropertyChanged(string name)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(name));
        }
    }

    public class RawDataLoadedEventArgs : EventArgs
    {
        public WindDataBin Data
        {
            get;set;
        }
    }

    public class DataQueryRespondEventArgs : EventArgs
    {
        public WindDataBin Data
        {
            get;
            set;
        }
    }
}
