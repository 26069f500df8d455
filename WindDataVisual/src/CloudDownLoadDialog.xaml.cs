/*
 * Downloads the wind records of one device over a chosen time range from a cloud service into a
 * new local SQL Server Compact file, and shows progress and a log in the window. The export button
 * first checks the inputs, then starts a worker thread that connects, asks for the device, reads
 * records one at a time into the file and finally writes one summary row. While a run is going,
 * the same button sends a stop request instead. _isRunning and _stopSig are shared by the UI
 * thread and the worker. Every UI change the worker makes goes through Dispatcher.BeginInvoke. A
 * second button opens the login setup dialog.
 */
using System;
using System.IO;
using System.Linq.Expressions;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using System.Data.SqlServerCe;
using WindDataVisual.Properties;
using LidarWare.Tools;
using WindDataLoader;
using WindCache.DataFile;

using WNDMX;

namespace WindDataVisual
{
    /// <summary>
    /// CloudDownLoadDialog.xaml 的交互逻辑
    /// </summary>
    public partial class CloudDownLoadDialog : Window
    {
        /// <summary>
        /// Set on the UI thread before the worker starts, and cleared only inside the action that
        /// SetControlStoped dispatches. A click during a download therefore turns into a stop
        /// request.
        /// </summary>
        bool _isRunning = false;
        /// <summary>
        /// The worker's read loop checks this before each record. Setting it ends the loop after
        /// the current record, and the summary row is still written.
        /// </summary>
        bool _stopSig = false;
        /// <summary>
        /// Each worker run replaces this with a new proxy and logs it out at the end.
        /// </summary>
        WNDMX.MXProxy _mxProxy = null;

        public CloudDownLoadDialog()
        {
            InitializeComponent();

            // A short-lived proxy, used only to check whether stored identity info exists so the
            // user can be greeted. It is not kept in _mxProxy.
            WNDMX.MXProxy mxProxy = new WNDMX.MXProxy();
            mxProxy.ServiceURL = Settings.Default.CloudServer;

            if (mxProxy.CheckIDInfo())  // has logged?
            {
                this.txtUserName.Text = string.Format("你好, {0}", mxProxy.UserName);
            }
            else    // need to input 
            {
                this.txtUserName.Text = "需要您登录云端。";
            }
        }
        
        /// <summary>
        /// The current text box value is offered as the default name, and the .wdf extension is
        /// added when the user leaves it out.
        /// </summary>
        private void _btnSeleteFile_Click(object sender, RoutedEventArgs e)
        {
            SaveFileDialog dlg = new SaveFileDialog();
            dlg.Filter = "风廓线数据文件|*.wdf";
            dlg.AddExtension = true;
            dlg.DefaultExt = "wdf";
            dlg.FileName = _txtFileName.Text;
            // ShowDialog returns a nullable bool, so comparing with true treats both cancel and
            // null as no choice.
            if ( true == dlg.ShowDialog())
            {
                _txtFileName.Text = dlg.FileName;
            }
        }

        private void _btnLoad_Click(object sender, RoutedEventArgs e)
        {
            // While a run is going, a click only raises the stop flag. The worker notices it
            // between records.
            if ( _isRunning ) { _stopSig = true; return; }

            if ( string.IsNullOrEmpty(this._txtDevName.Text))
            {
                MessageBox.Show("请填写设备编号。");
                return;
            }
            if ((this._startTimePicker.SelectedDateTime.HasValue == false) ||
                (this._endTimePicker.SelectedDateTime.HasValue == false))
            {
                MessageBox.Show("请选择起止时间。");
                return;
            }
            // The start must be strictly earlier than the end. This also keeps dTotalSeconds below
            // positive, so the progress fraction never divides by zero.
            if (this._startTimePicker.SelectedDateTime.Value >= this._endTimePicker.SelectedDateTime.Value)
            {
                MessageBox.Show("起始时间必须小于截止时间，请重新选择。");
                return;
            }
            if (string.IsNullOrEmpty(this._txtFileName.Text))
            {
                MessageBox.Show("请选择文件名。");
                return;
            }

            // The stop flag is cleared before the run starts, so a stop left over from the
            // previous run cannot end this one at once.
            _stopSig = false;
            _isRunning = true;
            SetControlRunning();

            // The inputs are copied into locals on the UI thread because the worker thread must
            // not read WPF controls.
            DateTime dtFrom = _startTimePicker.SelectedDateTime.Value;
            DateTime dtTo = _endTimePicker.SelectedDateTime.Value;
            string fileName = _txtFileName.Text;
            string comment = _txtComment.Text;
            string devName = _txtDevName.Text;

            // The lambda takes its inputs from the captured locals, so the thread parameter is not
            // used.
            Thread thProc = new Thread((param) =>
                {
                    _mxProxy = new MXProxy() ;
                    _mxProxy.ServiceURL = Settings.Default.CloudServer;
                    this.AddInfo("[{0:t}] ------ 开始加载数据 ------", DateTime.Now);
                    // The length of the requested range, used for progress. For example, a 2-hour
                    // range gives 7200 s, so a record acquired 1800 s after dtFrom shows 25%.
                    double dTotalSeconds = ( dtTo - dtFrom ).TotalSeconds;

                    try
                    {
                        this.AddInfo("连接云端 ... ");

                        int   nTotal = 0;
                        // Only Success goes on to download. The other handled results just log a
                        // message, and any unhandled result goes straight to logout with no
                        // message.
                        LoginResult result = _mxProxy.Connect();
                        switch( result)
                        {
                            case LoginResult.Success:
                                {
                                    this.AddInfo(string.Format("请求设备 < {0} > ... ", devName));
                                    // A null result is reported as a device that does not exist.
                                    var info = _mxProxy.Client.AccessLidar(devName, 1);
                                    if (null != info)
                                    {
                                        // This log line is a placeholder. UpdateLatestInfo
                                        // overwrites it with the running count, because it
                                        // replaces the last list item.
                                        AddInfo(">>> 下载 ... 0");
                                        // Starts the query. ReadNextRealtimeWindData then returns
                                        // records one at a time, until it returns null.
                                        _mxProxy.Client.BeginQueryRealtimeWindData(dtFrom, dtTo);

                                        SqlCeConnectionStringBuilder builder =
                                            new SqlCeConnectionStringBuilder();
                                        // Both limits are in megabytes in a SQL Server Compact
                                        // connection string.
                                        builder.TempFileMaxSize = 1024;
                                        builder.MaxDatabaseSize = 1024;
                                        builder.DataSource = fileName;
                                        // Any file already at the path is deleted so that
                                        // CreateDatabase makes a new one.
                                        if (File.Exists(fileName)) File.Delete(fileName);
                                        using (var connection =
                                            new SqlCeConnection(builder.ConnectionString))
                                        {
                                            using (var context = new WindCacheDataFile(connection))
                                            {
                                                context.CreateDatabase();
                                                DateTime dtStart = DateTime.Now;
                                                DateTime dtEnd = DateTime.Now;
                                                while( _stopSig == false)
                                                {
                                                    var data = _mxProxy.Client.ReadNextRealtimeWindData();
                                                    if (null == data) break;
                                                    WindCache.DataFile.Wind_Data wd = new WindCache.DataFile.Wind_Data
                                                    {
                                                        Acq_time = data.AcquiredTime,
                                                        Data = data.Data
                                                    };
                                                    // The first record sets the start time and each
                                                    // later record moves the end time. If no record is
                                                    // read, both keep the time the loop began.
                                                    if (nTotal == 0) dtStart = data.AcquiredTime;
                                                    dtEnd = data.AcquiredTime;
                                                    context.Wind_Data.InsertOnSubmit(wd);
                                                    // Each record is submitted on its own, so rows
                                                    // already read stay in the file after a stop.
                                                    context.SubmitChanges();
                                                    nTotal++;
                                                    // The fraction of the requested span that has been
                                                    // covered, judged by the record's acquisition time.
                                                    double p = (data.AcquiredTime - dtFrom).TotalSeconds / dTotalSeconds;
                                                    UpdateProgress(string.Format("下载数据... {0:P1}",p), p);
                                                    UpdateLatestInfo(">>> 下载 ... {0}", nTotal);
                                                }
                                                // The summary row is written when the loop ends by a
                                                // stop or by a null record. An exception inside the
                                                // loop skips it.
                                                context.Basic_Info.InsertOnSubmit(
                                                    new WindCache.DataFile.Basic_Info
                                                    {
                                                        Average_type = -1,
                                                        Data_count = nTotal,
                                                        Start_time = dtStart,
                                                        End_time = dtEnd
                                                    });
                                                context.SubmitChanges();
                                                // Shows 100% even when the stream ended early or the
                                                // user stopped it.
                                                UpdateProgress("下载数据... 100.0%", 1.0);
                                            }
                                        }

                                    }
                                    else
                                    {
                                        this.AddInfo("失败，设备不存在！");
                                    }
                                }
                                break;
                                case LoginResult.NetworkTimeOut:
                                    this.AddInfo("失败，网络超时。 ");
                                    break;
                            case LoginResult.InvalidUserName:
                            case LoginResult.NeedLogin:
                                this.AddInfo("登录失败，请检查用户名和密码。 ");
                                break;
                        }
                    }
                    catch(Exception ex)
                    {
                        // Any exception is only logged. Control then continues to logout and to
                        // the end-of-run message.
                        this.AddInfo("[{0:t}] !!! 发生了异常", DateTime.Now);
                        this.AddInfo(ex.Message);
                    }
                    // The run's cloud session ends whatever the outcome.
                    _mxProxy.Logout();

                    // The closing message depends on whether a stop was requested.
                    if (_stopSig) this.AddInfo("[{0:t}] 结束 ===== !!! 用户终止了加载过程。", DateTime.Now);
                    else this.AddInfo("[{0:t}] 结束 ==========", DateTime.Now);

                    // Re-enables the controls and clears _isRunning on the UI thread. Until that
                    // queued action runs, clicks still count as stop requests.
                    SetControlStoped();
                }
            );

            thProc.Start();
        }

        /// <summary>
        /// The change is queued, so the button label switches only after the click handler returns.
        /// The device name and file name boxes stay enabled.
        /// </summary>
        private  void  SetControlRunning()
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    this._btnText.Text = "停止";
                    _startTimePicker.IsEnabled = false;
                    _endTimePicker.IsEnabled = false;
                    _btnSeleteFile.IsEnabled = false;
                    return;
                }));
        }
            
        /// <summary>
        /// Undoes SetControlRunning. It also clears _isRunning inside the dispatched action, so the
        /// flag is only reset on the UI thread.
        /// </summary>
        private void SetControlStoped()
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    this._btnText.Text = "导出";
                    this._startTimePicker.IsEnabled = true;
                    this._endTimePicker.IsEnabled = true;
                    this._btnSeleteFile.IsEnabled = true;
                    _isRunning = false;
                })
            );
        }

        #region Progress & Info
        /// <summary>
        /// These overloads format the message on the calling thread and pass the finished string to
        /// the dispatching versions.
        /// </summary>
        private void AddInfo(string format, params object[] args)
        {
            AddInfo(string.Format(format, args));
        }
        private void UpdateLatestInfo(string format, params object[] args)
        {
            UpdateLatestInfo(string.Format(format, args));
        }

        private void AddInfo(string info)
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                this._lst.Items.Add(info);
            }));
        }
        /// <summary>
        /// Replaces the last list item. It expects an earlier AddInfo to have added a line, because
        /// an empty list gives index -1.
        /// </summary>
        private void UpdateLatestInfo(string info)
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    this._lst.Items[this._lst.Items.Count - 1] = info;
                }));
        }
        private void ClearInfo()
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                this._lst.Items.Clear();
            }));
        }
        /// <summary>
        /// The int overload treats progress as already on the 0–100 scale. The double overload
        /// below takes a fraction from 0 to 1 and multiplies it by 100, so 0.25 becomes 25.
        /// </summary>
        private void UpdateProgress(string stepInfo, int progress)
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    this._txtStep.Text = stepInfo;
                    this._progressBar.Value = progress;
                })
            );
        }
        private void UpdateProgress(string stepInfo, double progress)
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    this._txtStep.Text = stepInfo;
                    this._progressBar.Value = progress*100.0;
                })
            );
        }
        #endregion

        private void btnSetupLogin_Click(object sender, RoutedEventArgs e)
        {
            // A fresh proxy is given to the dialog. InitReason tells it whether stored identity
            // already exists. On OK the greeting shows the proxy's user name, and the proxy is
            // logged out either way.
            LoginSetupDlg dlg = new LoginSetupDlg();

            MXProxy proxy = new MXProxy();
            proxy.ServiceURL = Settings.Default.CloudServer;

            dlg.MXClient = proxy;

            if (proxy.CheckIDInfo())  // has logged?
                dlg.InitReason = WNDMX.LoginResult.Success;
            else
                dlg.InitReason = WNDMX.LoginResult.NeedLogin;

            if (dlg.ShowDialog() == true)
            {
                this.txtUserName.Text = string.Format("你好, {0}", proxy.UserName);
            }
            proxy.Logout();
        }
    }
}
