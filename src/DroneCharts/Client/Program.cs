/*
 * Starts the WebAssembly client, mounting App at #app and HeadOutlet in the head, with services
 * based on the host address.
 */
using DroneCharts.Client;
using DroneCharts.Client.Extensions;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.WebAssembly.Hosting;

var builder = WebAssemblyHostBuilder.CreateDefault(args);
builder.RootComponents.Add<App>("#app");
builder.RootComponents.Add<HeadOutlet>("head::after");
builder.Services.AddClientServices(builder.HostEnvironment.BaseAddress);

await builder.Build().RunAsync();
