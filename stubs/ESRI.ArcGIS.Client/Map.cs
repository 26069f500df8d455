// Stand-in for ESRI's ArcGIS WPF client map (outside control that can't be had): only the types
// and members that WindDataView, its XAML and GeoLocator use. Nothing is drawn; the map holds
// its layers and the extent it is given.
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.esri.com/arcgis/client/2009", "ESRI.ArcGIS.Client")]

namespace ESRI.ArcGIS.Client
{
    /// <summary>
    /// 地图，XAML 中的子元素是它的图层
    /// </summary>
    [ContentProperty("Layers")]
    public class Map : Control
    {
        public LayerCollection Layers { get; } = new LayerCollection();

        /// <summary>
        /// 当前显示范围（地图坐标）
        /// </summary>
        public Geometry.Envelope Extent { get; set; }
    }

    /// <summary>
    /// 地图图层，以 ID 区分
    /// </summary>
    public class Layer
    {
        public string ID { get; set; }
    }

    public class LayerCollection : ObservableCollection<Layer>
    {
        /// <summary>
        /// 按 ID 取图层，没有时为 null
        /// </summary>
        public Layer this[string id]
        {
            get { return this.FirstOrDefault(l => l.ID == id); }
        }
    }
}

namespace ESRI.ArcGIS.Client.Geometry
{
    /// <summary>
    /// 矩形范围
    /// </summary>
    public class Envelope
    {
        public Envelope(double x1, double y1, double x2, double y2)
        {
            XMin = x1;
            YMin = y1;
            XMax = x2;
            YMax = y2;
        }

        public double XMin { get; set; }

        public double YMin { get; set; }

        public double XMax { get; set; }

        public double YMax { get; set; }
    }
}
