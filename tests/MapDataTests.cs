/*
 * Queries the server's map data API over HTTP and checks its answers against the zones and grids
 * around the map's default centre. It covers vector tiles per layer, the ATZ grid recomputed for a
 * takeoff altitude, elevation at a point, and a flight's dropzone and collisions. Tiles are read
 * as raw JSON with a features array, while the other endpoints answer with Result<T> wrappers.
 */
using DroneCharts.Application.Features.FlightScenario.Queries.Abstraction;
using DroneCharts.Application.Features.Maps.Queries.GetElevationForPoint;
using DroneCharts.Shared.Wrapper;
using NetTopologySuite.Geometries;
using NetTopologySuite.IO;
using System.Net.Http.Json;
using System.Text.Json.Nodes;

namespace DroneCharts.Tests;

[Collection("server")]
public class MapDataTests
{
    // the tile at zoom 14 that holds the map's default centre (14.2665 E, 50.1088 N)
    private const string CentreTile = "?x=8841&y=5548&z=14";
    private readonly HttpClient _http;

    public MapDataTests(ServerFixture server) => _http = server.CreateClient();

    /// <summary>
    /// The query starts with "?", so the URL ends in the layer name, a slash and the query string.
    /// The call fails if the answer has no features member.
    /// </summary>
    private async Task<JsonArray> TileAsync(string name, string query = CentreTile) =>
        JsonNode.Parse(await _http.GetStringAsync($"api/v1/xyz/{name}/{query}"))["features"].AsArray();

    /// <summary>
    /// PostAsJsonAsync does not throw on an error status, so the body is read as Result&lt;T&gt;
    /// whatever the status. This lets a refused request be checked through Succeeded and Messages.
    /// </summary>
    private async Task<Result<T>> PostAsync<T>(string url, object body) =>
        await (await _http.PostAsJsonAsync(url, body)).Content.ReadFromJsonAsync<Result<T>>();

    [Fact]
    public async Task ATileAnswersTheZonesOfItsLayerWithTheirProperties()
    {
        var features = await TileAsync("lkaa-ndz");

        var ndz = Assert.Single(features, i => (string)i["properties"]["name"] == "Kralupy nad Vltavou");
        Assert.Equal("lkaa-ndz", (string)ndz["properties"]["layer"]);
        Assert.All(features, i => Assert.Equal("lkaa-ndz", (string)i["properties"]["layer"]));
        Assert.Contains(await TileAsync("cz-asp-500"), i => (int)i["properties"]["typ"] == 4);
        // Tile 0/0 at zoom 14 lies at the north-west corner of the world map, far from any zone,
        // so its features array must be empty.
        Assert.Empty(await TileAsync("lkaa-ndz", "?x=0&y=0&z=14"));
    }

    [Fact]
    public async Task TheAtzGridIsRecomputedForTheTakeoffAltitudeOnly()
    {
        var stored = await TileAsync("atz-parsed");
        // param holds latitude;longitude;takeoff altitude. With all three parts empty, the stored
        // values must come back unchanged.
        var recomputed = await TileAsync("atz-parsed", CentreTile + "&param=50.1088;14.2665;290");
        var withoutAltitude = await TileAsync("atz-parsed", CentreTile + "&param=;;");

        Assert.Equal(stored.Count, recomputed.Count);
        for (var i = 0; i < stored.Count; i++)
        {
            var ceiling = (int)stored[i]["properties"]["max_alt_amsl"];
            // Features are compared by index, so both answers must list them in the same order.
            // For a takeoff at 290, a ceiling of 500 AMSL gives 210 and one of 250 gives 0 rather
            // than a negative value. At least one cell must reach that floor.
            Assert.Equal(Math.Max(0, ceiling - 290), (int)recomputed[i]["properties"]["max_alt_m"]);
            Assert.Equal((int)stored[i]["properties"]["max_alt_m"], (int)withoutAltitude[i]["properties"]["max_alt_m"]);
        }
        Assert.Contains(recomputed, i => (int)i["properties"]["max_alt_m"] == 0);
    }

    [Fact]
    public async Task ElevationIsInterpolatedInsideTheGridAndRefusedOutside()
    {
        var inside = await PostAsync<GetElevationForPointResponse>("api/v1/elevation", new { Lat = 50.1088, Lon = 14.2665 });
        // The centre must get a height between 100 and 600. A point at 49.0° N lies outside the
        // grid and must be refused with a single message.
        var outside = await PostAsync<GetElevationForPointResponse>("api/v1/elevation", new { Lat = 49.0, Lon = 14.2665 });

        Assert.True(inside.Succeeded);
        Assert.InRange(inside.Data.Elevation, 100, 600);
        Assert.False(outside.Succeeded);
        Assert.Contains("No elevation data", Assert.Single(outside.Messages));
    }

    [Fact]
    public async Task AFlightGetsItsDropzoneAndItsCollisionsByLayer()
    {
        var route = "LINESTRING (14.26 50.105, 14.27 50.112)";
        var dropzone = await PostAsync<GetDropzoneForFlightResponse>("api/v1/flight/dropzone/linear", new { Wkt = route, Altitude = 50 });
        var collisions = await PostAsync<GetCollisionsForFlightResponse>("api/v1/flight/collisions/area", new { Wkt = "POLYGON ((14.26 50.105, 14.27 50.105, 14.27 50.112, 14.26 50.112, 14.26 50.105))", Altitude = 200, RoundCorners = true });

        var zone = new WKTReader().Read(dropzone.Data.DropzoneWkt);
        // The dropzone must contain the route. Its area in square degrees is converted using
        // 111195 m per degree and cos 50.1° for longitude. The route runs about 0.01 × 111195 ×
        // 0.641 ≈ 713 m east and 0.007 × 111195 ≈ 778 m north, about 1055 m in all. So 2 × 50 m ×
        // 1055 m ≈ 105,500 m² must fall inside the accepted range.
        Assert.True(zone.Contains(new WKTReader().Read(route)));
        // 50 m on each side of a route about 1 km long
        Assert.InRange(zone.Area * 111195 * 111195 * Math.Cos(50.1 * Math.PI / 180), 90_000, 120_000);

        Assert.True(collisions.Succeeded);
        // Superset allows any subset of the five layers, including none, but no other key. The NDZ
        // layer must then hold exactly one polygon feature, named Kralupy nad Vltavou.
        Assert.Superset(new HashSet<string> { "hop-cz", "lkaa-ndz", "op-water-cz", "cz-ctr-grid", "cz-atz-grid" }, collisions.Data.Collisions.Keys.ToHashSet());
        var ndz = Assert.Single(collisions.Data.Collisions["lkaa-ndz"]);
        Assert.IsType<Polygon>(new WKTReader().Read(ndz.Geometry));
        Assert.Equal("Kralupy nad Vltavou", ndz.Attributes["name"].ToString());
    }

    [Fact]
    public async Task AGridCellCollidesOnlyBelowTheFlightAltitude()
    {
        // A line along the centre's latitude, reaching 0.025° to each side of its longitude. The
        // with expression copies the anonymous object and changes only Altitude.
        var route = new { Wkt = "LINESTRING (14.2415 50.1088, 14.2915 50.1088)", Altitude = 0.0 };
        var onGround = await PostAsync<GetCollisionsForFlightResponse>("api/v1/flight/collisions/linear", route);
        var at70 = await PostAsync<GetCollisionsForFlightResponse>("api/v1/flight/collisions/linear", route with { Altitude = 70 });

        Assert.False(onGround.Data.Collisions.ContainsKey("cz-ctr-grid"));
        Assert.Contains("op-railways-cz", onGround.Data.Collisions.Keys);
        var cells = at70.Data.Collisions["cz-ctr-grid"];
        // A cell collides only when its grid_r is below the flight altitude. At 0 no cell
        // qualifies, so the key is absent. At 70 every returned cell is under 70, and the cell at
        // 60 is among them.
        Assert.All(cells, i => Assert.True(double.Parse(i.Attributes["grid_r"].ToString()) < 70));
        Assert.Contains(cells, i => i.Attributes["grid_r"].ToString() == "60");
    }
}
