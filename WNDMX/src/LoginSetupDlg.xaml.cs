/*
 * Dialog that logs in to the cloud through an MXProxy supplied by the caller and closes with
 * DialogResult true on success. MXClient must be set before the login button is used. InitReason
 * picks the first message. A failed attempt shows its reason both inline and in a warning box, and
 * the dialog stays open for another try.
 */
using System.Windows;

namespace WNDMX
{
    /// <summary>
    /// 登录设置对话框：输入用户名和密码登录云端，成功时保存身份信息
    /// </summary>
    public partial class LoginSetupDlg : Window
    {
        /// <summary>
        /// 用来登录的云端客户端
        /// </summary>
        public MXProxy MXClient { get; set; }

        /// <summary>
        /// 打开对话框的原因（决定开始时显示的提示）
        /// </summary>
        public LoginResult InitReason { get; set; }

        public LoginSetupDlg()
        {
            InitializeComponent();
            InitReason = LoginResult.NeedLogin;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // A name saved by CheckIDInfo, Connect or an earlier Login is filled in, so the user
            // only needs to type the password.
            if (MXClient != null && MXClient.UserName != null)
                txtUserName.Text = MXClient.UserName;
            txtMessage.Text = Describe(InitReason);
        }

        private void btnLogin_Click(object sender, RoutedEventArgs e)
        {
            // Only the user name is trimmed; the password is sent as typed. On success
            // MXProxy.Login saves the returned ID, so a later Connect needs no password.
            LoginResult result = MXClient.Login(txtUserName.Text.Trim(), txtPassword.Password);
            if (result == LoginResult.Success)
            {
                // Setting DialogResult on a modal WPF window closes it and makes ShowDialog return
                // true.
                DialogResult = true;
                return;
            }
            txtMessage.Text = Describe(result);
            MessageBox.Show(this, txtMessage.Text, Title, MessageBoxButton.OK, MessageBoxImage.Warning);
        }

        /// <summary>
        /// 登录结果的提示文字
        /// </summary>
        private string Describe(LoginResult reason)
        {
            switch (reason)
            {
                case LoginResult.Success:
                    // Used only when InitReason is Success, to say who is already logged in.
                    return string.Format("已登录为 {0}，可以用其他用户重新登录。", MXClient == null ? "" : MXClient.UserName);
                case LoginResult.NetworkTimeOut:
                    return "网络超时，无法连接云端。";
                case LoginResult.InvalidUserName:
                    return "用户名或密码无效。";
                default:
                    return "需要您登录云端。";
            }
        }
    }
}
