using System.Windows;

namespace WindDataVisual
{
    /// <summary>
    /// 主窗口：菜单打开各导出/下载对话框和关于
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
        }

        private void OpenDialog(Window dlg)
        {
            dlg.Owner = this;
            dlg.ShowDialog();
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
