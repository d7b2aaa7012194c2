/*
 * The shape types a typed route can have, with their display names.
 */
using System.ComponentModel.DataAnnotations;

namespace DroneCharts.Application.Enums
{
    public enum InputShapeType
    {
        [Display(Name = "Polygon")] Polygon,
        [Display(Name = "Circle")] Circle,
        [Display(Name = "Line")] Line
    }
}
