/*
 * AvgTimeGennerator looks up each period by the member's numeric value, so the order of these
 * members matters.
 */
namespace Wind.Data
{
    /// <summary>
    /// 平均方式
    /// </summary>
    public enum AverageType
    {
        Minute5,
        Minute10,
        Minute15,
        Minute30,
        Minute60,
        Realtime
    }
}
