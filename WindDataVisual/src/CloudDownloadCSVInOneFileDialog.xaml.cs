/*
 * Exports lidar wind data for one device and time span from the cloud service into a CSV file in a
 * chosen folder. The export button both starts a run and, while one is active, stops it. A start
 * validates the inputs, copies the control values into locals, and hands the work to a background
 * thread. That thread connects, requests the device, and either writes range-filtered raw records
 * straight to a CSV or caches them in a local SQL CE file and then writes one averaged block per
 * time interval. The UI thread and the worker share the _isRunning and _stopSig flags, and every
 * UI change from the worker is queued through Dispatcher.BeginInvoke.
 */
using System;
using System.Linq;
using System.Windows;
using WindCache.DataFile;
using System.IO;
using Wind.Data;
using WindDataLoader;
using System.Text;
using System.Windows.Controls;
using System.Data.Linq;
using System.Data.SqlServerCe;

namespace WindDataVisual
{
    /// <summary>
    /// CloudDownloadCSVInOneFileDialog.xaml 的交互逻辑
    /// </summary>
    public partial class CloudDownloadCSVInOneFileDialog : Window
    {
        /// <summary>
        /// Assigned on the worker thread at the start of each run and logged out when the run ends,
        /// whether it succeeded or not.
        /// </summary>
        WNDMX.MXProxy _mxProxy = null;
        /// <summary>
        /// True from the start of a run until the worker finishes, so a second click on the export
        /// button sets the stop flag instead of starting a new run.
        /// </summary>
        bool _isRunning = false;
        /// <summary>
        /// Polled by the worker between records and between averaging intervals, so a stop takes
        /// effect only after the current record or interval is done.
        /// </summary>
        bool _stopSig = false;

        public CloudDownloadCSVInOneFileDialog()
        {
            InitializeComponent();

            // This proxy is used only to check the stored identity and to choose the greeting
            // text.
            WNDMX.MXProxy mxProxy = new WNDMX.MXProxy();
            mxProxy.ServiceURL = Properties.Settings.Default.CloudServer;

            if (mxProxy.CheckIDInfo() == true)
            {
                txtUserName.Text = string.Format("你好, {0}", mxProxy.UserName);
            }
            else
            {
                txtUserName.Text = "需要您登录云端。";
            }
        }

        /// <summary>
        /// Only an OK result changes the folder text, so a cancelled browse keeps the previous
        /// path.
        /// </summary>
        private void _btnSeleteFolderClick(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.FolderBrowserDialog dlg = new System.Windows.Forms.FolderBrowserDialog();

            if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                _txtFolderName.Text = dlg.SelectedPath;
            }
        }

        private void _btnDownLoad_Click(object sender, RoutedEventArgs e)
        {
            // While a run is active, the click only raises the stop signal and returns, and the
            // worker notices it at its next loop check.
            if(_isRunning == true)
            {
                _stopSig = true;
                return;
            }

            if(string.IsNullOrEmpty(_txtDevName.Text))
            {
                MessageBox.Show("请填写设备编号。");
                return;
            }

            // Both pickers return nullable values, so a missing start or end date is caught here
            // before .Value is read below.
            if(_startTimePicker.SelectedDateTime == null || _endTimePicker.SelectedDateTime == null)
            {
                MessageBox.Show("请选择起止时间。");
                return;
            }

            // Equal times are rejected too, which keeps timeTotalSeconds above zero for the
            // progress divisions in the worker.
            if(_startTimePicker.SelectedDateTime.Value >= _endTimePicker.SelectedDateTime.Value)
            {
                MessageBox.Show("起始时间必须小于截止时间，请重新选择。");
                return;
            }

            if(string.IsNullOrEmpty(_txtFolderName.Text))
            {
                MessageBox.Show("请选择文件目录。");
                return;
            }

            if (string.IsNullOrEmpty(_txtMinRange.Text) || string.IsNullOrEmpty(_txtMaxRange.Text))
            {
                MessageBox.Show("请填写高度范围值。");
                return;
            }

            int minRange = 0, maxRange = 0;
            // Both bounds must parse as whole numbers, so an entry such as "10.5" fails. The
            // bounds are used inclusively when rows are filtered later.
            if (!int.TryParse(_txtMinRange.Text, out minRange) || !int.TryParse(_txtMaxRange.Text, out maxRange))
            {
                MessageBox.Show("当前高度范围不为数值型，请正确填写高度范围值。");
                return;
            }

            if (minRange >= maxRange)
            {
                MessageBox.Show("高度范围起始数值必须小于终止数值。");
                return;
            }

            // Both flags are set before the thread starts, so a click that arrives straight away
            // already takes the stop branch.
            _stopSig = false;
            _isRunning = true;
            SetControlRunning();

            // The control values are read here on the UI thread because the worker cannot touch
            // the controls directly.
            DateTime dtFrom = _startTimePicker.SelectedDateTime.Value;
            DateTime dtTo = _endTimePicker.SelectedDateTime.Value;
            string folderName = _txtFolderName.Text;
            string comment = _txtComment.Text;
            string devName = _txtDevName.Text;
            AverageType avgType = GetAvgType();

            // The delegate's param is never passed, because Start() is called without an argument.
            System.Threading.Thread loadThread = new System.Threading.Thread(delegate(object param)
            {
                _mxProxy = new WNDMX.MXProxy();
                _mxProxy.ServiceURL = Properties.Settings.Default.CloudServer;

                AddInfo("[{0:t}] ------ 开始加载数据 ------", DateTime.Now);

                // Example: for a one-hour span this is 3600, so a record acquired 30 minutes in
                // gives 1800 / 3600 = 0.5, shown as 50.0%.
                double timeTotalSeconds = (dtTo - dtFrom).TotalSeconds;

                try
                {
                    AddInfo("连接云端 ... ");

                    int realTimeCount = 0;

                    // Only Success goes on to the device request. The other results are reported
                    // in the else branch further down.
                    WNDMX.LoginResult result = _mxProxy.Connect();
                    if (result == WNDMX.LoginResult.Success)
                    {
                        AddInfo("请求设备 < {0} > ... ", devName);

                        // A null result means the device was not granted, and the run ends with a
                        // "device does not exist" message.
                        WNDDAU.Data.WDLidarInfo lidarInfo = _mxProxy.Client.AccessLidar(devName, 1);

                        if (lidarInfo != null)
                        {
                            if (avgType == AverageType.Realtime)
                            {
                                // Adding this line first gives UpdateLatestInfo a last list item
                                // to overwrite with the running count.
                                AddInfo(">>> 下载原始数据 ... 0");

                                //begin
                                _mxProxy.Client.BeginQueryRealtimeWindData(dtFrom, dtTo);

                                // The name is the device name, the start and end stamps in
                                // yyyyMMddHHmm form, and RawData.csv, joined by underscores.
                                // Because append is false, an existing file with that name is
                                // overwritten.
                                string rawDataFilePath = string.Format("{0}\\{1}_{2}_{3}_{4}", folderName, devName, dtFrom.ToString("yyyyMMddHHmm"), dtTo.ToString("yyyyMMddHHmm"), "RawData.csv");

                                using (StreamWriter sw = new StreamWriter(rawDataFilePath, false, Encoding.UTF8))
                                {
                                    sw.WriteLine("时间,高度(m),水平风向(°),水平风速(m/s),垂直风速(m/s)");

                                    // The loop ends when the stop signal is raised or when
                                    // ReadNextRealtimeWindData returns null, which is treated as
                                    // the end of the queried data.
                                    while (_stopSig == false)
                                    {
                                        WindDataBin wdb = _mxProxy.Client.ReadNextRealtimeWindData();

                                        if (wdb == null)
                                        {
                                            break;
                                        }

                                        // Each bin is decoded into one row per range gate, and
                                        // only gates inside the inclusive min/max band are
                                        // written, all with the bin's acquisition time.
                                        WindRawData[] windRawDataArray = WindDataHelper.ToWindRawDataArray(wdb.Data);

                                        foreach (WindRawData windRawData in windRawDataArray)
                                        {
                                            if (windRawData.Range >= minRange && windRawData.Range <= maxRange)
                                            {
                                                sw.WriteLine(string.Format("{0},{1},{2},{3},{4}", wdb.AcquiredTime, windRawData.Range, windRawData.WindDirection, windRawData.WindSpeed, windRawData.VerticalAirFlow));
                                            }
                                        }

                                        // Counts bins, not written rows, so a bin with no gate in
                                        // the band still adds one.
                                        realTimeCount++;

                                        double progress = (wdb.AcquiredTime - dtFrom).TotalSeconds / timeTotalSeconds;

                                        UpdateProgress(string.Format("下载数据... {0:P1}", progress), progress);
                                        UpdateLatestInfo(">>> 下载原始数据 ... {0}", realTimeCount);
                                    }

                                    // The bar is set to 100% even after a user stop.
                                    UpdateProgress("下载数据... 100.0%", 1.0);
                                }
                            }
                            else
                            {
                                // All averaged types come here. The whole span is cached locally
                                // first and averaged afterwards.
                                AddInfo(">>> 下载原始数据 ... 0");
                                
                                //begin
                                _mxProxy.Client.BeginQueryRealtimeWindData(dtFrom, dtTo);

                                // Initialize the database.
                                string dbFilePath = "wcdftemp";

                                // The cache file "wcdftemp" is a relative path, so it is created
                                // in the process's working directory. Both size limits are given
                                // in megabytes.
                                SqlCeConnectionStringBuilder builder = new SqlCeConnectionStringBuilder();
                                builder.TempFileMaxSize = 1024;
                                builder.MaxDatabaseSize = 1024;
                                builder.DataSource = dbFilePath;

                                // An existing cache file from an earlier run is deleted so that
                                // CreateDatabase starts from an empty database.
                                if (File.Exists(dbFilePath))
                                    File.Delete(dbFilePath);

                                using (SqlCeConnection conn = new System.Data.SqlServerCe.SqlCeConnection(builder.ConnectionString))
                                using (WindCacheDataFile wcdf = new WindCacheDataFile(conn))
                                {
                                    wcdf.CreateDatabase();

                                    //
                                    //list every info
                                    //

                                    DateTime acquireTimeFirst = DateTime.MinValue;

                                    // Each bin is stored as its acquisition time plus its
                                    // undecoded data, and it is submitted one record at a time.
                                    while (_stopSig == false)
                                    {
                                        WindDataBin wdb = _mxProxy.Client.ReadNextRealtimeWindData();
                                        
                                        if (wdb == null)
                                        {
                                            break;
                                        }

                                        Wind_Data wd = new Wind_Data { Acq_time = wdb.AcquiredTime, Data = wdb.Data };
                                        wcdf.Wind_Data.InsertOnSubmit(wd);
                                        wcdf.SubmitChanges();

                                        realTimeCount++;

                                        double progress = (wdb.AcquiredTime - dtFrom).TotalSeconds / timeTotalSeconds;

                                        UpdateProgress(string.Format("下载数据... {0:P1}", progress), progress);
                                        UpdateLatestInfo(">>> 下载原始数据 ... {0}", realTimeCount);

                                        // The first bin's time is kept as the starting point for
                                        // the averaging intervals.
                                        if (realTimeCount == 1)
                                            acquireTimeFirst = wdb.AcquiredTime; 
                                    }

                                    UpdateProgress("下载数据... 100.0%", 1.0);

                                    //
                                    // calculate
                                    //

                                    AddInfo(">>> 生成析构数据 ... 0");
                                    UpdateProgress("生成析构数据... 0.0%", 0.0);

                                    
                                    // Averaging is skipped entirely after a stop or when no bins
                                    // arrived, so no averaged file is created in those cases.
                                    if (_stopSig == false && realTimeCount != 0)
                                    {
                                        //
                                        // every 5 minutes, 10 minutes, 15 minutes, 30 minutes or 1 hour
                                        //

                                        AvgTimeGennerator timeGennerator = new AvgTimeGennerator();
                                        timeGennerator.AvgType = avgType;
                                        // Below, dtLast starts one second before the first record,
                                        // so a window that ends at the first record's time still
                                        // includes that record.
                                        timeGennerator.StartTime = acquireTimeFirst;

                                        //start
                                        DateTime dtLast = acquireTimeFirst.AddSeconds(-1);

                                        //finish count
                                        realTimeCount = 0;

                                        // After this point realTimeCount counts the intervals that
                                        // produced output rather than downloaded bins.
                                        WindDataAvgGennerator windDataAvgGennerator = new WindDataAvgGennerator();
                                        // avgType is formatted by its enum name, so the file ends
                                        // in, for example, "_Minute5.csv". The raw-data file
                                        // instead ends in "_RawData.csv".
                                        string csvFilePath = string.Format("{0}\\{1}_{2}_{3}_{4}.{5}", folderName, devName, dtFrom.ToString("yyyyMMddHHmm"), dtTo.ToString("yyyyMMddHHmm"), avgType, "csv");

                                        using (StreamWriter sw = new StreamWriter(csvFilePath, false, Encoding.UTF8))
                                        {
                                            sw.WriteLine("时间, 高度(m),水平风向(°),水平风速(m/s),垂直风速(m/s)");

                                            // Window end times come from the generator's Current
                                            // and then its Next property, and the loop runs while
                                            // the end time is not later than dtTo.
                                            for (DateTime dt = timeGennerator.Current; dt <= dtTo; dt = timeGennerator.Next)
                                            {
                                                if (_stopSig == true)
                                                {
                                                    break;
                                                }

                                                // The accumulator is cleared so that each interval
                                                // averages only its own records.
                                                windDataAvgGennerator.ClearToCaculating();

                                                //get count
                                                var windDatas = from w in wcdf.Wind_Data where w.Acq_time > dtLast && w.Acq_time <= dt orderby w.Acq_time select new WindData
                                                    {
                                                        AcquiredTime = w.Acq_time,
                                                        Datas = WindDataHelper.ToWindRawDataArray(w.Data),
                                                    };

                                                // Each window is (dtLast, dt], so each cached record
                                                // falls into exactly one window. The LINQ query is
                                                // deferred and reaches the database here, when it is
                                                // enumerated.
                                                foreach (WindData wd in windDatas)
                                                    windDataAvgGennerator.Add(wd);

                                                // A null result means the interval gives nothing to
                                                // write. It is not counted and does not move the
                                                // progress bar, but dtLast still advances.
                                                PointWindData[] pwds = windDataAvgGennerator.Generate(dt);
                                                if (pwds != null)
                                                {
                                                    // write body
                                                    foreach (PointWindData pwd in pwds)
                                                    {
                                                        // Each averaged point is labelled with the window's
                                                        // end time and filtered by the same inclusive height
                                                        // band as the raw export.
                                                        if (pwd.Height >= minRange && pwd.Height <= maxRange)
                                                        {
                                                            sw.WriteLine(string.Format("{0},{1},{2},{3},{4}", dt, pwd.Height, pwd.WindDirection, pwd.WindSpeed, pwd.VerticalWindSpeed));
                                                        }
                                                    }

                                                    realTimeCount++;

                                                    // Progress is measured from the window end time
                                                    // against the requested span, using the same scale
                                                    // as the download phase.
                                                    double progress = (dt - dtFrom).TotalSeconds / timeTotalSeconds;

                                                    UpdateProgress(string.Format("生成析构数据... {0:P1}", progress), progress);
                                                    UpdateLatestInfo(">>> 生成析构数据 ... {0}", realTimeCount);
                                                }

                                                // Moving dtLast forward makes the next window start
                                                // just after this one ends.
                                                dtLast = dt;
                                            }
                                        }

                                        UpdateProgress("生成析构数据... 100.0%", 1.0);
                                    }
                                    //
                                    // save and end
                                    //
                                }
                            }
                        }
                        else
                        {
                            AddInfo("失败，设备不存在！");
                        }
                    }
                    else
                    {
                        // Only timeouts and login failures produce a message, and any other failed
                        // result ends the run silently.
                        switch (result)
                        {
                            case WNDMX.LoginResult.NetworkTimeOut:
                                AddInfo("失败，网络超时。 ");
                                break;
                            case WNDMX.LoginResult.InvalidUserName:
                            case WNDMX.LoginResult.NeedLogin:
                                AddInfo("登录失败，请检查用户名和密码。 ");
                                break;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // The exception is logged, and control then continues to the logout and final
                    // messages as in a normal finish.
                    AddInfo("[{0:t}] !!! 发生了异常", DateTime.Now);
                    AddInfo(ex.Message);
                }
                // The run's cloud session ends whatever the outcome.
                _mxProxy.Logout();

                // The closing line tells a user stop apart from a normal finish.
                if (_stopSig == true)
                    AddInfo("[{0:t}] 结束 ===== !!! 用户终止了加载过程。", DateTime.Now);
                else
                    AddInfo("[{0:t}] 结束 ==========", DateTime.Now);

                // Clearing the flag before the controls are restored lets the next click start a
                // new run again.
                _isRunning = false;
                SetControlStoped();
            });

            loadThread.Start();
        }

        /// <summary>
        /// The checked radio button chooses the averaging mode, and the 1-hour button maps to
        /// Minute60. If no button is checked, the mode is Minute5.
        /// </summary>
        AverageType GetAvgType()
        {
            if (_rd5Min.IsChecked == true)
                return AverageType.Minute5;
            else if (_rd10Min.IsChecked == true)
                return AverageType.Minute10;
            else if (_rd15Min.IsChecked == true)
                return AverageType.Minute15;
            else if (_rd30Min.IsChecked == true)
                return AverageType.Minute30;
            else if (_rd1Hr.IsChecked == true)
                return AverageType.Minute60;
            else if (_rdRealtime.IsChecked == true)
                return AverageType.Realtime;

            return AverageType.Minute5;
        }

        /// <summary>
        /// Only the time pickers and the folder button are disabled during a run. The changes are
        /// queued through the Dispatcher because this can be called from any thread.
        /// </summary>
        void SetControlRunning()
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                _btnText.Text = "停止";

                _startTimePicker.IsEnabled = false;
                _endTimePicker.IsEnabled = false;
                _btnSeleteFolder.IsEnabled = false;
            }));
        }

        void SetControlStoped()
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                _btnText.Text = "导出";

                _startTimePicker.IsEnabled = true;
                _endTimePicker.IsEnabled = true;
                _btnSeleteFolder.IsEnabled = true;
            }));
        }

        /// <summary>
        /// These format overloads build the string with string.Format and then pass it to the
        /// string overloads below.
        /// </summary>
        void AddInfo(string format, params object[] args)
        {
            AddInfo(string.Format(format, args));
        }

        void UpdateLatestInfo(string format, params object[] args)
        {
            UpdateLatestInfo(string.Format(format, args));
        }

        /// <summary>
        /// Each message becomes a new list item. Because BeginInvoke queues calls in order,
        /// messages appear in the order they were sent.
        /// </summary>
        void AddInfo(string info)
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                _lst.Items.Add(info);
            }));
        }

        /// <summary>
        /// Replaces the last list item, so at least one item must already have been added by an
        /// earlier queued AddInfo call.
        /// </summary>
        void UpdateLatestInfo(string info)
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                _lst.Items[_lst.Items.Count - 1] = info;
            }));
        }

        /// <summary>
        /// Clears the whole message list, queued on the UI thread like the other updates.
        /// </summary>
        void ClearInfo()
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                _lst.Items.Clear();
            }));
        }

        /// <summary>
        /// Writes progress to the bar as is, with no scaling.
        /// </summary>
        void UpdateProgress(string stepInfo, int progress)
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                _txtStep.Text = stepInfo;
                _progressBar.Value = progress;
            }));
        }


        /// <summary>
        /// Takes a fraction and scales it by 100, so 0.25 sets the bar value to 25.
        /// </summary>
        void UpdateProgress(string stepInfo, double progress)
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                _txtStep.Text = stepInfo;
                _progressBar.Value = progress * 100;
            }));
        }

        /// <summary>
        /// The setup dialog is opened in a logged-in or a need-login state, depending on whether
        /// the stored identity passes CheckIDInfo.
        /// </summary>
        private void btnSetupLogin_Click(object sender, RoutedEventArgs e)
        {
            WNDMX.LoginSetupDlg dlg = new WNDMX.LoginSetupDlg();
            WNDMX.MXProxy mxProxy = new WNDMX.MXProxy();
            mxProxy.ServiceURL = Properties.Settings.Default.CloudServer;
            dlg.MXClient = mxProxy;

            if (mxProxy.CheckIDInfo() == true)
                dlg.InitReason = WNDMX.LoginResult.Success;
            else
                dlg.InitReason = WNDMX.LoginResult.NeedLogin;


            // The greeting changes only when the dialog returns true. Afterwards this proxy's
            // session is logged out either way.
            if (dlg.ShowDialog() == true)
            {
                txtUserName.Text = string.Format("你好, {0}", mxProxy.UserName);
            }

            mxProxy.Logout();
        }
    }
}
