using System.Globalization;

namespace DroneCharts.Server.Maps
{
    /// <summary>Heights in metres above sea level at the points of a regular grid, read from an ESRI ASCII grid (rows from north to south).</summary>
    public class ElevationGrid
    {
        private double _west;
        private double _south;
        private double _step;
        private double[,] _heights;

        public static ElevationGrid Read(string path)
        {
            var lines = File.ReadAllLines(path);
            double Header(int line) => double.Parse(lines[line].Split(' ', StringSplitOptions.RemoveEmptyEntries)[1], CultureInfo.InvariantCulture);
            int columns = (int)Header(0), rows = (int)Header(1);
            var grid = new ElevationGrid { _west = Header(2), _south = Header(3), _step = Header(4), _heights = new double[rows, columns] };
            for (var row = 0; row < rows; row++)
            {
                var values = lines[5 + row].Split(' ', StringSplitOptions.RemoveEmptyEntries);
                for (var column = 0; column < columns; column++)
                {
                    // row 0 is the northernmost; keep the array from south to north
                    grid._heights[rows - 1 - row, column] = double.Parse(values[column], CultureInfo.InvariantCulture);
                }
            }
            return grid;
        }

        /// <summary>The height at a point, interpolated between the four grid points around it; null outside the grid.</summary>
        public double? At(double longitude, double latitude)
        {
            var x = (longitude - _west) / _step;
            var y = (latitude - _south) / _step;
            if (x < 0 || y < 0 || x > _heights.GetLength(1) - 1 || y > _heights.GetLength(0) - 1)
            {
                return null;
            }
            int x0 = Math.Min((int)x, _heights.GetLength(1) - 2), y0 = Math.Min((int)y, _heights.GetLength(0) - 2);
            double dx = x - x0, dy = y - y0;
            return _heights[y0, x0] * (1 - dx) * (1 - dy) + _heights[y0, x0 + 1] * dx * (1 - dy)
                 + _heights[y0 + 1, x0] * (1 - dx) * dy + _heights[y0 + 1, x0 + 1] * dx * dy;
        }
    }
}
