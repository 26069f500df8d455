/*
 * This window exports a device's wind data for a chosen time range as UTF-8 CSV files into a
 * folder. The export button toggles: when idle it validates input and starts a background thread;
 * while running it raises a stop flag that the worker's loops check between records. The worker
 * changes the UI only through the Dispatcher.BeginInvoke helpers at the end of the class. Realtime
 * mode writes one file per record. Averaged modes first cache every record in a fresh SQL CE file,
 * then walk the interval ends and write one averaged file per interval.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using WND3000.Client;
using WNDDAU.Data;
using Wind.Data;
using WindDataLoader;
using System.Threading;
using System.Data.SqlServerCe;
using WindCache.DataFile;
using System.Data.Linq;
using System.IO;
using Newtonsoft.Json;


namespace WindDataVisual
{
	/// <summary>
	/// DownloadCSVDialog.xaml 的交互逻辑
	/// </summary>
	public partial class DownloadCSVDialog : Window
	{
		/// <summary>
		/// Set on the UI thread when a run starts and cleared by the worker when it finishes, so it
		/// tells the button whether to start or to stop.
		/// </summary>
		private bool _isRunning = false;
		/// <summary>
		/// Read by the worker only between records, so a stop takes effect after the current record
		/// or interval is handled.
		/// </summary>
		private bool _stopSig = false;

		/// <summary>
		/// A new proxy is created on every run and disconnected when that run's worker ends.
		/// </summary>
		private WND3000Proxy _client = null;

		public DownloadCSVDialog()
		{
			InitializeComponent();
		}




		private void _btnSeleteFolder_Click(object sender, RoutedEventArgs e)
		{
			System.Windows.Forms.FolderBrowserDialog dialog = new System.Windows.Forms.FolderBrowserDialog();
			if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
			{
				_txtFolderName.Text = dialog.SelectedPath;
			}
		}

		private void _btnDownLoad_Click(object sender, RoutedEventArgs e)
		{
			if (_isRunning)
			{
				_stopSig = true;
			}
			else
			{
				if(string.IsNullOrEmpty(_txtDevName.Text))
				{
					MessageBox.Show("请填写设备编号。");
					return;
				}
				if (!_startTimePicker.SelectedDateTime.HasValue
				|| !_endTimePicker.SelectedDateTime.HasValue)
				{
					MessageBox.Show("请选择起止时间。");
					return;
				}
				if (_startTimePicker.SelectedDateTime.Value >= _endTimePicker.SelectedDateTime.Value)
				{
					MessageBox.Show("起始时间必须小于截止时间，请重新选择。");
					return;
				}
				if (string.IsNullOrEmpty(_txtFolderName.Text))
				{
					MessageBox.Show("请选择文件目录。");
					return;
				}
				// The flag is cleared first so that a stop requested in an earlier run does not
				// end this one at once.
				_stopSig = false;
				_isRunning = true;
				SetControlRunning();
				// Control values are copied here on the UI thread because the worker thread cannot
				// read WPF controls.
				DateTime dtFrom = _startTimePicker.SelectedDateTime.Value;
				DateTime dtTo = _endTimePicker.SelectedDateTime.Value;
				string folderName = _txtFolderName.Text;
				string comment = _txtComment.Text;
				string devName=_txtDevName.Text;
				AverageType avgType = GetAvgType();

				Thread thread = new Thread(
					new ParameterizedThreadStart((param) =>
						{
							// The total span in seconds is the progress denominator, and
							// validation keeps it positive. For a 2-hour range it is 7200, so a
							// record 1800 s after the start shows 25.0%.
							double totalSpan = (dtTo - dtFrom).TotalSeconds;
							_client = new WND3000Proxy();
							try
							{
								int count = 0;
								// A null result means the connection failed; nothing is
								// downloaded, but Disconnect still runs below.
								WDLidarInfo info = _client.Connect(devName, 34563);
								if (info == null)
								{
									AddInfo("[{0:t}] ------ 连接设备未成功，请检查网络！ ------", DateTime.Now);
								}
								else if (avgType == AverageType.Realtime)
								{
									AddInfo("[{0:t}] ------ 开始加载数据 ------", DateTime.Now);
									AddInfo(">>> 下载 ... 0");
									_client.BeginQueryWindData(dtFrom, dtTo);
									while (!_stopSig)
									{

										// A null record marks the end of the query results.
										WindDataBin data = _client.ReadNextRealtimeWindData();

										if (data == null)
										{
											break;
										}

										// Names are precise only to the second, and the writer
										// does not append, so a later record with the same second
										// replaces the earlier file.
										string fileName = string.Format(@"{0}\{1}_{2}.{3}", folderName,
											devName, data.AcquiredTime.ToString("yyyyMMddHHmmss"), "csv");
										using (StreamWriter sw = new StreamWriter(fileName, false, Encoding.UTF8))
										{
											sw.WriteLine("高度(m),水平风向(°),水平风速(m/s),垂直风速(m/s),风信噪比");
											WindRawData[] rawArr = WindDataHelper.ToWindRawDataArray(data.Data);

											foreach (WindRawData raw in rawArr)
											{
												sw.WriteLine(string.Format("{0},{1},{2},{3},{4}", raw.Range, raw.WindDirection, raw.WindSpeed, raw.VerticalAirFlow, raw.WindSNR));
											}
										}



										count++;
										double readPer = (data.AcquiredTime - dtFrom).TotalSeconds / totalSpan;
										UpdateProgress(string.Format("下载数据... {0:P1}", readPer), readPer);
										UpdateLatestInfo(">>> 下载原始数据 ... {0}", count);
									}
									UpdateProgress("下载数据... 100.0%", 1.0);
								}
								else
								{
									AddInfo(">>> 下载原始数据 ... 0");
									_client.BeginQueryWindData(dtFrom, dtTo);
									// The relative name resolves against the working directory.
									// Deleting any leftover file lets CreateDatabase start on an
									// empty cache.
									string strCeFile = "wcdftemp";
									SqlCeConnectionStringBuilder builder = new SqlCeConnectionStringBuilder();
									// Both limits are in megabytes.
									builder.TempFileMaxSize = 1024;
									builder.MaxDatabaseSize = 1024;
									builder.DataSource = strCeFile;
									if (File.Exists(strCeFile))
										File.Delete(strCeFile);
									using (SqlCeConnection conn = new SqlCeConnection(builder.ConnectionString))
									{
										using (WindCacheDataFile file = new WindCacheDataFile(conn))
										{
											file.CreateDatabase();
											DateTime dtFirst = new DateTime();
											while (!_stopSig)
											{
												
												WindDataBin data = _client.ReadNextRealtimeWindData();
												if (data == null)
												{
													break;
												}
												// Records with no payload are skipped and not
												// counted, so they neither set the first time nor
												// enter the averages.
												if (data.Data != null)
												{
													Wind_Data wd = new Wind_Data()
													{
														Acq_time = data.AcquiredTime,
														Data = data.Data
													};
													file.Wind_Data.InsertOnSubmit(wd);
													file.SubmitChanges();
													count++;
													double readPer = (data.AcquiredTime - dtFrom).TotalSeconds / totalSpan;
													UpdateProgress(string.Format("下载数据... {0:P1}", readPer), readPer);
													UpdateLatestInfo(">>> 下载原始数据 ... {0}", count);
													// The first stored record's time becomes the start
													// of the averaging intervals.
													if (count == 1)
														dtFirst = data.AcquiredTime;
												}
											}
											UpdateProgress("下载数据... 100.0%", 1.0);

											AddInfo(">>> 生成析构数据 ... 0");
											UpdateProgress("生成析构数据... 0.0%", 0.0);
											// Averaging is skipped if the user stopped the run or
											// nothing was cached.
											if (!_stopSig && count != 0)
											{
												AvgTimeGennerator gennerator = new AvgTimeGennerator();
												gennerator.AvgType = avgType;
												gennerator.StartTime = dtFirst;
												// Window lower bounds are exclusive, so starting one
												// second before the first record lets a record at
												// exactly that time fall in the first window.
												DateTime dtLast = dtFirst.AddSeconds(-1);
												count = 0;
												WindDataAvgGennerator avgGennerator = new WindDataAvgGennerator();
												// The interval ends come from the generator for the
												// chosen type, and the loop continues while an end
												// is not later than the requested end time.
												for (DateTime dt = gennerator.Current; dt <= dtTo; dt = gennerator.Next)
												{
													if (_stopSig)
														break;
													// The averager is reset for each interval so that
													// every result uses only that window's records.
													avgGennerator.ClearToCaculating();
													// Each window is (previous end, current end], and
													// consecutive windows share their boundaries, so
													// every cached record is counted in exactly one
													// window.
													var wds = from w in file.Wind_Data
															  where w.Acq_time > dtLast && w.Acq_time <= dt
															  orderby w.Acq_time
															  select new WindData()
															  {
																  AcquiredTime = w.Acq_time,
																  Datas = WindDataHelper.ToWindRawDataArray(w.Data),
															  };

													foreach (var wd in wds)
														avgGennerator.Add(wd);


													// A null result writes no file, but dtLast still
													// advances so the next window does not reuse these
													// records.
													var ret = avgGennerator.Generate(dt);
													if (ret != null)
													{
														string fileName = string.Format(@"{0}\{1}_{2}.{3}", folderName,
															devName, dt.ToString("yyyyMMddHHmmss"), "csv");
														using (StreamWriter sw = new StreamWriter(fileName, false, Encoding.UTF8))
														{
															sw.WriteLine("高度(m),水平风向(°),水平风速(m/s),垂直风速(m/s),风信噪比");


															
															foreach (var raw in ret)
															{
																sw.WriteLine(string.Format("{0},{1},{2},{3},{4}", raw.Height, raw.WindDirection, raw.WindSpeed, raw.VerticalWindSpeed, raw.WindSNR));
															}
														}

														
														count++;
														double readPer = (dt - dtFrom).TotalSeconds / totalSpan;
														UpdateProgress(string.Format("生成析构数据... {0:P1}", readPer), readPer);
														UpdateLatestInfo(">>> 生成析构数据 ... {0}", count);
													}
													dtLast = dt;
												}
												UpdateProgress("生成析构数据... 100.0%", 1.0);
											}
										}
									}
								}
							}
							catch (Exception ex)
							{
								// Any failure is reported in the list, and control falls through
								// to the same cleanup as a normal finish.
								AddInfo("[{0:t}] !!! 发生了异常", DateTime.Now);
								AddInfo(ex.Message);
							}
							// The run's device session ends whatever the outcome.
							_client.Disconnect();
							// The last message shows whether the run ended by user stop or
							// normally.
							if (_stopSig)
								AddInfo("[{0:t}] 结束 ===== !!! 用户终止了加载过程。", DateTime.Now);
							else
								AddInfo("[{0:t}] 结束 ==========", DateTime.Now);
							_isRunning = false;
							SetControlStoped();
						}));
				thread.Start();



			}

		}

		/// <summary>
		/// Radio buttons are checked in a fixed order, and Minute5 is the fallback when none is
		/// checked.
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
		/// <summary>
		/// Only the time pickers and folder button are locked. Other inputs stay editable but were
		/// already read when the run started.
		/// </summary>
		private void SetControlRunning()
		{
			this.Dispatcher.BeginInvoke(new Action(() =>
				{
					_btnText.Text = "停止";
					_startTimePicker.IsEnabled = false;
					_endTimePicker.IsEnabled = false;
					_btnSeleteFolder.IsEnabled = false;
				}));
		}
		private void SetControlStoped()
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
		/// The text is formatted on the calling thread, and only the finished string is marshalled
		/// to the UI.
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
					_lst.Items.Add(info);
				}));
		}
		/// <summary>
		/// The last list entry is overwritten so that counters update in place. An earlier AddInfo
		/// queued in the same order supplies that entry, for example the "... 0" line.
		/// </summary>
		private void UpdateLatestInfo(string info)
		{
			this.Dispatcher.BeginInvoke(new Action(() =>
			{
				_lst.Items[_lst.Items.Count - 1] = info;
			}));
		}

		private void ClearInfo()
		{
			this.Dispatcher.BeginInvoke(new Action(() =>
			{
				_lst.Items.Clear();
			}));
		}
		/// <summary>
		/// Sets the value unscaled; every call in this class passes a double and uses the overload
		/// below.
		/// </summary>
		private void UpdateProgress(string stepInfo, int progress)
		{
			this.Dispatcher.BeginInvoke(new Action(() =>
				{
					_txtStep.Text = stepInfo;
					_progressBar.Value = progress;
				}));
		}
		/// <summary>
		/// Progress is a fraction scaled to percent, so 0.25 sets the bar to 25.
		/// </summary>
		private void UpdateProgress(string stepInfo, double progress)
		{
			this.Dispatcher.BeginInvoke(new Action(() =>
			{
				_txtStep.Text = stepInfo;
				_progressBar.Value = progress * 100;
			}));
		}
	}
}
