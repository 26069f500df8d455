// Stand-in for LidarWare.Tools' map tile layer (outside code that can't be had): an ESRI map
// layer that holds the tile source and style it is given; it fetches and draws no tiles.
using ESRI.ArcGIS.Client;

namespace LidarWare.Tools
{
    /// <summary>
    /// Map style.
    /// </summary>
    public enum MapStyle
    {
        Aerial,
        AerialLabels,
        Road
    }

    /// <summary>
    /// Map source; Mars tiles are in the Mars (GCJ-02) coordinates.
    /// </summary>
    public enum MapSource
    {
        Bing,
        Mars,
        ArcGISOnline
    }

    /// <summary>
    /// Map tile layer.
    /// </summary>
    public class MapTileLayer : Layer
    {
        public MapStyle MapStyle { get; set; }

        public MapSource MapSource { get; set; }
    }
}
