namespace Wind.Data
{
    /// <summary>
    /// 数据来源
    /// </summary>
    public enum DataSourceType
    {
        Lidar,
        Cloud
    }

    /// <summary>
    /// 与雷达核心的连接状态
    /// </summary>
    public enum CoreConnectionState
    {
        Closed,
        Connected
    }

    /// <summary>
    /// 工作项状态
    /// </summary>
    public enum ItemStatu
    {
        Idle,
        Running
    }
}
