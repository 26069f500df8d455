/*
 * A position. GeoLocator reads the latitude and longitude as WGS-84 degrees and shows the altitude
 * in metres.
 */
namespace Wind.Data
{
    /// <summary>
    /// 地理位置
    /// </summary>
    public class GeoLocation
    {
        public float Latitude { get; set; }

        public float Longitude { get; set; }

        public float Altitude { get; set; }
    }
}
