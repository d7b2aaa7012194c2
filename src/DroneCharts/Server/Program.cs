/*
 * Builds the web server. It registers the map data, catalog and user stores as single shared
 * instances, serves the client's static files, maps the API endpoints and the hub, and sends any
 * other path to index.html.
 */
using DroneCharts.Client.Extensions;
using DroneCharts.Server;
using DroneCharts.Server.Catalog;
using DroneCharts.Server.Hubs;
using DroneCharts.Server.Identity;
using DroneCharts.Server.Maps;

var builder = WebApplication.CreateBuilder(args);
// the client's files come from its build output, whatever the environment
builder.WebHost.UseStaticWebAssets();

var dataFolder = Path.Combine(builder.Environment.ContentRootPath, "Data");
// Constructed here, before the app starts, so its data files are read at startup and an unreadable
// or malformed file stops the server.
builder.Services.AddSingleton(new MapDataService(dataFolder));
builder.Services.AddSingleton(new CatalogStore(Path.Combine(dataFolder, "catalog.json")));
builder.Services.AddSingleton<UserStore>();
builder.Services.AddSignalR();

var app = builder.Build();
app.UseBlazorFrameworkFiles();
app.UseStaticFiles();

app.MapMapEndpoints();
app.MapIdentityEndpoints();
app.MapCatalogEndpoints();
app.MapHub<DroneChartsHub>("/" + HubConnectionExtensions.HubPath);
app.MapFallbackToFile("index.html");

app.Run();

public partial class Program
{
}
