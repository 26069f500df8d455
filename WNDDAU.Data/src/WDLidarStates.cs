/*
 * Holds the live operating state of a lidar unit as bindable properties: readiness, laser
 * temperatures and current, error byte, frequency, energy, connection and acquisition status,
 * location, resolution and storage used. Each setter raises PropertyChanged with its property name
 * only when the new value differs from the stored one. Float readings start as NaN and the
 * statuses start as Closed and Idle, so a float reading that was never assigned stays
 * distinguishable from a reported zero.
 */
using System;
using System.ComponentModel;
using Wind.Data;
using LidarWare.Tools;

namespace WNDDAU.Data
{
    public class WDLidarStates : INotifyPropertyChanged
    {
        private bool _isReady = false;
        public bool IsReady
        {
            get { return _isReady; }
            set
            {
                if (_isReady != value)
                {
                    _isReady = value;
                    NotifyPropertyChanged("IsReady");
                }
            }
        }

        /// <summary>
        /// NaN never equals anything, itself included, so assigning NaN while the field already
        /// holds NaN still passes the check and raises the event every time. Every float property
        /// in this class behaves the same way.
        /// </summary>
        private float _laserTemperature1 = float.NaN;
        public float LaserTemperature1
        {
            get { return _laserTemperature1; }
            set
            {
                if (_laserTemperature1 != value)
                {
                    _laserTemperature1 = value;
                    NotifyPropertyChanged("LaserTemperature1");
                }
            }
        }

        private float _laserTemperature2 = float.NaN;
        public float LaserTemperature2
        {
            get { return _laserTemperature2; }
            set
            {
                if (_laserTemperature2 != value)
                {
                    _laserTemperature2 = value;
                    NotifyPropertyChanged("LaserTemperature2");
                }
            }
        }

        private float _laserCurrent = float.NaN;
        public float LaserCurrent
        {
            get { return _laserCurrent; }
            set
            {
                if (_laserCurrent != value)
                {
                    _laserCurrent = value;
                    NotifyPropertyChanged("LaserCurrent");
                }
            }
        }

        /// <summary>
        /// FMP and ErrorByte start at 0 rather than NaN, so for these two an unset value looks the
        /// same as a reported zero.
        /// </summary>
        private int _FMP = 0;
        public int FMP
        {
            get { return _FMP; }
            set
            {
                if (_FMP != value)
                {
                    _FMP = value;
                    NotifyPropertyChanged("FMP");
                }
            }
        }

        private byte _ErrorByte = 0;
        public byte ErrorByte
        {
            get { return _ErrorByte; }
            set
            {
                if (_ErrorByte != value)
                {
                    _ErrorByte = value;
                    NotifyPropertyChanged("ErrorByte");
                }
            }
        }

        private float _Frequency = float.NaN;
        public float Frequency
        {
            get { return _Frequency; }
            set
            {
                if (_Frequency != value)
                {
                    _Frequency = value;
                    NotifyPropertyChanged("Frequency");
                }
            }
        }

        private float _Energy = float.NaN;
        public float Energy
        {
            get { return _Energy; }
            set
            {
                if (_Energy != value)
                {
                    _Energy = value;
                    NotifyPropertyChanged("Energy");
                }
            }
        }

        /// <summary>
        /// Starts as Closed and changes only when a caller assigns a new state; nothing in this
        /// class watches the connection itself.
        /// </summary>
        private CoreConnectionState _ConnectionState = CoreConnectionState.Closed;
        public CoreConnectionState ConnectionState
        {
            get { return _ConnectionState; }
            set
            {
                if (_ConnectionState != value)
                {
                    _ConnectionState = value;
                    NotifyPropertyChanged("ConnectionState");
                }
            }
        }

        private ItemStatu _AcquisitionStatu = ItemStatu.Idle;
        public ItemStatu AcquisitionStatu
        {
            get { return _AcquisitionStatu; }
            set
            {
                if (_AcquisitionStatu != value)
                {
                    _AcquisitionStatu = value;
                    NotifyPropertyChanged("AcquisitionStatu");
                }
            }
        }

        /// <summary>
        /// Null until a location is assigned, so consumers must allow for null.
        /// </summary>
        private GeoLocation _Location = null;
        public GeoLocation Location
        {
            get { return _Location; }
            set
            {
                // Casting both sides to object forces a reference comparison and bypasses any
                // equality operator GeoLocation may define. A new instance with equal contents
                // still notifies, while changing fields on the stored instance raises nothing.
                if ((object)_Location != (object)value)
                {
                    _Location = value;
                    NotifyPropertyChanged("Location");
                }
            }
        }

        private float _Resolution = float.NaN;
        public float Resolution
        {
            get { return _Resolution; }
            set
            {
                if (_Resolution != value)
                {
                    _Resolution = value;
                    NotifyPropertyChanged("Resolution");
                }
            }
        }

        /// <summary>
        /// Single.NaN is the same value as the float.NaN used by the other readings.
        /// </summary>
        private float _storageUsed = Single.NaN;
        [System.Runtime.Serialization.DataMemberAttribute()]
        public float StorageUsed
        {
            get { return _storageUsed; }
            set
            {
                if (_storageUsed != value)
                {
                    _storageUsed = value;
                    NotifyPropertyChanged("StorageUsed");
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Each setter passes its own property name, and the string must match the property exactly
        /// for bindings to refresh. Nothing is raised while no handler is subscribed.
        /// </summary>
        private void NotifyPropertyChanged(String name)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }
    }
}
