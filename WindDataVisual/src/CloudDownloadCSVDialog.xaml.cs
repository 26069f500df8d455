/*
 * Downloads a device's wind data from the cloud service for a chosen time range and writes it to
 * CSV files in a chosen folder. The download button acts as a toggle: when idle it validates the
 * inputs and starts a worker thread, and during a run it only sets a stop flag that the worker
 * checks on each loop pass. In realtime mode each downloaded record becomes its own CSV file. In
 * the averaged modes the records are first cached in a local SQL Server Compact file, then read
 * back window by window, with one averaged CSV per window. The worker touches the UI only through
 * helpers that queue their changes on the window's Dispatcher, and it shares the `_isRunning` and
 * `_stopSig` flags with the UI thread.
 */
using System;
using System.Linq;
using System.Text;
using WindCache.DataFile;
using Wind.Data;
using WindDataLoader;

using System.Windows;
using System.Windows.Controls;
using System.Threading;
using System.Runtime.InteropServices;
using System.Data.SqlServerCe;
using System.Data.Linq;

using System.IO;


namespace WindDataVisual
{
	public partial class CloudDownloadCSVDialog : Window
	{
        /// <summary>
        /// The proxy for the current run. The worker thread creates it at the start of each run and
        /// logs it out at the end, whether the run succeeds, fails or is stopped.
        /// </summary>
        WNDMX.MXProxy _mxProxy = null;
        /// <summary>
        /// Set to true once a click passes validation, and cleared by the worker just before it
        /// restores the controls. While true, the download button requests a stop instead of
        /// starting a second run.
        /// </summary>
        bool _isRunning = false;
        /// <summary>
        /// Set from the UI thread and polled by the worker at the top of each download loop and
        /// averaging loop. A stop therefore takes effect only after the current record or window
        /// has been written.
        /// </summary>
        bool _stopSig = false;
        public CloudDownloadCSVDialog()
		{
			// Required to initialize variables
			InitializeComponent();

            // A short-lived proxy used only to check the stored identity and show the greeting. It
            // is not kept after the constructor.
            WNDMX.MXProxy client = new WNDMX.MXProxy();
            client.ServiceURL = global::WindDataVisual.Properties.Settings.Default.CloudServer;
                

            // When the stored identity checks out, the label greets the user by name. Otherwise it
            // asks the user to log in to the cloud.
            if (client.CheckIDInfo())
            {
                txtUserName.Text = string.Format("你好, {0}", client.UserName);
            }
            else
            {
                txtUserName.Text = "需要您登录云端。";
            }
        }

        private void _btnSeleteFolder_Click(object sender, RoutedEventArgs e)
        {
            // A WinForms folder picker is used from this WPF window. If the user cancels, the
            // folder text stays as it was.
            System.Windows.Forms.FolderBrowserDialog dlg =
                new System.Windows.Forms.FolderBrowserDialog();

            if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                _txtFolderName.Text = dlg.SelectedPath;
            }
        }


        private void _btnDownLoad_Click(object sender, RoutedEventArgs e)
        {
            // The second click during a run only raises the flag. The worker notices it later and
            // resets the UI itself.
            if(_isRunning)
            {
                _stopSig = true;
            }
            else
            {
                DateTime dtFrom, dtTo;
                string folderName, devName, comment;
                AverageType avgType;

                // Each check shows a message and returns before any run state changes, so a failed
                // validation leaves the dialog idle.
                if (string.IsNullOrEmpty(_txtDevName.Text))
                {
                    System.Windows.MessageBox.Show("请填写设备编号。");
                    return;
                }

                if (!_startTimePicker.SelectedDateTime.HasValue ||
                    !_endTimePicker.SelectedDateTime.HasValue)
                {
                    System.Windows.MessageBox.Show("请选择起止时间。");
                    return;
                }

                // Requiring the start to be strictly earlier keeps `totalSecond` positive, so the
                // progress ratios below never divide by zero.
                if (_startTimePicker.SelectedDateTime.Value >= _endTimePicker.SelectedDateTime.Value)
                {
                    System.Windows.MessageBox.Show("起始时间必须小于截止时间，请重新选择。");
                    return;
                }

                if (string.IsNullOrEmpty(_txtFolderName.Text))
                {
                    System.Windows.MessageBox.Show("请选择文件目录。");
                    return;
                }

                // The stop flag is cleared before the run is marked active, so a stop requested
                // during an earlier run cannot end this one at once.
                _stopSig = false;
                _isRunning = true;
                SetControlRunning();

                // Control values are copied into locals here, on the UI thread, because the worker
                // thread reads only these captured copies.
                dtFrom = _startTimePicker.SelectedDateTime.Value;
                dtTo = _endTimePicker.SelectedDateTime.Value;
                folderName = _txtFolderName.Text;
                comment = _txtComment.Text;
                devName = _txtDevName.Text;

                avgType = GetAvgType();

                // The delegate receives the thread-start parameter, but `Start` is called without
                // an argument, so `param` is null and goes unused.
                System.Threading.Thread th = new System.Threading.Thread(delegate(object param)
                {
                    _mxProxy = new WNDMX.MXProxy();
                    _mxProxy.ServiceURL = global::WindDataVisual.Properties.Settings.Default.CloudServer;

                    AddInfo("[{0:t}] ------ 开始加载数据 ------", DateTime.Now);

                    // This is the denominator for every progress ratio. For a one-hour range it is
                    // 3600, so a record acquired 900 s after `dtFrom` gives 0.25, shown as
                    // "25.0%".
                    double totalSecond = (dtTo - dtFrom).TotalSeconds;
                    try
                    {

                        AddInfo("连接云端 ... ");
                        // Counts the records written or cached during download. The averaged
                        // branch resets it and reuses it to count output files.
                        int batch = 0;
                        /// 连接云端
                        WNDMX.LoginResult ret = this._mxProxy.Connect();
                        // Any result other than success goes to the switch at the end, which
                        // reports only timeouts and credential failures.
                        if (ret == WNDMX.LoginResult.Success)
                        {
                            AddInfo(string.Format("请求设备 < {0} > ... ", devName));
                            WNDDAU.Data.WDLidarInfo info = this._mxProxy.Client.AccessLidar(devName, 1);
                            // A null lidar info is logged as a missing device, and nothing is
                            // downloaded.
                            if (info == null)
                            {
                                AddInfo("失败，设备不存在！");
                            }
                            else
                            {
                                if (avgType == AverageType.Realtime)
                                {
                                    AddInfo(">>> 下载原始数据 ... {0}", 0);

                                    // Opens a server-side query for the range. Each call to
                                    // `ReadNextRealtimeWindData` then returns one record, and null
                                    // marks the end.
                                    this._mxProxy.Client.BeginQueryRealtimeWindData(dtFrom, dtTo);

                                    while (true)
                                    {
                                        if (_stopSig) break;
                                        WindDataBin winddData = this._mxProxy.Client.ReadNextRealtimeWindData();
                                        if (winddData == null) break;

                                        // The file path is the folder, the device name and the
                                        // acquisition time to the second, as
                                        // `folder\dev_yyyyMMddHHmmss.csv`. An existing file with
                                        // that name is overwritten.
                                        string csvFileName = string.Format("{0}\\{1}_{2}.{3}", folderName,devName, winddData.AcquiredTime.ToString("yyyyMMddHHmmss"), "csv");
                                        using (StreamWriter writer = new StreamWriter(csvFileName,false,Encoding.UTF8))
                                        {
                                            // The columns are height, horizontal wind direction,
                                            // horizontal wind speed, vertical wind speed and wind
                                            // SNR. The row fields below follow the same order.
                                            writer.WriteLine("高度(m),水平风向(°),水平风速(m/s),垂直风速(m/s),风信噪比");
                                            WindRawData[] dts = WindDataHelper.ToWindRawDataArray(winddData.Data);
                                            foreach (WindRawData d in dts)
                                            {
                                                writer.WriteLine(string.Format("{0},{1},{2},{3},{4}",
                                                    d.Range, d.WindDirection, d.WindSpeed, d.VerticalAirFlow, d.WindSNR));
                                            }
                                        }
                                        batch++;
                                        // Progress is the time elapsed since the requested start,
                                        // not the record count, so gaps in the data make the bar
                                        // jump.
                                        double step = (winddData.AcquiredTime - dtFrom).TotalSeconds / totalSecond;
                                        UpdateProgress(string.Format("下载数据... {0:P1}", step), step);
                                        UpdateLatestInfo(">>> 下载原始数据 ... {0}",batch);
                                    }
                                    // The bar is set to 100% even when the loop ended through a
                                    // stop.
                                    UpdateProgress("下载数据... 100.0%", 1.0);

                                }
                                else
                                {
                                    AddInfo(">>> 下载原始数据 ... {0}", 0);
                                    /// 得到原始数据
                                    this._mxProxy.Client.BeginQueryRealtimeWindData(dtFrom, dtTo);

                                    // A relative path, so the cache file lives in the current
                                    // working directory. It is deleted first so each run starts
                                    // from an empty database.
                                    string dbPath = "wcdftemp";
                                    SqlCeConnectionStringBuilder cs = new SqlCeConnectionStringBuilder();
                                    // In SQL Server Compact connection strings both of these
                                    // limits are given in megabytes.
                                    cs.TempFileMaxSize = 1024;
                                    cs.MaxDatabaseSize = 1024;
                                    cs.DataSource = dbPath;
                                    
                                    if (System.IO.File.Exists(dbPath))
                                        System.IO.File.Delete(dbPath);
                                    using (SqlCeConnection conn = new SqlCeConnection(cs.ConnectionString))
                                    using (WindCacheDataFile wdf = new WindCacheDataFile(conn))
                                    {
                                        wdf.CreateDatabase();
                                        // Holds the acquisition time of the first cached record.
                                        // It anchors the averaging schedule, which therefore
                                        // starts at the data rather than at `dtFrom`.
                                        DateTime fisrtTime = new DateTime();
                                        while (true)
                                        {
                                            if (_stopSig) break;
                                            WindDataBin winddData = this._mxProxy.Client.ReadNextRealtimeWindData();
                                            if (winddData == null) break;
                                            // Records with null data are neither cached nor
                                            // counted, and they leave the progress unchanged.
                                            if (winddData.Data != null)
                                            {
                                                ///写到本地数据缓存中去
                                                Wind_Data data = new Wind_Data()
                                                    {
                                                        Acq_time = winddData.AcquiredTime,
                                                        Data = winddData.Data
                                                    };
                                                wdf.Wind_Data.InsertOnSubmit(data);
                                                // Changes are submitted after every insert, so each
                                                // record is written to the cache before the next one
                                                // is read.
                                                wdf.SubmitChanges();
                                                batch++;
                                                double step = (winddData.AcquiredTime - dtFrom).TotalSeconds / totalSecond;
                                                UpdateProgress(string.Format("下载数据... {0:P1}", step), step);
                                                UpdateLatestInfo(">>> 下载原始数据 ... {0}", batch);

                                                if (batch == 1)
                                                    fisrtTime = winddData.AcquiredTime;

                                            }
                                        }
                                        UpdateProgress("下载数据... 100.0%", 1.0);
                                        // The log line and the progress bar are reset for the
                                        // second phase, which generates the averaged files.
                                        AddInfo(">>> 生成析构数据 ... 0");
                                        UpdateProgress("生成析构数据... 0.0%", 0.0);
                                        /// 处理看是否又数据
                                        if (!_stopSig && batch != 0)
                                        {
                                            AvgTimeGennerator gennerator = new AvgTimeGennerator();
                                            gennerator.AvgType = avgType;

                                            /// 时间起始点判断
                                            gennerator.StartTime = fisrtTime;

                                            // The window's lower bound is exclusive, so starting
                                            // one second before the first record makes the first
                                            // window include it.
                                            DateTime dtLast = fisrtTime.AddSeconds(-1);

                                            /// 重新统计批次
                                            batch = 0;

                                            WindDataAvgGennerator avgGennerator = new WindDataAvgGennerator();

                                            // The generator supplies successive window end times,
                                            // starting from `Current`. Each pass covers cached
                                            // records in (`dtLast`, `dt`], and the loop ends once
                                            // a window end passes `dtTo`.
                                            for (DateTime dt = gennerator.Current; dt <= dtTo; dt = gennerator.Next)
                                            {

                                                if (_stopSig) break;
                                                // The averaging buffer is emptied so that records
                                                // from the previous window do not carry over.
                                                avgGennerator.ClearToCaculating();

                                                // LINQ to SQL query over the cache. It runs only
                                                // when the projection below is enumerated.
                                                var dataTable = wdf.Wind_Data
                                                     .Where(w => (w.Acq_time > dtLast) && (w.Acq_time <= dt))
                                                     .OrderBy(w => w.Acq_time);

                                                // Each cached binary blob is decoded back into raw
                                                // points as it is read.
                                                var winddata = from d in dataTable
                                                               select new WindData
                                                               {
                                                                   AcquiredTime = d.Acq_time,
                                                                   Datas = WindDataHelper.ToWindRawDataArray(d.Data)
                                                               };
                                                foreach (WindData w in winddata) avgGennerator.Add(w);

                                                // When `Generate` returns null, no file is written
                                                // and the file count stays the same. `dtLast` still
                                                // moves forward below.
                                                PointWindData[] ptWindDatas = avgGennerator.Generate(dt);

                                                if (ptWindDatas != null)
                                                {

                                                    // Averaged files are named after the window's end
                                                    // time rather than any single record's time.
                                                    string csvFileName = string.Format("{0}\\{1}_{2}.{3}", folderName,devName, dt.ToString("yyyyMMddHHmmss"), "csv");
                                                    using (StreamWriter writer = new StreamWriter(csvFileName, false, Encoding.UTF8))
                                                    {
                                                        writer.WriteLine("高度(m),水平风向(°),水平风速(m/s),垂直风速(m/s),风信噪比");
                                                        foreach (PointWindData d in ptWindDatas)
                                                        {

                                                            writer.WriteLine(string.Format("{0},{1},{2},{3},{4}",
                                                                d.Height, d.WindDirection, d.WindSpeed, d.VerticalWindSpeed, d.WindSNR));
                                                           
                                                        }
                                                    }
                                                    batch++;
                                                    // Progress is measured at the window end, for
                                                    // example 0.5 when `dt` sits halfway between
                                                    // `dtFrom` and `dtTo`.
                                                    double step = (dt - dtFrom).TotalSeconds / totalSecond;
                                                    UpdateProgress(string.Format("生成析构数据... {0:P1}", step), step);
                                                    UpdateLatestInfo(">>> 生成析构数据 ... {0}", batch);

                                                }
                                                // The bound moves forward even for windows that
                                                // produced no file, so no record is averaged twice.
                                                dtLast = dt;
                                            }
                                            UpdateProgress("生成析构数据... 100.0%", 1.0);
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Login results other than these cases add no failure line to the log.
                            switch (ret)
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
                        // The exception is only logged. Execution goes on to the logout and UI
                        // reset below, so the dialog returns to idle.
                        AddInfo("[{0:t}] !!! 发生了异常", DateTime.Now);
                        AddInfo(ex.Message);
                    }
                    // The run's cloud session ends whatever the outcome.
                    _mxProxy.Logout();
                    // The closing line tells a user stop apart from a normal end. An error also
                    // ends with the normal line unless a stop had been requested.
                    if (_stopSig)
                        AddInfo("[{0:t}] 结束 ===== !!! 用户终止了加载过程。", DateTime.Now);
                    else
                        AddInfo("[{0:t}] 结束 ==========", DateTime.Now);
                    // The run is marked inactive before the controls are restored, so a click
                    // after the button reverts starts a new run.
                    _isRunning = false;
                    SetControlStoped();
                });
                th.Start();

            }
        }

        /// <summary>
        /// Radio buttons are checked in a fixed order and the first checked one wins. If none is
        /// checked, five-minute averaging is the default.
        /// </summary>
        private AverageType GetAvgType()
        {
            if (_rd5Min.IsChecked == true) return AverageType.Minute5;
            if (_rd10Min.IsChecked == true) return AverageType.Minute10;
            if (_rd15Min.IsChecked == true) return AverageType.Minute15;
            if (_rd30Min.IsChecked == true) return AverageType.Minute30;
            if (_rd1Hr.IsChecked == true) return AverageType.Minute60;
            if (_rdRealtime.IsChecked == true) return AverageType.Realtime;

            return AverageType.Minute5;
        }

        private void SetControlRunning()
        {
            // Changes the button text to stop and disables the time pickers and the folder button.
            // The change is queued on the Dispatcher rather than applied at once.
            this.Dispatcher.BeginInvoke(new Action(delegate()
            {
                _btnText.Text = "停止";
                _startTimePicker.IsEnabled = false;
                _endTimePicker.IsEnabled = false;
                _btnSeleteFolder.IsEnabled = false;

            }));
        }
        private void SetControlStoped()
        {
            // Called from the worker thread, so the Dispatcher is needed to move the control
            // changes onto the UI thread.
            this.Dispatcher.BeginInvoke(new Action(delegate()
            {
                _btnText.Text = "导出";
                _startTimePicker.IsEnabled = true;
                _endTimePicker.IsEnabled = true;
                _btnSeleteFolder.IsEnabled = true;
            }));
        }

        private void AddInfo(string format, params object[] args)
        {
            // The message is formatted on the calling thread, and only the finished string is
            // handed to the UI.
            this.AddInfo(string.Format(format, args));
        }

        private void UpdateLatestInfo(string format, params object[] args)
        {
            this.UpdateLatestInfo(string.Format(format, args));
            
        }
        private void AddInfo(string info)
        {
            // Appends a log line. Queued calls run on the UI thread in the order they were made,
            // so the log keeps the worker's order.
            this.Dispatcher.BeginInvoke(new Action(delegate()
            {
                _lst.Items.Add(info);
            }));
            
        }
        private void UpdateLatestInfo(string info)
        {
            this.Dispatcher.BeginInvoke(new Action(delegate()
            {
                // Overwrites the last log line. This lets one counter line, first added by
                // `AddInfo`, update in place instead of adding a line per record.
                _lst.Items[_lst.Items.Count - 1] = info;
            }));
        }

        private void ClearInfo()
        {
            // Empties the log list on the UI thread.
            this.Dispatcher.BeginInvoke(new Action(delegate()
            {
                _lst.Items.Clear();
            }));

        }
        /// <summary>
        /// This overload takes the progress value directly on the bar's scale, with no conversion.
        /// </summary>
        private void UpdateProgress(string stepInfo, int progress)
        {
            this.Dispatcher.BeginInvoke(new Action(delegate()
            {
                _txtStep.Text = stepInfo;
                _progressBar.Value = progress;
            }));
        }
        private void UpdateProgress(string stepInfo, double progress)
        {
            this.Dispatcher.BeginInvoke(new Action(delegate()
            {
                _txtStep.Text = stepInfo;
                // This overload takes a fraction and scales it by 100, so 0.25 sets the bar to 25.
                _progressBar.Value = progress * 100;
            }));

        }

        private void btnSetupLogin_Click(object sender, RoutedEventArgs e)
        {
            // Opens the login setup dialog with a fresh proxy, and tells it whether a valid
            // identity is already stored.
            WNDMX.LoginSetupDlg dlg = new WNDMX.LoginSetupDlg();
            WNDMX.MXProxy client = new WNDMX.MXProxy();
            client.ServiceURL = global::WindDataVisual.Properties.Settings.Default.CloudServer;
                
            dlg.MXClient = client;
            if (client.CheckIDInfo())
                dlg.InitReason = WNDMX.LoginResult.Success;
            else
                dlg.InitReason = WNDMX.LoginResult.NeedLogin;

            // After the dialog is confirmed, the greeting is refreshed from the proxy's user name.
            if (dlg.ShowDialog() == true)
            {
                txtUserName.Text = string.Format("你好, {0}", client.UserName);
                
            }
            // The setup proxy is logged out whether or not the dialog was confirmed.
            client.Logout();
        }
	}
}
