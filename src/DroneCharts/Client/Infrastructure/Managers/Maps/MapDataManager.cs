/*
 * Client gateway to the server's map calls. Each public method posts its argument as JSON to one
 * fixed endpoint and reads the answer back as a Result of the matching response type. All five go
 * through PostAsync, which sends with System.Text.Json and reads with Json.NET.
 */
using DroneCharts.Application.Features.FlightScenario.Queries.Abstraction;
using DroneCharts.Application.Features.FlightScenario.Queries.Collisions.GetCollisionsForAreaFlight;
using DroneCharts.Application.Features.FlightScenario.Queries.Collisions.GetCollisionsForLinearFlight;
using DroneCharts.Application.Features.FlightScenario.Queries.Dropzone.GetDropzoneForAreaFlight;
using DroneCharts.Application.Features.FlightScenario.Queries.Dropzone.GetDropzoneForLinearFlight;
using DroneCharts.Application.Features.Maps.Queries.GetElevationForPoint;
using DroneCharts.Application.Models.Maps;
using DroneCharts.Shared.Wrapper;
using Newtonsoft.Json;
using System.Net.Http.Json;
using MapEndPoints = DroneCharts.Shared.Constants.Application.Globals.ClientEndPoints.Maps;

namespace DroneCharts.Client.Infrastructure.Managers.Maps
{
    public interface IMapDataManager
    {
        Task<IResult<GetElevationForPointResponse>> FetchElevationAsync(GpsPoint point);

        Task<IResult<GetDropzoneForFlightResponse>> GetDropzoneForLinearFlightAsync(GetDropzoneForLinearFlightQuery query);

        Task<IResult<GetDropzoneForFlightResponse>> GetDropzoneForAreaFlightAsync(GetDropzoneForAreaFlightQuery query);

        Task<IResult<GetCollisionsForFlightResponse>> GetCollisionsForLinearFlightAsync(GetCollisionsForLinearFlightQuery query);

        Task<IResult<GetCollisionsForFlightResponse>> GetCollisionsForAreaFlightAsync(GetCollisionsForAreaFlightQuery query);
    }

    /// <summary>Asks the server for map data: elevation, drop zones and collisions.</summary>
    public class MapDataManager : IMapDataManager
    {
        /// <summary>
        /// The scoped client whose base address is the app's own, which is why the endpoint
        /// constants can be relative paths.
        /// </summary>
        private readonly HttpClient _httpClient;

        public MapDataManager(HttpClient httpClient)
        {
            _httpClient = httpClient;
        }

        /// <summary>
        /// The point itself is the body, matching the server endpoint that binds a GpsPoint.
        /// </summary>
        public Task<IResult<GetElevationForPointResponse>> FetchElevationAsync(GpsPoint point) =>
            PostAsync<GetElevationForPointResponse>(MapEndPoints.Elevation, point);

        /// <summary>
        /// Linear and area queries share one response type; only the endpoint and the query type
        /// differ.
        /// </summary>
        public Task<IResult<GetDropzoneForFlightResponse>> GetDropzoneForLinearFlightAsync(GetDropzoneForLinearFlightQuery query) =>
            PostAsync<GetDropzoneForFlightResponse>(MapEndPoints.DropzoneLinear, query);

        public Task<IResult<GetDropzoneForFlightResponse>> GetDropzoneForAreaFlightAsync(GetDropzoneForAreaFlightQuery query) =>
            PostAsync<GetDropzoneForFlightResponse>(MapEndPoints.DropzoneArea, query);

        public Task<IResult<GetCollisionsForFlightResponse>> GetCollisionsForLinearFlightAsync(GetCollisionsForLinearFlightQuery query) =>
            PostAsync<GetCollisionsForFlightResponse>(MapEndPoints.CollisionsLinear, query);

        public Task<IResult<GetCollisionsForFlightResponse>> GetCollisionsForAreaFlightAsync(GetCollisionsForAreaFlightQuery query) =>
            PostAsync<GetCollisionsForFlightResponse>(MapEndPoints.CollisionsArea, query);

        /// <summary>Read with Json.NET, so that the zones' attributes arrive as plain values (strings, numbers).</summary>
        private async Task<IResult<T>> PostAsync<T>(string url, object request)
        {
            // The status code is not checked, so any answer's body, a refusal included, is parsed
            // as a Result; a body that is not JSON makes Json.NET throw here.
            var response = await _httpClient.PostAsJsonAsync(url, request);
            return JsonConvert.DeserializeObject<Result<T>>(await response.Content.ReadAsStringAsync());
        }
    }
}
