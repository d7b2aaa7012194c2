/*
 * Requests and answers for flight computations. One abstract query carries a WKT geometry and an
 * altitude, and four empty subclasses tell dropzone from collisions and linear from area flights
 * by type alone. MapDataService accepts any FlightQuery, so the subclasses carry no extra data.
 */
using DroneCharts.Application.Features.FlightScenario.Queries.Abstraction;
using DroneCharts.Application.Models.Maps;
using DroneCharts.Domain.Enums;

namespace DroneCharts.Application.Features.FlightScenario.Queries.Abstraction
{
    /// <summary>A flight's geometry (WKT in longitude/latitude) and its altitude in metres.</summary>
    public abstract class FlightQuery
    {
        public string Wkt { get; set; }

        /// <summary>
        /// Used as the buffer distance in metres for a dropzone. For collisions, a grid cell counts
        /// only when this value is above the cell's maximum altitude.
        /// </summary>
        public double Altitude { get; set; }

        public AltitudeMode AltitudeMode { get; set; }

        /// <summary>
        /// True gives round joins and ends to the dropzone buffer; false gives mitred joins and
        /// square ends.
        /// </summary>
        public bool RoundCorners { get; set; }
    }

    public class GetDropzoneForFlightResponse
    {
        public string DropzoneWkt { get; set; }
    }

    public class GetCollisionsForFlightResponse
    {
        /// <summary>
        /// Keyed by collision layer id. A layer with no hit has no entry, never an empty list.
        /// </summary>
        public Dictionary<string, List<ChartsGeometry>> Collisions { get; set; } = new();
    }
}

namespace DroneCharts.Application.Features.FlightScenario.Queries.Dropzone.GetDropzoneForLinearFlight
{
    public class GetDropzoneForLinearFlightQuery : FlightQuery
    {
    }
}

namespace DroneCharts.Application.Features.FlightScenario.Queries.Dropzone.GetDropzoneForAreaFlight
{
    public class GetDropzoneForAreaFlightQuery : FlightQuery
    {
    }
}

namespace DroneCharts.Application.Features.FlightScenario.Queries.Collisions.GetCollisionsForLinearFlight
{
    public class GetCollisionsForLinearFlightQuery : FlightQuery
    {
    }
}

namespace DroneCharts.Application.Features.FlightScenario.Queries.Collisions.GetCollisionsForAreaFlight
{
    public class GetCollisionsForAreaFlightQuery : FlightQuery
    {
    }
}

namespace DroneCharts.Application.Features.Maps.Queries.GetElevationForPoint
{
    public class GetElevationForPointResponse
    {
        public double Elevation { get; set; }
    }
}
