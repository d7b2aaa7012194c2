using DroneCharts.Application.Extensions;
using DroneCharts.Application.Features.FlightScenario.Queries.Abstraction;
using DroneCharts.Application.Features.Maps.Queries.GetElevationForPoint;
using DroneCharts.Application.Models.Maps;
using DroneCharts.Shared.Wrapper;
using NetTopologySuite.Geometries;
using NetTopologySuite.IO;
using NetTopologySuite.IO.Converters;
using System.Globalization;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace DroneCharts.Server.Maps
{
    /// <summary>The sample zones (Data/zones.geojson) and elevation grid (Data/elevation.asc) and what the map asks of them.</summary>
    public class MapDataService
    {
        /// <summary>The layers whose collisions the map draws, by layer id, with the tile name that holds their zones.</summary>
        public static readonly IReadOnlyDictionary<string, string> CollisionLayers = new Dictionary<string, string>
        {
            ["hop-cz"] = "hop-cz",
            ["op-highways-m-cz"] = "op-highways-m-cz",
            ["op-highways-n-cz"] = "op-highways-n-cz",
            ["op-railways-cz"] = "op-railways-cz",
            ["op-power-cz"] = "op-power-cz",
            ["op-nature-simplified"] = "op-nature-simplified",
            ["op-water-cz"] = "op-water-cz",
            ["lkaa-ndz"] = "lkaa-ndz",
            ["cz-ctr-grid"] = "ctr-parsed",
            ["cz-atz-grid"] = "atz-parsed"
        };

        /// <summary>The property that holds a grid cell's maximum altitude in metres above ground.</summary>
        private static readonly Dictionary<string, string> GridMaxAltitude = new() { ["ctr-parsed"] = "grid_r", ["atz-parsed"] = "max_alt_m" };

        private readonly List<(JsonObject Feature, Geometry Geometry)> _zones = new();
        private readonly ElevationGrid _elevation;
        private readonly JsonSerializerOptions _geoJson = new();

        public MapDataService(string dataFolder)
        {
            _geoJson.Converters.Add(new GeoJsonConverterFactory());
            var collection = JsonNode.Parse(File.ReadAllText(Path.Combine(dataFolder, "zones.geojson")));
            foreach (var feature in collection["features"].AsArray().Select(i => i.AsObject()))
            {
                _zones.Add((feature, feature["geometry"].Deserialize<Geometry>(_geoJson)));
            }
            _elevation = ElevationGrid.Read(Path.Combine(dataFolder, "elevation.asc"));
        }

        /// <summary>
        /// The zones of <paramref name="name"/> that touch tile x/y/z (Web Mercator numbering) as a GeoJSON FeatureCollection.
        /// For atz-parsed, <paramref name="param"/> "lat;lon;alt" turns each cell's max_alt_m into the height left above a takeoff at alt.
        /// </summary>
        public JsonObject GetTile(string name, int x, int y, int z, string param)
        {
            var n = Math.Pow(2, z);
            double Latitude(int row) => Math.Atan(Math.Sinh(Math.PI * (1 - 2 * row / n))) * 180 / Math.PI;
            var tile = new Envelope(x / n * 360 - 180, (x + 1) / n * 360 - 180, Latitude(y + 1), Latitude(y));
            var takeoffAltitude = name == "atz-parsed" ? ParseAltitude(param) : null;

            var features = new JsonArray();
            foreach (var (feature, geometry) in _zones.Where(i => Layer(i.Feature) == name && i.Geometry.EnvelopeInternal.Intersects(tile)))
            {
                var copy = feature.DeepClone().AsObject();
                if (takeoffAltitude.HasValue)
                {
                    var ceiling = copy["properties"]["max_alt_amsl"].GetValue<double>();
                    copy["properties"]["max_alt_m"] = (int)Math.Max(0, Math.Round(ceiling - takeoffAltitude.Value));
                }
                features.Add(copy);
            }
            return new JsonObject { ["type"] = "FeatureCollection", ["features"] = features };
        }

        public IResult<GetElevationForPointResponse> GetElevation(GpsPoint point)
        {
            var elevation = _elevation.At(point.Lon, point.Lat);
            return elevation.HasValue
                ? Result<GetElevationForPointResponse>.Success(new GetElevationForPointResponse { Elevation = Math.Round(elevation.Value, 1) })
                : Result<GetElevationForPointResponse>.Fail($"No elevation data at {point.Lat}, {point.Lon}");
        }

        /// <summary>The ground that a failing drone can reach: the flight grown by its altitude in metres.</summary>
        public IResult<GetDropzoneForFlightResponse> GetDropzone(FlightQuery query)
        {
            var flight = ReadFlight(query);
            if (flight == null)
            {
                return Result<GetDropzoneForFlightResponse>.Fail("The flight's geometry is not valid WKT");
            }
            var dropzone = flight.BufferInMetres(query.Altitude, query.RoundCorners);
            return Result<GetDropzoneForFlightResponse>.Success(new GetDropzoneForFlightResponse { DropzoneWkt = dropzone.AsText() });
        }

        /// <summary>
        /// The flight's intersections with the zones of each collision layer, by layer id. A grid cell collides only
        /// where the flight is above the cell's maximum altitude. Layers with no intersection are left out.
        /// </summary>
        public IResult<GetCollisionsForFlightResponse> GetCollisions(FlightQuery query)
        {
            var flight = ReadFlight(query);
            if (flight == null)
            {
                return Result<GetCollisionsForFlightResponse>.Fail("The flight's geometry is not valid WKT");
            }

            var collisions = new Dictionary<string, List<ChartsGeometry>>();
            foreach (var (layerId, tileName) in CollisionLayers)
            {
                var found = _zones
                    .Where(i => Layer(i.Feature) == tileName && i.Geometry.Intersects(flight))
                    .Where(i => !GridMaxAltitude.TryGetValue(tileName, out var property) || query.Altitude > i.Feature["properties"][property].GetValue<double>())
                    .Select(i => new ChartsGeometry
                    {
                        Geometry = i.Geometry.Intersection(flight).AsText(),
                        Attributes = i.Feature["properties"].AsObject().ToDictionary(p => p.Key, p => (object)p.Value?.DeepClone())
                    })
                    .ToList();
                if (found.Count > 0)
                {
                    collisions[layerId] = found;
                }
            }
            return Result<GetCollisionsForFlightResponse>.Success(new GetCollisionsForFlightResponse { Collisions = collisions });
        }

        private static string Layer(JsonObject feature) => feature["properties"]["layer"].GetValue<string>();

        private static double? ParseAltitude(string param)
        {
            var parts = (param ?? string.Empty).Split(';');
            return parts.Length == 3 && double.TryParse(parts[2], NumberStyles.Float, CultureInfo.InvariantCulture, out var altitude) ? altitude : null;
        }

        private static Geometry ReadFlight(FlightQuery query)
        {
            try
            {
                return new WKTReader().Read(query.Wkt);
            }
            catch (Exception e) when (e is ParseException or ArgumentException or NullReferenceException)
            {
                return null;
            }
        }
    }
}
