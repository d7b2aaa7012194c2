using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.SignalR.Client;

namespace DroneCharts.Client.Extensions
{
    public static class HubConnectionExtensions
    {
        public const string HubPath = "hubs/dronecharts";

        /// <summary>Returns the connection, building one to the server's hub when there is none.</summary>
        public static HubConnection TryInitialize(this HubConnection hubConnection, NavigationManager navigationManager)
        {
            return hubConnection ?? new HubConnectionBuilder()
                .WithUrl(navigationManager.ToAbsoluteUri(HubPath))
                .Build();
        }
    }
}
