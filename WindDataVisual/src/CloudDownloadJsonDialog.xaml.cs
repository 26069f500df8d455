/*
 * Downloads a device's real-time wind records from a cloud service over a chosen time range and
 * writes each record as a JSON file. The Export button checks the inputs, then starts a background
 * thread. That thread connects through MXProxy, requests the device and pulls records one at a
 * time until the reader returns null or a second click sets the stop flag. SaveWindPartAsJson
 * flattens each record into a WindLidarDataItem. The worker never touches controls itself: log
 * lines, progress and button state are queued through Dispatcher helpers, and _isRunning and
 * _stopSig are shared between the UI thread and the worker.
 */
using LidarWare.Controls.WPF;
using System;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using WindUI.Common;
using Newtonsoft.Json;
using WNDMX;
using WindCache.DataFile;
using Wind.Data;

namespace WindDataVisual
{
    /// <summary>
    /// CloudDownloadJsonDialog.xaml 的交互逻辑
    /// </summary>
    public partial class CloudDownloadJsonDialog : Window
    {
        /// <summary>
        /// Fixed site id written into every exported record, whatever device name the user types.
        /// </summary>
        private readonly string _siteID = "SW4206001";

        /// <summary>
        /// Proxy for the current run; it is created on the worker thread and logged out when that
        /// run finishes.
        /// </summary>
        private MXProxy _mxProxy = null;
        /// <summary>
        /// While true, the Export button acts as a Stop button; the worker clears it when the run
        /// ends.
        /// </summary>
        private bool _isRunning = false;
        /// <summary>
        /// Read by the worker between records; raised only by a click during a run.
        /// </summary>
        private bool _stopSig = false;

        public CloudDownloadJsonDialog()
        {
            InitializeComponent();
            // A throwaway proxy is used only to check stored login info for the greeting; it is
            // not kept.
            MXProxy mxc = new MXProxy();
            mxc.ServiceURL = Properties.Settings.Default.CloudServer;
            if (mxc.CheckIDInfo())
            {
                this.txtUserName.Text = string.Format("你好, {0}", mxc.UserName);
            }
            else
            {
                this.txtUserName.Text = "需要您登录云端。";
            }
        }

        private void btnSetupLogin_Click(object sender, RoutedEventArgs e)
        {
            LoginSetupDlg dlg = new LoginSetupDlg();
            MXProxy mxc = new MXProxy();
            mxc.ServiceURL = Properties.Settings.Default.CloudServer;
            dlg.MXClient = mxc;

            // The login dialog opens in the state that matches whether the stored identity is
            // still valid.
            if (mxc.CheckIDInfo())
                dlg.InitReason = LoginResult.Success;
            else
                dlg.InitReason = LoginResult.NeedLogin;

            if (dlg.ShowDialog() == true)
            {
                this.txtUserName.Text = string.Format("你好, {0}", mxc.UserName);
            }
            // The dialog's proxy is logged out afterwards whether or not the login succeeded.
            mxc.Logout();
        }

        private void _btnSeleteFolder_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.FolderBrowserDialog folderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog();
            if (folderBrowserDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                _txtFolderName.Text = folderBrowserDialog.SelectedPath;
            }
        }

        private void _btnLoad_Click(object sender, RoutedEventArgs e)
        {
            // A click during a run only raises the flag, so stopping is not immediate. The worker
            // notices it after the current record is saved, and the worker itself restores the
            // controls.
            if (_isRunning)
            {
                _stopSig = true;
                return;
            }


            // The checks run in order, and the first one that fails shows its message and starts
            // nothing.
            if (string.IsNullOrEmpty(_txtDevName.Text))
            {
                System.Windows.MessageBox.Show("请填写设备编号。");
                return;
            }
            else if (_startTimePicker.SelectedDateTime == null || _endTimePicker.SelectedDateTime == null)
            {
                System.Windows.MessageBox.Show("请选择起止时间。");
                return;
            }
            else if (_startTimePicker.SelectedDateTime.Value >=
            _endTimePicker.SelectedDateTime.Value)
            {
                System.Windows.MessageBox.Show("起始时间必须小于截止时间，请重新选择。");
                return;
            }
            else if (string.IsNullOrEmpty(_txtFolderName.Text))
            {
                System.Windows.MessageBox.Show("请选择文件目录。");
                return;
            }
            // The flag must be cleared here, or a stop left over from the previous run would end
            // this run before its first record.
            _stopSig = false;
            _isRunning = true;
            SetControlRunning();
            // Control values are copied into locals because the worker thread must not read WPF
            // controls.
            DateTime dtFrom = _startTimePicker.SelectedDateTime.Value;
            DateTime dtTo = _endTimePicker.SelectedDateTime.Value;
            string folderName = _txtFolderName.Text;
            string comment = this._txtComment.Text;
            string devName = _txtDevName.Text;
            System.Threading.Thread thread = new Thread(delegate (object param)
           {
               _mxProxy = new MXProxy();
               _mxProxy.ServiceURL = Properties.Settings.Default.CloudServer;
               AddInfo("[{0:t}] ------ 开始加载数据 ------", DateTime.Now);
               // Denominator for progress, which the earlier check keeps positive. For a
               // twelve-hour range, total is 43200; a record acquired three hours in gives
               // 10800/43200 = 0.25, shown as 25.0% with a bar value of 25.
               double total = (dtTo - dtFrom).TotalSeconds;
               try
               {
                   AddInfo("连接云端 ... ");
                   int count = 0;
                   // Connect relies on the stored login; only Success goes on to the device
                   // request.
                   LoginResult retval = _mxProxy.Connect();
                   if (retval == LoginResult.Success)
                   {
                       AddInfo("请求设备 < {0} > ... ", devName);
                       WNDDAU.Data.WDLidarInfo info = _mxProxy.Client.AccessLidar(devName, 1);
                       // A null result is reported as an unknown device.
                       if (info != null)
                       {
                           //setp2: download wind raw data
                           AddInfo(">>> 下载原始数据 ... 0");
                           // Opens the query; ReadNextRealtimeWindData then yields one record per
                           // call and returns null when none are left.
                           _mxProxy.Client.BeginQueryRealtimeWindData(dtFrom, dtTo);

                           while (!_stopSig)
                           {
                               WindDataBin dataBin = _mxProxy.Client.ReadNextRealtimeWindData();
                               if (dataBin == null)
                               {
                                   break;
                               }
                               // If saving fails, the exception propagates to the catch below and
                               // the loop ends.
                               SaveWindPartAsJson(dataBin, folderName);

                               count += 1;
                               double progress = (dataBin.AcquiredTime - dtFrom).TotalSeconds / total;
                               UpdateProgress(string.Format("下载数据... {0:P1}", progress), progress);
                               // Replaces the last log entry, so the running count overwrites the
                               // line added before the loop instead of growing the list.
                               UpdateLatestInfo(">>> 下载 ... {0}", count);
                           }
                           // Also reached after a user stop, so the bar shows full in either case.
                           UpdateProgress("下载数据... 100.0%", 1.0);
                       }
                       else
                       {
                           AddInfo("失败，设备不存在！");
                       }
                   }
                   else
                   {
                       // Any other failed result ends the run without a specific message.
                       switch (retval)
                       {
                           case LoginResult.NetworkTimeOut:
                               AddInfo("失败，网络超时。 ");
                               break;
                           case LoginResult.InvalidUserName:
                           case LoginResult.NeedLogin:
                               AddInfo("登录失败，请检查用户名和密码。 ");
                               break;
                           default:
                               break;
                       }
                   }
               }
               catch (Exception ex)
               {
                   AddInfo("[{0:t}] !!! 发生了异常", DateTime.Now);
                   AddInfo(ex.Message);
               }
               // The run's cloud session ends whatever the outcome.
               _mxProxy.Logout();

               // The flag is still set only if the user clicked Stop, which picks the closing
               // message.
               if (_stopSig)
                   AddInfo("[{0:t}] 结束 ===== !!! 用户终止了加载过程。", DateTime.Now);
               else
                   AddInfo("[{0:t}] 结束 ==========", DateTime.Now);

               // The flag is cleared before the controls are restored, so the next click starts a
               // new run.
               _isRunning = false;
               SetControlStoped();
           });
            thread.Start();
        }

        private void SaveWindPartAsJson(WindDataBin raw, string folderName)
        {
            // The file name is the acquisition time to the second, inside a per-day subfolder. Two
            // records in the same second map to the same path, and the later one replaces the
            // earlier because FileMode.Create truncates.
            string fileName = string.Format("{0}.json", raw.AcquiredTime.ToString("yyyyMMddHHmmss"));
            string filePath = string.Format("{0}\\{1}\\", folderName, raw.AcquiredTime.ToString("yyyyMMdd"));
            if (!System.IO.Directory.Exists(filePath))
                System.IO.Directory.CreateDirectory(filePath);
            string fullName = string.Format("{0}{1}", filePath, fileName);

            // The four arrays run parallel to the converted entries: index i in each describes the
            // same range gate.
            WindRawData[] rawDa = WindDataHelper.ToWindRawDataArray(raw.Data);
            int[] heights = new int[rawDa.Length];
            float[] fengsu = new float[rawDa.Length];
            float[] dir = new float[rawDa.Length];
            float[] z = new float[rawDa.Length];
            for (int i = 0; i < rawDa.Length; i++)
            {
                // The range is truncated to a whole number.
                heights[i] = (int)rawDa[i].Range;
                // -999 marks a missing value in place of NaN; the same marker is used for the
                // absent location below.
                fengsu[i] = float.IsNaN(rawDa[i].WindSpeed) ? -999f : rawDa[i].WindSpeed;
                dir[i] = float.IsNaN(rawDa[i].WindDirection) ? -999f : rawDa[i].WindDirection;
                z[i] = float.IsNaN(rawDa[i].VerticalAirFlow) ? -999f : rawDa[i].VerticalAirFlow;
            }

            // snr is never set here, so the serializer writes it as null.
            WindLidarDataItem item = new WindLidarDataItem()
            {
                siteid = _siteID,
                dataTime = raw.AcquiredTime.ToString("yyyy-MM-dd HH:mm:ss"),
                longitude = (raw.Location == null) ? -999f : raw.Location.Longitude,
                latitude = (raw.Location == null) ? -999f : raw.Location.Latitude,
                height = heights,
                shuipingfengsu = fengsu,
                shuipingfengxiang = dir,
                chuizhifeng = z
            };
            try
            {
                // Each record becomes one unindented JSON line in its own file.
                string json = JsonConvert.SerializeObject(item, Formatting.None);
                using (FileStream fs = new FileStream(fullName, FileMode.Create, FileAccess.ReadWrite))
                {
                    using (StreamWriter sw = new StreamWriter(fs))
                    {
                        sw.WriteLine(json);
                    }
                }
            }
            catch (Exception ex)
            {
                AddInfo(string.Format("Save Wind Lidar Data as JSON File which file name is {0} ... throw exception \r\n{1} \r\n{2}", fileName, ex.Message, ex.StackTrace));
                // The run ends here: the record is not counted and the next progress line does not
                // overwrite this one.
                throw;
            }
        }

        private void SetControlRunning()
        {
            // BeginInvoke queues the change and returns at once, so the worker never blocks on the
            // UI thread.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                this._btnText.Text = "停止";
                // The device name box and the button stay enabled; the button has to stay usable
                // to act as Stop.
                _startTimePicker.IsEnabled
                = _endTimePicker.IsEnabled
                = _btnSeleteFolder.IsEnabled
                = false;
            }));
        }

        private void SetControlStoped()
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                this._btnText.Text = "导出";
                _startTimePicker.IsEnabled
                = _endTimePicker.IsEnabled
                = _btnSeleteFolder.IsEnabled
                = true;
            }));
        }

        /// <summary>
        /// Formatting happens on the calling thread; only the finished string is queued.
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
        private void UpdateLatestInfo(string info)
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                // Assumes the list already holds at least one entry, since the index is Count - 1.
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
        /// This overload sets the bar value directly, unlike the double overload below, which
        /// scales its input.
        /// </summary>
        private void UpdateProgress(string stepInfo, int progress)
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                this._txtStep.Text = stepInfo;
                this._progressBar.Value = progress;
            }));
        }

        private void UpdateProgress(string stepInfo, double progress)
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                this._txtStep.Text = stepInfo;
                // A fraction from 0 to 1 is scaled to the bar's 0–100 range; 0.25 becomes 25.
                this._progressBar.Value = progress * 100;
            }));
        }
    }

    /// <summary>
    /// Serialized as-is by JsonConvert, so the property names become the JSON keys exactly as
    /// written.
    /// </summary>
    public class WindLidarDataItem
    {
        public WindLidarDataItem()
        {
        }

        public string siteid { get; set; }
        public string dataTime { get; set; }
        public float longitude { get; set; }
        public float latitude { get; set; }
        public int[] height { get; set; }
        public float[] shuipingfengxiang { get; set; }
        public float[] shuipingfengsu { get; set; }
        public float[] chuizhifeng { get; set; }
        /// <summary>
        /// Never filled by this dialog.
        /// </summary>
        public float[] snr { get; set; }
    }
}
