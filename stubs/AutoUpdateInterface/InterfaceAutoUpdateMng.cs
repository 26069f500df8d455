// Stand-in for the AutoUpdateInterface library (outside code that can't be had): the contract
// that App loads AutoUpdate.exe against. No updater is shipped.
namespace AutoUpdateInterface
{
    /// <summary>
    /// 更新管理器：AutoUpdate.exe 中的 AutoUpdate.AUpdateMng 实现此接口
    /// </summary>
    public interface InterfaceAutoUpdateMng
    {
        /// <summary>
        /// 有新版本需要更新时返回 true
        /// </summary>
        bool IsUpdate();
    }
}
