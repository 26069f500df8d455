// Stand-in for LidarWare.Tools' computing parameters: the product only holds a reference to it.
namespace LidarWare.Tools
{
    public class AlgrithmParams
    {
    }
}
