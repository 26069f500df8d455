/*
 * Runs a WPF dialog that downloads wind measurements from a device for a chosen time span and
 * writes them to one CSV file, keeping only heights within a user range. The button handler checks
 * the form, then starts a worker thread that connects through WND3000Proxy and reads records until
 * none remain or the shared stop flag is set. In realtime mode each record's points go straight to
 * the CSV. Otherwise all records are first cached in a fresh SQL Server Compact file, then
 * averaged slot by slot, and the averages are written. The worker never touches controls directly:
 * every status line, progress update and button state change is queued to the UI thread through
 * Dispatcher.BeginInvoke.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using WND3000.Client;
using WNDDAU.Data;
using System.IO;
using Wind.Data;
using WindDataLoader;
using WindCache.DataFile;
using System.Data.Common;
using System.Data.SqlServerCe;
namespace WindDataVisual
{
    /// <summary>
    /// Interaction logic for DownloadCSVInOneFileDialog.xaml
    /// </summary>
    public partial class DownloadCSVInOneFileDialog : Window
    {
        /// <summary>
        /// Created anew by each download run on the worker thread and disconnected at the end of
        /// that run.
        /// </summary>
        private WND3000Proxy _client = null;
        /// <summary>
        /// True while a worker thread is active; the download button reads it to choose between
        /// starting a run and requesting a stop.
        /// </summary>
        private bool _isRunning = false;
        /// <summary>
        /// Set by a second click on the button and polled by the worker at the top of each read or
        /// averaging loop, so the current record or slot finishes before the run stops; cleared
        /// before each new run.
        /// </summary>
        private bool _stopSig = false;

        public DownloadCSVInOneFileDialog()
        {
            InitializeComponent();
        }

        private void _btnSeleteFolderClick(object sender, RoutedEventArgs e)
        {
            // Uses the Windows Forms folder picker; the chosen path is copied into the text box
            // only when the user confirms with OK.
            System.Windows.Forms.FolderBrowserDialog d = new System.Windows.Forms.FolderBrowserDialog();
            if (d.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                this._txtFolderName.Text = d.SelectedPath;
            }
        }

        private void _btnDownLoad_Click(object sender, RoutedEventArgs e)
        {
            // The same button starts and stops: while a run is active, a click only raises the
            // stop flag and returns.
            if (_isRunning)
            {
                this._stopSig = true;
            }
            else
            {
                // Each check below shows a message and returns on the first failure, so nothing
                // runs until the device name, both times, the folder and a numeric height range
                // are all valid.
                if (string.IsNullOrEmpty(this._txtDevName.Text))
                {
                    MessageBox.Show("请填写设备编号。"); return;
                }

                if (!this._startTimePicker.SelectedDateTime.HasValue || !this._endTimePicker.SelectedDateTime.HasValue)
                {
                    MessageBox.Show("请选择起止时间。"); return;
                }

                // Equal start and end times are rejected too, which keeps totalSeconds in the
                // worker above zero for the progress ratios.
                if (this._startTimePicker.SelectedDateTime.Value >= this._endTimePicker.SelectedDateTime.Value)
                {
                    MessageBox.Show("起始时间必须小于截止时间，请重新选择。"); return;
                }

                if (string.IsNullOrEmpty(this._txtFolderName.Text))
                {
                    MessageBox.Show("请选择文件目录。"); return;
                }

                if (string.IsNullOrEmpty(this._txtMinRange.Text) || string.IsNullOrEmpty(this._txtMaxRange.Text))
                {
                    MessageBox.Show("请填写高度范围值。"); return;
                }

                int minRange = 0, maxRange = 0;
                if (!int.TryParse(this._txtMinRange.Text, out minRange) ||
                    !int.TryParse(this._txtMaxRange.Text, out maxRange))
                {
                    MessageBox.Show("当前高度范围不为数值型，请正确填写高度范围值。"); return;
                }

                // Strict order is required; the filters later keep heights from minRange to
                // maxRange inclusive, so with 100 and 300 both 100 and 300 are kept.
                if (!(minRange < maxRange))
                {
                    MessageBox.Show("高度范围起始数值必须小于终止数值。"); return;
                }


                // Flags are set before the thread starts, so a click arriving right after this one
                // is already treated as a stop request.
                _stopSig = false;
                _isRunning = true;
                SetControlRunning();
                // Control values are copied into locals here because the worker thread below must
                // not read WPF controls.
                DateTime dtFrom = this._startTimePicker.SelectedDateTime.Value;
                DateTime dtTo = this._endTimePicker.SelectedDateTime.Value;
                string folderName = this._txtFolderName.Text;
                string comment = this._txtComment.Text;
                string devName = this._txtDevName.Text;

                AverageType avgType = this.GetAvgType();

                System.Threading.Thread t1 = new System.Threading.Thread(
                    new System.Threading.ParameterizedThreadStart(param =>
                    {
                        // Denominator for all progress ratios: from 10:00 to 12:00 gives 7200
                        // seconds, and a record acquired at 11:00 reports 3600/7200 = 0.5, shown
                        // as 50.0%.
                        double totalSeconds = (dtTo - dtFrom).TotalSeconds;
                        
                        this._client = new WND3000Proxy();
                        try
                        {
                            int count = 0;
                            // A null result means the connection failed; the run then only logs
                            // that and falls through to disconnect and finish.
                            WDLidarInfo info = this._client.Connect(devName, 34563);
                            if (info == null)
                            {
                                this.AddInfo("[{0:t}] ------ 连接设备未成功，请检查网络！ ------", DateTime.Now);
                            }
                            else
                            {
                                if (avgType == AverageType.Realtime)
                                {
                                    this.AddInfo("[{0:t}] ------ 开始加载数据 ------", DateTime.Now);

                                    // Placeholder line that ReplaceInfo overwrites in the loop;
                                    // ReplaceInfo always targets the last list item, so this
                                    // AddInfo must come first.
                                    this.AddInfo(">>> 下载 ... 0");
                                    this._client.BeginQueryWindData(dtFrom, dtTo);
                                    // The name is the folder, then device, start and end stamps in
                                    // yyyyMMddHHmm form and RawData.csv joined by underscores; an
                                    // existing file of that name is overwritten.
                                    string fileName = string.Format("{0}\\{1}_{2}_{3}_{4}", folderName, devName, dtFrom.ToString("yyyyMMddHHmm"), dtTo.ToString("yyyyMMddHHmm"), "RawData.csv");
                                    using (StreamWriter ss = new StreamWriter(fileName, false, Encoding.UTF8))
                                    {
                                        ss.WriteLine("时间,高度(m),水平风向(°),水平风速(m/s),垂直风速(m/s)");
                                        while (!this._stopSig)
                                        {
                                            // Returns records one at a time for the query started
                                            // above; null ends the stream.
                                            WindDataBin data = this._client.ReadNextRealtimeWindData();
                                            if (data == null)
                                            {
                                                break;
                                            }
                                            // Each record expands to per-height points; only
                                            // points inside the height range become CSV rows,
                                            // stamped with the record's acquisition time.
                                            var ds = WindDataHelper.ToWindRawDataArray(data.Data);
                                            foreach (var i in ds)
                                            {
                                                if (i.Range >= minRange && i.Range <= maxRange)
                                                {
                                                    ss.WriteLine(string.Format("{0},{1},{2},{3},{4}",
                                                        data.AcquiredTime, i.Range, i.WindDirection, i.WindSpeed, i.VerticalAirFlow));
                                                }
                                            }
                                            // Counts records, not rows, so a record with no point
                                            // in range still advances the counter.
                                            count++;

                                            double currentSeconds = (data.AcquiredTime - dtFrom).TotalSeconds;
                                            double pg = currentSeconds / totalSeconds;
                                            ScheduleProgress(string.Format("下载数据... {0:P1}", pg), pg);
                                            this.ReplaceInfo(">>> 下载原始数据 ... {0}", count);
                                        }
                                        // Reported after the loop whether it ended because the
                                        // data ran out or because of a stop.
                                        ScheduleProgress(string.Format("下载数据... 100.0%"), 1.0);
                                    }
                                }
                                else
                                {
                                    this.AddInfo(">>> 下载原始数据 ... 0");

                                    this._client.BeginQueryWindData(dtFrom, dtTo);

                                    // Relative path, so the cache lives in the process's current
                                    // directory; any previous file there is deleted before the
                                    // database is created.
                                    string dbFile = "wcdftemp";
                                    SqlCeConnectionStringBuilder csb = new SqlCeConnectionStringBuilder();
                                    // Both size limits are set to 1024, which SQL Server Compact
                                    // reads as megabytes.
                                    csb.TempFileMaxSize = 1024;
                                    csb.MaxDatabaseSize = 1024;
                                    csb.DataSource = dbFile;

                                    if (System.IO.File.Exists(dbFile))
                                        System.IO.File.Delete(dbFile);

                                    using (SqlCeConnection conn = new SqlCeConnection(csb.ConnectionString))
                                    using (WindCacheDataFile dw = new WindCacheDataFile(conn))
                                    {
                                        // Creates the schema in the fresh file; every record
                                        // downloaded in this run is inserted here before any
                                        // averaging begins.
                                        dw.CreateDatabase();

                                        DateTime firstDataTime = new DateTime();

                                        while (!this._stopSig)
                                        {
                                            WindDataBin data = this._client.ReadNextRealtimeWindData();

                                            if (data == null)
                                            {
                                                break;
                                            }

                                            Wind_Data wd = new Wind_Data()
                                            {
                                                Acq_time = data.AcquiredTime,
                                                Data = data.Data,
                                            };
                                            dw.Wind_Data.InsertOnSubmit(wd);
                                            // Each record is committed to the cache file as soon
                                            // as it is read.
                                            dw.SubmitChanges();

                                            count++;

                                            double currentSeconds = (data.AcquiredTime - dtFrom).TotalSeconds;
                                            double pg = currentSeconds / totalSeconds;
                                            ScheduleProgress(string.Format("下载数据... {0:P1}", pg), pg);
                                            this.ReplaceInfo(">>> 下载原始数据 ... {0}", count);

                                            // Only the first record sets firstDataTime; it is the
                                            // starting point for the averaging slots below.
                                            if (count == 1)
                                            {
                                                firstDataTime = data.AcquiredTime;
                                            }
                                        }

                                        ScheduleProgress(string.Format("下载数据... 100.0%"), 1.0);

                                        //处理析构数据
                                        this.AddInfo(">>> 生成析构数据 ... 0");
                                        // Progress restarts at zero for the second phase, and a
                                        // new placeholder line is added for ReplaceInfo to
                                        // overwrite.
                                        ScheduleProgress("生成析构数据... 0.0%", 0.0);

                                        // Averaging is skipped after a stop or when no record
                                        // arrived, and the output file is then not created.
                                        if (!this._stopSig && count != 0)
                                        {
                                            AvgTimeGennerator generator = new AvgTimeGennerator();

                                            generator.AvgType = avgType;
                                            generator.StartTime = firstDataTime;
                                            // One second before the first record, so that record
                                            // passes the window test Acq_time > lastDateTime
                                            // below; with a first record at 10:00:00 the bound is
                                            // 09:59:59.
                                            DateTime lastDateTime = firstDataTime.AddSeconds(-1);

                                            // Reused to count the averaged slots that produced
                                            // output.
                                            count = 0;
                                            WindDataAvgGennerator avgGennerator = new WindDataAvgGennerator();
                                            // Same naming as the raw file, but the last part is
                                            // the averaging type's name followed by .csv.
                                            string fileName = string.Format("{0}\\{1}_{2}_{3}_{4}.{5}", folderName, devName, dtFrom.ToString("yyyyMMddHHmm"), dtTo.ToString("yyyyMMddHHmm"), avgType, "csv");
                                            using (StreamWriter ss = new StreamWriter(fileName, false, Encoding.UTF8))
                                            {
                                                ss.WriteLine("时间, 高度(m),水平风向(°),水平风速(m/s),垂直风速(m/s)");
                                                // Slot ends come from the generator; the loop runs
                                                // while a slot end is at or before the requested end
                                                // time.
                                                for (DateTime dt = generator.Current; dt <= dtTo; dt = generator.Next)
                                                {
                                                    if (this._stopSig)
                                                    {
                                                        break;
                                                    }

                                                    // Resets the accumulator so each slot averages only
                                                    // its own records.
                                                    avgGennerator.ClearToCaculating();

                                                    // Each slot takes records after the previous slot
                                                    // end and up to this slot end, so consecutive
                                                    // windows neither overlap nor skip a record; records
                                                    // are fed in acquisition-time order.
                                                    IQueryable<WindData> query = from w in dw.Wind_Data
                                                                                 where w.Acq_time > lastDateTime && w.Acq_time <= dt
                                                                                 orderby w.Acq_time
                                                                                 select new WindData()
                                                                                 {
                                                                                     AcquiredTime = w.Acq_time,
                                                                                     Datas = WindDataHelper.ToWindRawDataArray(w.Data),
                                                                                 };
                                                    foreach (var i in query)
                                                        avgGennerator.Add(i);

                                                    // A null result leaves the slot out of the file and
                                                    // the counters, but lastDateTime still advances
                                                    // below.
                                                    PointWindData[] avg = avgGennerator.Generate(dt);
                                                    if (avg != null)
                                                    {
                                                        foreach (PointWindData data in avg)
                                                        {
                                                            if (data.Height >= minRange && data.Height <= maxRange) 
                                                            {
                                                                // Averaged rows are stamped with the slot end dt,
                                                                // not with any record time.
                                                                ss.WriteLine(string.Format("{0},{1},{2},{3},{4}", dt, data.Height, data.WindDirection, data.WindSpeed, data.VerticalWindSpeed));
                                                            } 
                                                        }
                                                        count++;

                                                        double currentSeconds = (dt - dtFrom).TotalSeconds;
                                                        double pg = currentSeconds / totalSeconds;
                                                        ScheduleProgress(string.Format("生成析构数据... {0:P1}", pg), pg);
                                                        this.ReplaceInfo(">>> 生成析构数据 ... {0}", count);
                                                    }

                                                    // Moves the window's lower bound to this slot end
                                                    // for the next iteration.
                                                    lastDateTime = dt;
                                                }
                                                ScheduleProgress(string.Format("生成析构数据... 100.0%"), 1.0);
                                            }

                                        }
                                    }
                                }
                            }

                        }
                        catch (Exception ex)
                        {
                            // Any exception ends the run: it is logged with its message, and
                            // control continues to the disconnect and the final status below.
                            this.AddInfo("[{0:t}] !!! 发生了异常", DateTime.Now);
                            this.AddInfo(ex.Message);
                        }
                        // The run's device session ends whatever the outcome.
                        this._client.Disconnect();
                        
                        // The final line reports a user stop when the flag is set, otherwise a
                        // normal end.
                        if (this._stopSig)
                            this.AddInfo("[{0:t}] 结束 ===== !!! 用户终止了加载过程。", DateTime.Now);
                        else
                            this.AddInfo("[{0:t}] 结束 ==========", DateTime.Now);
                        // Cleared before the controls are re-enabled, so the next click starts a
                        // new run.
                        this._isRunning = false;
                        this.SetControlStoped();
                    }));
                t1.Start();
            }
        }

        /// <summary>
        /// The first checked radio button in this order decides; comparing with true handles the
        /// nullable IsChecked, and with none checked the result is Minute5.
        /// </summary>
        private AverageType GetAvgType()
        {
            if (_rd5Min.IsChecked == true)
                return AverageType.Minute5;
            if (_rd10Min.IsChecked == true)
                return AverageType.Minute10;
            if (_rd15Min.IsChecked == true)
                return AverageType.Minute15;
            if (_rd30Min.IsChecked == true)
                return AverageType.Minute30;
            if (_rd1Hr.IsChecked == true)
                return AverageType.Minute60;
            if (_rdRealtime.IsChecked == true)
                return AverageType.Realtime;
            return AverageType.Minute5;
        }

        private void SetControlRunning()
        {
            // Queued through the dispatcher; only the two time pickers and the folder button are
            // disabled, and the button caption switches to the stop text.
            this.Dispatcher.BeginInvoke(
                new Action(() =>
                {
                    _btnText.Text = "停止";
                    this._startTimePicker.IsEnabled = false;
                    this._endTimePicker.IsEnabled = false;
                    this._btnSeleteFolder.IsEnabled = false;
                }
                ));
        }

        private void SetControlStoped()
        {
            // Reverses SetControlRunning, restoring the export caption and re-enabling the same
            // three controls.
            this.Dispatcher.BeginInvoke(
                new Action(() =>
                {
                    _btnText.Text = "导出";
                    this._startTimePicker.IsEnabled = true;
                    this._endTimePicker.IsEnabled = true;
                    this._btnSeleteFolder.IsEnabled = true;
                }
                ));
        }

        private void AddInfo(string format, params object[] args)
        {
            // Formats on the calling thread, then queues the finished string.
            AddInfo(string.Format(format, args));
        }

        private void ReplaceInfo(string format, params object[] args)
        {
            ReplaceInfo(string.Format(format, args));
        }

        private void AddInfo(string info)
        {
            // Appends a new status line on the UI thread.
            this.Dispatcher.BeginInvoke(
                   new Action(() =>
                   {
                       this._lst.Items.Add(info);
                   }));
        }

        private void ReplaceInfo(string info)
        {
            // Overwrites the last list entry, so it expects an entry added earlier; BeginInvoke
            // runs queued actions of equal priority in order, so an AddInfo queued before it has
            // already run.
            this.Dispatcher.BeginInvoke(
                   new Action(() =>
                   {
                       this._lst.Items[this._lst.Items.Count - 1] = info;
                   }));
        }

        private void ClearInfo()
        {
            // Empties the status list on the UI thread.
            this.Dispatcher.BeginInvoke(
                 new Action(() =>
                 {
                     this._lst.Items.Clear();
                 }));
        }

        private void ScheduleProgress(string stepInfo, int progress)
        {
            // Sets the bar value as given, with no scaling.
            this.Dispatcher.BeginInvoke(
                new Action(() =>
                {
                    _txtStep.Text = stepInfo;
                    _progressBar.Value = progress;
                }));
        }

        private void ScheduleProgress(string stepInfo, double progress)
        {
            // Takes a fraction and scales it by 100, so 0.5 sets the bar value to 50 and 1.0 sets
            // it to 100.
            this.Dispatcher.BeginInvoke(
                new Action(() =>
                {
                    _txtStep.Text = stepInfo;
                    _progressBar.Value = progress * 100;
                }));
        }
    }
}
