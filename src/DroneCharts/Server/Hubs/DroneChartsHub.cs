using Microsoft.AspNetCore.SignalR;

namespace DroneCharts.Server.Hubs
{
    /// <summary>The hub that the dialogs connect to when they open.</summary>
    public class DroneChartsHub : Hub
    {
    }
}
