namespace WNDMX
{
    /// <summary>
    /// 云端登录结果
    /// </summary>
    public enum LoginResult
    {
        /// <summary>
        /// 登录成功
        /// </summary>
        Success,
        /// <summary>
        /// 网络超时（服务连接不上或应答太迟）
        /// </summary>
        NetworkTimeOut,
        /// <summary>
        /// 服务拒绝了用户名、密码或身份信息
        /// </summary>
        InvalidUserName,
        /// <summary>
        /// 没有保存的身份信息，需要登录
        /// </summary>
        NeedLogin
    }
}
