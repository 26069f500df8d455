/*
 * Holds descriptive data for one lidar device (identifier, name, model, selectable detection
 * resolutions, total storage and firmware version) as bindable properties. Each setter stores the
 * new value and raises PropertyChanged with that property's name only when the value differs from
 * the stored one, so listeners see real changes and repeated assignments of the same value stay
 * silent.
 */
using System;
using System.ComponentModel;

namespace WNDDAU.Data
{    
    public class WDLidarInfo : INotifyPropertyChanged
    {
        private Guid _id;
        public Guid DevID
        {
            get { return _id; }
            set
            {
                if (_id != value)
                {
                    _id = value;
                    NotifyPropertyChanged("DevID");
                }
            }
        }

        private string _name;
        public string Name
        {
            get { return _name; }
            set
            {
                if (_name != value)
                {
                    _name = value;
                    NotifyPropertyChanged("Name");
                }
            }
        }
        
        private string _model;
        public string Model
        {
            get { return _model; }
            set
            {
                if (_model != value)
                {
                    _model = value;
                    NotifyPropertyChanged("Model");
                }
            }
        }

        /// <summary>
        /// The initializer runs per object, so each instance starts with its own six-element array.
        /// The getter hands out this same array, so changing its elements in place raises no
        /// notification; only assigning a different array does.
        /// </summary>
        private float[] _avaliableDetectResolutions = { 15, 20, 30, 40, 50, 75 };

        [System.Runtime.Serialization.DataMemberAttribute()]
        public float[] AvaliableDetectResolutions
        {
            get { return _avaliableDetectResolutions; }
            set
            {
                // Arrays compare by reference here: a new array with identical contents still
                // raises the event, while reassigning the same array does not.
                if (_avaliableDetectResolutions != value)
                {
                    _avaliableDetectResolutions = value;
                    NotifyPropertyChanged("AvaliableDetectResolutions");
                }
            }
        }

        private float _totalStorageSpace;
        
        [System.Runtime.Serialization.DataMemberAttribute()]        
        public float TotalStorageSpace
        {
            get { return _totalStorageSpace; }
            set
            {
                if (_totalStorageSpace != value)
                {
                    _totalStorageSpace = value;
                    NotifyPropertyChanged("TotalStorageSpace");
                }
            }
        }

        private string _firmwareVersion;
        public string FirmwareVersion
        {
            get { return _firmwareVersion; }
            set
            {
                if (_firmwareVersion != value)
                {
                    _firmwareVersion = value;
                    NotifyPropertyChanged("FirmwareVersion");
                }
            }
        }
        
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Every setter passes its own property name here, and the string must match the property
        /// exactly for bindings on it to refresh. Nothing is raised while no handler is attached.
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
