namespace DroneCharts.Client.Models
{
    /// <summary>What the main layout shares with its pages: the theme and which drawers are open.</summary>
    public class LayoutSettings
    {
        public bool IsDarkMode { get; set; }

        public bool FlightPlanningOpened { get; set; }

        public bool GeoZonesOpened { get; set; } = true;
    }
}
