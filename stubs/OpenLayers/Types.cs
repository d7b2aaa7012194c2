// Stand-in for the OpenLayers.Blazor package (not served here): its plain types, with only the
// members that the project calls. WKT in and out is real, through NetTopologySuite.
using NetTopologySuite.Geometries;
using NetTopologySuite.IO;
using OpenLayers.Blazor.Internal;

namespace OpenLayers.Blazor
{
    /// <summary>A point in longitude (X) and latitude (Y).</summary>
    public class Coordinate
    {
        public Coordinate()
        {
        }

        public Coordinate(double longitude, double latitude)
        {
            Longitude = longitude;
            Latitude = latitude;
        }

        public double Longitude { get; set; }

        public double Latitude { get; set; }
    }

    public enum ShapeType
    {
        LineString,
        Polygon
    }

    public enum LayerType
    {
        Vector
    }

    public enum SourceType
    {
        Vector,
        TileWms,
        XYZ,
        Bing
    }

    /// <summary>A feature that the map reports when one is clicked.</summary>
    public class Feature
    {
    }

    public class StyleOptions
    {
        public StrokeOptions Stroke { get; set; }

        public FillOptions Fill { get; set; }

        public TextOptions Text { get; set; }

        public class StrokeOptions
        {
            public string Color { get; set; }

            public double Width { get; set; }
        }

        public class FillOptions
        {
            public string Color { get; set; }
        }

        public class TextOptions
        {
            public CanvasTextAlign TextAlign { get; set; }

            public CanvasTextBaseline TextBaseline { get; set; }

            public string Font { get; set; }

            public FillOptions Fill { get; set; }

            public StrokeOptions Stroke { get; set; }

            public string Text { get; set; }
        }

        public enum CanvasTextAlign
        {
            Center
        }

        public enum CanvasTextBaseline
        {
            Middle
        }
    }

    /// <summary>The coordinates of a shape: one list for a point or a line, one list per ring for a polygon.</summary>
    public class ShapeCoordinates
    {
        public List<List<Coordinate>> Values { get; set; } = new();
    }

    /// <summary>A geometry on a vector layer, with its properties and style.</summary>
    public class Shape
    {
        public string Id { get; set; } = Guid.NewGuid().ToString();

        public GeometryTypes GeometryType { get; set; }

        public ShapeCoordinates Coordinates { get; set; } = new();

        public Dictionary<string, object> Properties { get; set; } = new();

        public string Fill { get; set; }

        public List<StyleOptions> Styles { get; set; } = new();

        public static Shape FromWkt(string wkt) => FromGeometry(new WKTReader().Read(wkt));

        /// <summary>One shape for each part of a multi-geometry or collection.</summary>
        public static List<Shape> ManyFromWkt(string wkt)
        {
            var geometry = new WKTReader().Read(wkt);
            return Enumerable.Range(0, geometry.NumGeometries).Select(i => FromGeometry(geometry.GetGeometryN(i))).ToList();
        }

        public Task<string> AsWktAsync() => Task.FromResult(new WKTWriter().Write(ToGeometry()));

        private static Shape FromGeometry(Geometry geometry)
        {
            var shape = new Shape();
            switch (geometry)
            {
                case NetTopologySuite.Geometries.Polygon polygon:
                    shape.GeometryType = GeometryTypes.Polygon;
                    foreach (var ring in new[] { polygon.ExteriorRing }.Concat(polygon.InteriorRings))
                    {
                        shape.Coordinates.Values.Add(ToCoordinates(ring.Coordinates));
                    }
                    break;
                case LineString line:
                    shape.GeometryType = GeometryTypes.LineString;
                    shape.Coordinates.Values.Add(ToCoordinates(line.Coordinates));
                    break;
                case NetTopologySuite.Geometries.Point point:
                    shape.GeometryType = GeometryTypes.Point;
                    shape.Coordinates.Values.Add(ToCoordinates(point.Coordinates));
                    break;
                default:
                    throw new ArgumentException($"Unsupported geometry {geometry.GeometryType}");
            }
            return shape;
        }

        private static List<Coordinate> ToCoordinates(NetTopologySuite.Geometries.Coordinate[] coordinates) =>
            coordinates.Select(c => new Coordinate(c.X, c.Y)).ToList();

        private Geometry ToGeometry()
        {
            var factory = new GeometryFactory();
            NetTopologySuite.Geometries.Coordinate[] Ring(List<Coordinate> ring) =>
                ring.Select(c => new NetTopologySuite.Geometries.Coordinate(c.Longitude, c.Latitude)).ToArray();

            return GeometryType switch
            {
                GeometryTypes.Polygon => factory.CreatePolygon(factory.CreateLinearRing(Ring(Coordinates.Values[0])),
                    Coordinates.Values.Skip(1).Select(r => factory.CreateLinearRing(Ring(r))).ToArray()),
                GeometryTypes.LineString => factory.CreateLineString(Ring(Coordinates.Values[0])),
                _ => factory.CreatePoint(Ring(Coordinates.Values[0])[0])
            };
        }
    }

    public class Polygon : Shape
    {
        public Polygon()
        {
            GeometryType = GeometryTypes.Polygon;
        }
    }

    /// <summary>An image placed at a coordinate.</summary>
    public class Marker : Shape
    {
        public Marker()
        {
            GeometryType = GeometryTypes.Point;
        }

        public Marker(Coordinate coordinate, string imageSource, double width, double height, double anchorX, double anchorY) : this()
        {
            Coordinate = coordinate;
            ImageSource = imageSource;
            Size = new[] { width, height };
            Anchor = new[] { anchorX, anchorY };
        }

        public Coordinate Coordinate { get; set; } = new();

        public string ImageSource { get; set; }

        public double[] Size { get; set; }

        public double[] Anchor { get; set; }

        public double Scale { get; set; } = 1;
    }
}

namespace OpenLayers.Blazor.Internal
{
    public enum GeometryTypes
    {
        Point,
        LineString,
        Polygon
    }

    /// <summary>A feature read from a tile: its properties as JSON values.</summary>
    public class Feature
    {
        public Dictionary<string, object> Properties { get; set; } = new();
    }

    public class FeatureLayerPair
    {
        public Feature Feature { get; set; }

        public Layer Layer { get; set; }
    }
}

namespace OpenLayers.Blazor.Events
{
    public class MapLongClickEventArgs
    {
        public Coordinate Coordinates { get; set; }

        public List<FeatureLayerPair> Features { get; set; } = new();
    }
}
