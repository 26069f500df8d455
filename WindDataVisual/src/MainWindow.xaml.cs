/*
 * Main window. Opening a file reads a .wdf SQL Server Compact cache through WindCacheDataFile and
 * passes its rows, oldest first, to a DataLoadingNotifier. The notifier's events fill a new
 * WindAnalystProject and switch the view into and out of its loading state. Every other menu item
 * opens a modal dialog owned by this window.
 */
using System.Data.SqlServerCe;
using System.Linq;
using System.Windows;
using Microsoft.Win32;
using Wind.Data;
using WindCache.DataFile;
using WindDataLoader;

namespace WindDataVisual
{
    /// <summary>
    /// 主窗口：数据视图，菜单打开数据文件、各导出/下载对话框和关于
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
        }

        private void OpenDialog(Window dlg)
        {
            // With an owner set, the modal dialog stays above this window, and ShowDialog blocks
            // until the dialog closes.
            dlg.Owner = this;
            dlg.ShowDialog();
        }

        /// <summary>
        /// 打开.wdf数据文件：各条风廓线按时间顺序经DataLoadingNotifier载入新的分析工程，再交给数据视图显示
        /// </summary>
        private void _mnuOpenFile_Click(object sender, RoutedEventArgs e)
        {
            var dlg = new OpenFileDialog { Filter = "风廓线数据文件|*.wdf" };
            // ShowDialog returns a nullable bool, so both false (cancel) and null end the handler.
            if (true != dlg.ShowDialog(this))
                return;

            // .wdf中是原始数据（Average_type为-1），按实时处理
            var project = new WindAnalystProject { AverageType = AverageType.Realtime };
            var notifier = new DataLoadingNotifier();
            notifier.DownloadingDataBegin += (s, a) => _windView.OnLoading();
            // Each decoded profile the notifier raises is appended to the project, in the order
            // the rows are read.
            notifier.RawDataLoaded += (s, a) => project.WindDatas.Add(a.Data);
            notifier.DownloadingDataEnd += (s, a) => _windView.OnEndLoading();

            // The file name becomes the data source. The using blocks close the context and
            // connection even if reading a row throws.
            using (var connection = new SqlCeConnection(new SqlCeConnectionStringBuilder { DataSource = dlg.FileName }.ConnectionString))
            using (var context = new WindCacheDataFile(connection))
            {
                // The Begin and End calls bracket the row loop, so the view leaves its loading
                // state only after the last row.
                notifier.BeginLoadingRawData();
                // 位置为0, 0表示没有定位（云端下载的文件不含位置）
                foreach (var row in context.Wind_Data.OrderBy(r => r.Acq_time))
                    notifier.AddRawData(new WindDataBin
                    {
                        AcquiredTime = row.Acq_time,
                        NumberOfDoors = row.Door_length,
                        Data = row.Data,
                        Heading = row.Heading,
                        Pitch = row.Pitch,
                        Location = row.Latitude == 0 && row.Longitude == 0 ? null
                            : new GeoLocation { Latitude = row.Latitude, Longitude = row.Longitude, Altitude = row.Altitude }
                    });
                notifier.EndLoadingRawData();
            }

            // The project is handed over only after the file is closed and every row has been
            // added, then the view reloads from it.
            _windView.Project = project;
            _windView.ForceReloadData();
        }

        private void _mnuDownloadCSV_Click(object sender, RoutedEventArgs e)
        {
            OpenDialog(new DownloadCSVDialog());
        }

        private void _mnuDownloadCSVInOneFile_Click(object sender, RoutedEventArgs e)
        {
            OpenDialog(new DownloadCSVInOneFileDialog());
        }

        private void _mnuCloudDownLoad_Click(object sender, RoutedEventArgs e)
        {
            OpenDialog(new CloudDownLoadDialog());
        }

        private void _mnuCloudDownloadCSV_Click(object sender, RoutedEventArgs e)
        {
            OpenDialog(new CloudDownloadCSVDialog());
        }

        private void _mnuCloudDownloadCSVInOneFile_Click(object sender, RoutedEventArgs e)
        {
            OpenDialog(new CloudDownloadCSVInOneFileDialog());
        }

        private void _mnuCloudDownloadJson_Click(object sender, RoutedEventArgs e)
        {
            OpenDialog(new CloudDownloadJsonDialog());
        }

        private void _mnuAbout_Click(object sender, RoutedEventArgs e)
        {
            OpenDialog(new AboutDlg());
        }
    }
}
