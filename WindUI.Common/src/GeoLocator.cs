/*
 * TextBlock that shows a GeoLocation as text and centres an ArcGIS Map on it. Any change to
 * Location, UseMarsProjection or Map calls Locate, which formats the text and, if
 * UseMarsProjection is set, shifts the point with ToMars and its two polynomial helpers. It then
 * projects the point to Web Mercator metres and sets a fixed square extent around it. A null
 * Location only clears the text, and a null Map leaves just the text updated.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using ESRI.ArcGIS.Client;
using ESRI.ArcGIS.Client.Geometry;
using Wind.Data;

namespace WindUI.Common
{
    /// <summary>
    /// 地理定位器：显示当前位置的经纬度和海拔，并把地图移到以该位置为中心
    /// </summary>
    public class GeoLocator : TextBlock
    {
        /// <summary>
        /// Web墨卡托的地球半径，单位：米
        /// </summary>
        private const double EarthRadius = 6378137.0;

        /// <summary>
        /// 定位后地图显示范围的半宽，单位：米
        /// </summary>
        private const double ViewHalfSize = 5000.0;

        /// <summary>
        /// All three properties share one change callback, so setting Map after Location still
        /// centres the map, and toggling UseMarsProjection moves it again.
        /// </summary>
        public static readonly DependencyProperty LocationProperty =
            DependencyProperty.Register("Location", typeof(GeoLocation), typeof(GeoLocator),
            new PropertyMetadata(null, OnLocatingPropertyChanged));

        /// <summary>
        /// 当前位置（WGS-84）
        /// </summary>
        public GeoLocation Location
        {
            get { return (GeoLocation)GetValue(LocationProperty); }
            set { SetValue(LocationProperty, value); }
        }

        public static readonly DependencyProperty UseMarsProjectionProperty =
            DependencyProperty.Register("UseMarsProjection", typeof(bool), typeof(GeoLocator),
            new PropertyMetadata(false, OnLocatingPropertyChanged));

        /// <summary>
        /// 地图使用火星坐标（GCJ-02）时为true
        /// </summary>
        public bool UseMarsProjection
        {
            get { return (bool)GetValue(UseMarsProjectionProperty); }
            set { SetValue(UseMarsProjectionProperty, value); }
        }

        public static readonly DependencyProperty MapProperty =
            DependencyProperty.Register("Map", typeof(Map), typeof(GeoLocator),
            new PropertyMetadata(null, OnLocatingPropertyChanged));

        /// <summary>
        /// 定位的地图
        /// </summary>
        public Map Map
        {
            get { return (Map)GetValue(MapProperty); }
            set { SetValue(MapProperty, value); }
        }

        private static void OnLocatingPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            (sender as GeoLocator).Locate();
        }

        /// <summary>
        /// 显示位置并把地图移过去；没有位置时清空文字，地图不动
        /// </summary>
        private void Locate()
        {
            var location = Location;
            if (location == null)
            {
                Text = null;
                return;
            }

            // Five decimals for latitude and longitude, one for altitude, e.g. "纬度 39.90000°  经度
            // 116.40000°  海拔 43.5m".
            Text = string.Format("纬度 {0:F5}°  经度 {1:F5}°  海拔 {2:F1}m", location.Latitude, location.Longitude, location.Altitude);

            if (Map == null)
                return;

            // The float values are widened to double before the shift and projection maths.
            double lat = location.Latitude;
            double lon = location.Longitude;
            if (UseMarsProjection)
                ToMars(ref lat, ref lon);

            // 经纬度 → Web墨卡托坐标
            double x = EarthRadius * lon * Math.PI / 180;
            // Worked example: longitude 116.4 gives x ≈ 6378137 × 2.0316 ≈ 12,957,600 m. Latitude
            // 0 gives y = R × ln(tan 45°) = 0, and y grows without bound towards the poles.
            double y = EarthRadius * Math.Log(Math.Tan(Math.PI / 4 + lat * Math.PI / 360));
            // The extent is 10,000 projected metres on each side. Web Mercator stretches distances
            // away from the equator, so the ground area covered shrinks with latitude.
            Map.Extent = new Envelope(x - ViewHalfSize, y - ViewHalfSize, x + ViewHalfSize, y + ViewHalfSize);
        }

        #region WGS-84 → 火星坐标（GCJ-02）

        private const double MarsA = 6378245.0;
        private const double MarsEE = 0.00669342162296594323;

        /// <summary>
        /// WGS-84坐标转换为火星坐标；中国境外不偏移
        /// </summary>
        private static void ToMars(ref double lat, ref double lon)
        {
            // A point outside this latitude and longitude rectangle returns unchanged.
            if (lon < 72.004 || lon > 137.8347 || lat < 0.8293 || lat > 55.8271)
                return;

            // Both offsets are measured from longitude 105 and latitude 35, and are taken from the
            // unshifted input.
            double dLat = MarsLat(lon - 105.0, lat - 35.0);
            double dLon = MarsLon(lon - 105.0, lat - 35.0);
            // radLat uses the input latitude; both offsets are scaled before either one is added,
            // so the order of the last two additions does not matter.
            double radLat = lat / 180.0 * Math.PI;
            double magic = Math.Sin(radLat);
            magic = 1 - MarsEE * magic * magic;
            double sqrtMagic = Math.Sqrt(magic);
            dLat = (dLat * 180.0) / ((MarsA * (1 - MarsEE)) / (magic * sqrtMagic) * Math.PI);
            dLon = (dLon * 180.0) / (MarsA / sqrtMagic * Math.Cos(radLat) * Math.PI);
            lat += dLat;
            lon += dLon;
        }

        /// <summary>
        /// Raw latitude offset before scaling. The absolute value keeps the square root defined
        /// when x is negative, that is, west of longitude 105.
        /// </summary>
        private static double MarsLat(double x, double y)
        {
            double ret = -100.0 + 2.0 * x + 3.0 * y + 0.2 * y * y + 0.1 * x * y + 0.2 * Math.Sqrt(Math.Abs(x));
            ret += (20.0 * Math.Sin(6.0 * x * Math.PI) + 20.0 * Math.Sin(2.0 * x * Math.PI)) * 2.0 / 3.0;
            ret += (20.0 * Math.Sin(y * Math.PI) + 40.0 * Math.Sin(y / 3.0 * Math.PI)) * 2.0 / 3.0;
            ret += (160.0 * Math.Sin(y / 12.0 * Math.PI) + 320.0 * Math.Sin(y * Math.PI / 30.0)) * 2.0 / 3.0;
            return ret;
        }

        /// <summary>
        /// Raw longitude offset, built in the same form as MarsLat but with its own coefficients.
        /// Its sine terms depend only on x.
        /// </summary>
        private static double MarsLon(double x, double y)
        {
            double ret = 300.0 + x + 2.0 * y + 0.1 * x * x + 0.1 * x * y + 0.1 * Math.Sqrt(Math.Abs(x));
            ret += (20.0 * Math.Sin(6.0 * x * Math.PI) + 20.0 * Math.Sin(2.0 * x * Math.PI)) * 2.0 / 3.0;
            ret += (20.0 * Math.Sin(x * Math.PI) + 40.0 * Math.Sin(x / 3.0 * Math.PI)) * 2.0 / 3.0;
            ret += (150.0 * Math.Sin(x / 12.0 * Math.PI) + 300.0 * Math.Sin(x / 30.0 * Math.PI)) * 2.0 / 3.0;
            return ret;
        }

        #endregion
    }
}
