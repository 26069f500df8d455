/*
 * Holds the metadata of an analysis project and raises PropertyChanged when a property value
 * changes, and it also records raw lidar bins into a SQL Server Compact file. A save session runs
 * BeginSaveRawData, then SaveRawData once per bin, then optionally SaveBasicInfo, then
 * EndSaveRawData. BeginSaveRawData recreates the file at DataRoot plus RawDataFileName and opens
 * the connection and data context that the save methods share. Each saved bin is committed at
 * once, widens the begin and end times, and is passed to RawDataLoaded handlers. EndSaveRawData
 * releases the connection and context through Dispose and then signals DownloadingDataEnd.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.SqlServerCe;
using System.Diagnostics.Contracts;
using System.IO;
using LidarWare.Tools;
using Wind.Data;
using WindCache.DataFile;

namespace WindDataLoader
{
    public class ProjectSetting
    {
        public string ProjectName { get; set; }
        public DateTime DataBeginTime { get; set; }
        public DateTime DataEndTime { get; set; }
        public string DevName { get; set; }
        public DateTime CreationTime { get; set; }
        public string RawDataFileName { get; set; }
        public string ResultFileName { get; set; }
        public string ComputingParameterFileName { get; set; }
    }

    /// <summary>
    /// 分析工程
    /// </summary>    
    public class WindAnalystProject : INotifyPropertyChanged, IDisposable
    {
        #region Fields

        /// <summary>
        /// Combined with _rawDataFileName in BeginSaveRawData to build the database path, so both
        /// must be set before a save session starts.
        /// </summary>
        private string _dataRoot;
        private string _devName;
        private Guid _devID;
        private AverageType _averageType;
        private DateTime _dataBeginTime;
        private DateTime _dataEndTime;
        private DateTime _creationTime;
        private DateTime _latestUpdateTime;
        private string _rawDataFileName;
       
        /// <summary>
        /// _connSave and _ctxSave exist only between BeginSaveRawData and EndSaveRawData or
        /// Dispose. SaveRawData and SaveBasicInfo use _ctxSave directly, so they must be called
        /// inside that window.
        /// </summary>
        private SqlCeConnection _connSave;
        private WindCacheDataFile _ctxSave;
        #endregion

        #region Properties

        /// <summary>
        /// 设备名称
        /// </summary>
        public string DevName
        {
            get
            {
                return _devName;
            }
            set
            {
                // Each notifying setter raises PropertyChanged only when the new value differs
                // from the stored one, so assigning the same value raises no event.
                if (_devName != value)
                {
                    _devName = value;

                    NotifyPropertyChanged("DevName");
                }
            }
        }

        /// <summary>
        /// 设备ID
        /// </summary>
        public Guid DevID
        {
            get
            {
                return _devID;
            }
            set
            {
                if (_devID != value)
                {
                    _devID = value;

                    NotifyPropertyChanged("DevID");
                }
            }
        }

        /// <summary>
        /// 平均方式
        /// </summary>
        public AverageType AverageType
        {
            get
            {
                return _averageType;
            }
            set
            {
                if (_averageType != value)
                {
                    _averageType = value;

                    NotifyPropertyChanged("AverageType");
                }
            }
        }

        /// <summary>
        /// 数据开始时间
        /// </summary>
        public DateTime DataBeginTime
        {
            get
            {
                return _dataBeginTime;
            }
            set
            {
                if (_dataBeginTime != value)
                {
                    _dataBeginTime = value;

                    NotifyPropertyChanged("DataBeginTime");
                }
            }
        }

        /// <summary>
        /// 数据截至时间
        /// </summary>
        public DateTime DataEndTime
        {
            get
            {
                return _dataEndTime;
            }
            set
            {
                if (_dataEndTime != value)
                {
                    _dataEndTime = value;

                    NotifyPropertyChanged("DataEndTime");
                }
            }
        }

        /// <summary>
        /// 创建时间
        /// </summary>
        public DateTime CreationTime
        {
            get
            {
                return _creationTime;
            }
            set
            {
                if (_creationTime != value)
                {
                    _creationTime = value;

                    NotifyPropertyChanged("CreationTime");
                }
            }
        }

        /// <summary>
        /// 最后更新时间
        /// </summary>
        public DateTime LatestUpdateTime
        {
            get
            {
                return _latestUpdateTime;
            }
            set
            {
                if (_latestUpdateTime != value)
                {
                    _latestUpdateTime = value;

                    NotifyPropertyChanged("LatestUpdateTime");
                }
            }
        }

        /// <summary>
        /// 数据来源
        /// </summary>
        public DataSourceType SourceType { get; set; }        

        /// <summary>
        /// 风场原始数据列表
        /// </summary>
        public List<WindDataBin> WindDatas { get; set; }

        /// <summary>
        /// 数据根目录
        /// </summary>
        public string DataRoot
        {
            get
            {
                return this._dataRoot;
            }
            set
            {
                if (this._dataRoot != value)
                {
                    this._dataRoot = value;

                    NotifyPropertyChanged("DataRoot");
                }
            }
        }

        /// <summary>
        /// 原始数据文件名称
        /// </summary>
        public string RawDataFileName
        {
            get
            {
                return this._rawDataFileName;
            }
            set
            {
                if (this._rawDataFileName != value)
                {
                    this._rawDataFileName = value;

                    NotifyPropertyChanged("RawDataFileName");
                }
            }
        }
        #endregion

        #region 项目初始化方法

        public event EventHandler DownloadingDataBegin;
        public event EventHandler DownloadingDataEnd;

        /// <summary>
        /// 保存成Wind_Data
        /// </summary>
        /// <param name="raw">WindDataBin</param>
        public void SaveRawData(WindDataBin raw)
        {
            // Copies the bin into a Wind_Data row, with NumberOfDoors stored as Door_length and
            // the raw payload stored unchanged.
            Wind_Data data = new Wind_Data()
            {
                Acq_time = raw.AcquiredTime,
                Door_length = raw.NumberOfDoors,
                Data = raw.Data,
                Heading = raw.Heading,
                Pitch = raw.Pitch
            };

            // A bin without a location is stored with latitude, longitude and altitude all set to
            // 0, instead of leaving those columns unset.
            if(raw.Location != null)
            {
                data.Latitude = raw.Location.Latitude;
                data.Longitude = raw.Location.Longitude;
                data.Altitude = raw.Location.Altitude;
            }
            else
            {
                data.Latitude = 0;
                data.Longitude = 0;
                data.Altitude = 0;
            }

            // The row is submitted in the same call, so each bin becomes one committed write and
            // earlier bins stay in the file if a later call fails.
            _ctxSave.Wind_Data.InsertOnSubmit(data);

            _ctxSave.SubmitChanges();

            // BeginSaveRawData sets _1stData to true, so the first bin saved fixes the begin time
            // and every bin moves the end time. For bins at t1, t2 and t3 in that order, the span
            // is t1 to t3.
            if (_1stData)
            {
                // Writes the backing fields directly, so saving raises no DataBeginTime or
                // DataEndTime change notifications.
                _dataBeginTime = raw.AcquiredTime;
                _1stData = false;
            }

            _dataEndTime = raw.AcquiredTime;


            // Raised after the commit, so handlers receive a bin that is already stored in the
            // file.
            if (RawDataLoaded != null)
                RawDataLoaded(this, new RawDataLoadedEventArgs()
            {
                Data = raw
            });
        }

        /// <summary>
        /// 保存Wind_Data之后的基本信息数据
        /// </summary>
        /// <param name="startTime"></param>
        /// <param name="endTime"></param>
        /// <param name="count"></param>
        public void SaveBasicInfo(DateTime startTime, DateTime endTime, int count)
        {
            // The summary row takes its time span and count from the caller rather than from the
            // saved rows, and its Average_type is always -1.
            _ctxSave.Basic_Info.InsertOnSubmit(new Basic_Info()
            {
                Average_type = -1,
                Data_count = count,
                Start_time = startTime,
                End_time = endTime
            });

            _ctxSave.SubmitChanges();
        }

        /// <summary>
        /// 开始保存原始数据
        /// </summary>
        public void BeginSaveRawData()
        {
            // Resets the flag so that the first bin of this session, not of an earlier one, sets
            // the begin time.
            _1stData = true;

            string fullFilePath = Path.Combine(_dataRoot, _rawDataFileName);

            // An existing file at that path is deleted, so starting a session discards any raw
            // data saved there before.
            if (File.Exists(fullFilePath))
                File.Delete(fullFilePath);

            SqlCeConnectionStringBuilder connBuilder = new SqlCeConnectionStringBuilder();

            // For SQL Server Compact these limits are in megabytes, so both the temporary file and
            // the database may grow to 1024 MB.
            connBuilder.TempFileMaxSize = 1024;
            connBuilder.MaxDatabaseSize = 1024;
            connBuilder.DataSource = fullFilePath;

            _connSave = new SqlCeConnection(connBuilder.ConnectionString);

            _ctxSave = new WindCacheDataFile(_connSave);

            // Builds the schema in the new file. The connection and context then stay open for the
            // save calls that follow.
            _ctxSave.CreateDatabase();
            
            if (DownloadingDataBegin != null)
                DownloadingDataBegin(this, new EventArgs());
        }

        private bool _1stData = true;

        /// <summary>
        /// 结束保存原始数据
        /// </summary>
        public void EndSaveRawData()
        {
            // Dispose releases and clears the context and connection, so the same object can start
            // another session with BeginSaveRawData.
            Dispose();

            if (DownloadingDataEnd != null)
                DownloadingDataEnd(this, new EventArgs());
        }

        /// <summary>
        /// 新数据加载事件
        /// </summary>
        public event EventHandler<RawDataLoadedEventArgs> RawDataLoaded;

        #endregion

        #region Ctors 析够

        /// <summary>
        /// WindDatas starts as an empty list, so WindDataLoader can query it even before any bins
        /// are added.
        /// </summary>
        public WindAnalystProject()
        {
            this.WindDatas = new List<WindDataBin>();
        }

        #endregion

        #region Memebrs

        private void NotifyPropertyChanged(string name)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }

        #endregion

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region IDisposable Members
        /// <summary>
        /// The context is disposed before the connection it was built on. Both fields are then set
        /// to null, so a second call does nothing.
        /// </summary>
        public void Dispose()
        {
            if (_ctxSave != null)
                _ctxSave.Dispose();

            if (_connSave != null)
                _connSave.Dispose();

            _ctxSave = null;
            _connSave = null;
        }
        #endregion
    }

    /// <summary>
    /// Carries the bin that SaveRawData has just committed.
    /// </summary>
    public class RawDataLoadedEventArgs : EventArgs
    {
        public WindDataBin Data
        {
            get;
            set;
        }
    }
}
