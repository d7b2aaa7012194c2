using NetTopologySuite.Geometries;
using NetTopologySuite.IO;
using NetTopologySuite.Operation.Buffer;

namespace DroneCharts.Application.Extensions
{
    public static class GeometryExtensions
    {
        /// <summary>Metres in one degree of latitude (mean Earth radius).</summary>
        private const double MetresPerDegree = Math.PI / 180 * 6371008.8;

        /// <summary>
        /// Grows a geometry in longitude/latitude by <paramref name="metres"/>: it is drawn on a plane in metres
        /// around its centre, grown there and brought back. <paramref name="roundCorners"/> rounds its corners
        /// and ends; <paramref name="flatEnds"/> stops a line's ends at its end points.
        /// </summary>
        public static Geometry BufferInMetres(this Geometry geometry, double metres, bool roundCorners = true, bool flatEnds = false)
        {
            var centre = geometry.Centroid.Coordinate;
            var xScale = MetresPerDegree * Math.Cos(centre.Y * Math.PI / 180);
            var parameters = new BufferParameters
            {
                JoinStyle = roundCorners ? JoinStyle.Round : JoinStyle.Mitre,
                EndCapStyle = flatEnds ? EndCapStyle.Flat : roundCorners ? EndCapStyle.Round : EndCapStyle.Square
            };

            var plane = Transform(geometry, c => new Coordinate((c.X - centre.X) * xScale, (c.Y - centre.Y) * MetresPerDegree));
            var grown = BufferOp.Buffer(plane, metres, parameters);
            return Transform(grown, c => new Coordinate(c.X / xScale + centre.X, c.Y / MetresPerDegree + centre.Y));
        }

        /// <summary>BufferInMetres for a geometry given and answered as WKT.</summary>
        public static string BufferInMetres(string wkt, double metres, bool roundCorners = true, bool flatEnds = false) =>
            new WKTReader().Read(wkt).BufferInMetres(metres, roundCorners, flatEnds).AsText();

        private static Geometry Transform(Geometry geometry, Func<Coordinate, Coordinate> map)
        {
            var copy = geometry.Copy();
            foreach (var coordinate in copy.Coordinates)
            {
                var mapped = map(coordinate);
                coordinate.X = mapped.X;
                coordinate.Y = mapped.Y;
            }
            copy.GeometryChanged();
            return copy;
        }
    }
}
