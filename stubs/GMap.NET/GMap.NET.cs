// Stand-in for GMap.NET (core types and the Web Mercator projection); no tiles, caches or geocoders.
using System;
using System.Globalization;

namespace GMap.NET
{
    public struct PointLatLng
    {
        public double Lat;
        public double Lng;

        public PointLatLng(double lat, double lng)
        {
            Lat = lat;
            Lng = lng;
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "{{Lat={0:0.000000}, Lng={1:0.000000}}}", Lat, Lng);
        }
    }

    public enum AccessMode
    {
        ServerAndCache,
    }

    public enum MouseWheelZoomType
    {
        MousePositionAndCenter,
    }

    public class GMaps
    {
        public static readonly GMaps Instance = new GMaps();

        public AccessMode Mode { get; set; }
    }
}

namespace GMap.NET.Projections
{
    /// <summary>
    /// Web Mercator: a point's pixel in the whole world map at a zoom, and back
    /// </summary>
    public static class MercatorProjection
    {
        private const double MaxLatitude = 85.05112878;

        private static double MapSize(double zoom)
        {
            return 256 * Math.Pow(2, zoom);
        }

        /// <summary>
        /// GMap.NET's projection is an instance that takes a whole-number zoom and gives whole
        /// pixels; this one is static, takes a fractional zoom and keeps fractional pixels.
        /// </summary>
        public static void FromLatLngToPixel(PointLatLng point, double zoom, out double x, out double y)
        {
            double size = MapSize(zoom);
            double sinLat = Math.Sin(Math.Max(-MaxLatitude, Math.Min(MaxLatitude, point.Lat)) * Math.PI / 180);
            x = (point.Lng + 180) / 360 * size;
            y = (0.5 - Math.Log((1 + sinLat) / (1 - sinLat)) / (4 * Math.PI)) * size;
        }

        public static PointLatLng FromPixelToLatLng(double x, double y, double zoom)
        {
            double size = MapSize(zoom);
            double lat = Math.Atan(Math.Sinh(Math.PI - 2 * Math.PI * y / size)) * 180 / Math.PI;
            return new PointLatLng(lat, x / size * 360 - 180);
        }
    }
}
