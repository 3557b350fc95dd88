// Stand-in for GMap.NET's map providers: each is a name only, as no tile server can be reached here.
using System;
using System.Net;
using System.Text;

namespace GMap.NET.MapProviders
{
    public abstract class GMapProvider
    {
        /// <summary>
        /// GMap.NET's providers also carry an id and a projection and fetch tiles; here a provider
        /// holds only the name given to this constructor.
        /// </summary>
        protected GMapProvider(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public override string ToString()
        {
            return Name;
        }
    }

    public class AMapProvider : GMapProvider { public static readonly AMapProvider Instance = new AMapProvider(); private AMapProvider() : base("AMap") { } }
    public class GoogleMapProvider : GMapProvider { public static readonly GoogleMapProvider Instance = new GoogleMapProvider(); private GoogleMapProvider() : base("GoogleMap") { } }
    public class GoogleSatelliteMapProvider : GMapProvider { public static readonly GoogleSatelliteMapProvider Instance = new GoogleSatelliteMapProvider(); private GoogleSatelliteMapProvider() : base("GoogleSatelliteMap") { } }
    public class GoogleChinaMapProvider : GMapProvider { public static readonly GoogleChinaMapProvider Instance = new GoogleChinaMapProvider(); private GoogleChinaMapProvider() : base("GoogleChinaMap") { } }
    public class GoogleChinaSatelliteMapProvider : GMapProvider { public static readonly GoogleChinaSatelliteMapProvider Instance = new GoogleChinaSatelliteMapProvider(); private GoogleChinaSatelliteMapProvider() : base("GoogleChinaSatelliteMap") { } }
    public class OpenStreetMapProvider : GMapProvider { public static readonly OpenStreetMapProvider Instance = new OpenStreetMapProvider(); private OpenStreetMapProvider() : base("OpenStreetMap") { } }
    public class OpenCycleMapProvider : GMapProvider { public static readonly OpenCycleMapProvider Instance = new OpenCycleMapProvider(); private OpenCycleMapProvider() : base("OpenCycleMap") { } }
    public class BingMapProvider : GMapProvider { public static readonly BingMapProvider Instance = new BingMapProvider(); private BingMapProvider() : base("BingMap") { } }
    public class BingSatelliteMapProvider : GMapProvider { public static readonly BingSatelliteMapProvider Instance = new BingSatelliteMapProvider(); private BingSatelliteMapProvider() : base("BingSatelliteMap") { } }
    public class ArcGIS_Imagery_World_2D_MapProvider : GMapProvider { public static readonly ArcGIS_Imagery_World_2D_MapProvider Instance = new ArcGIS_Imagery_World_2D_MapProvider(); private ArcGIS_Imagery_World_2D_MapProvider() : base("ArcGIS_Imagery_World_2D_Map") { } }
    public class ArcGIS_World_Topo_MapProvider : GMapProvider { public static readonly ArcGIS_World_Topo_MapProvider Instance = new ArcGIS_World_Topo_MapProvider(); private ArcGIS_World_Topo_MapProvider() : base("ArcGIS_World_Topo_Map") { } }
    public class ArcGIS_World_Street_MapProvider : GMapProvider { public static readonly ArcGIS_World_Street_MapProvider Instance = new ArcGIS_World_Street_MapProvider(); private ArcGIS_World_Street_MapProvider() : base("ArcGIS_World_Street_Map") { } }

    public static class HttpMethods
    {
        /// <summary>
        /// HTTP GET of AMap's place search: the setting AMAP_PLACE_URL, then the query; the body as UTF-8 text
        /// </summary>
        public static string GaoDeHttpGet(string query)
        {
            using (WebClient client = new WebClient { Encoding = Encoding.UTF8 })
            {
                return client.DownloadString(Environment.GetEnvironmentVariable("AMAP_PLACE_URL") + query);
            }
        }
    }
}
