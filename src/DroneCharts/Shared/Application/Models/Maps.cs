namespace DroneCharts.Application.Models.Maps
{
    /// <summary>A piece of a zone that a flight touches: WKT in longitude/latitude and the zone's properties.</summary>
    public class ChartsGeometry
    {
        public string Geometry { get; set; }

        public Dictionary<string, object> Attributes { get; set; } = new();
    }

    public class GpsPoint
    {
        public double Lat { get; set; }

        public double Lon { get; set; }
    }
}
