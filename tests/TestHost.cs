/*
 * Hosts the tests. ServerFixture starts the real server on Kestrel at a free port, and the
 * "server" collection shares one instance among the test classes. ClientContext is a bUnit context
 * carrying the client's own services, addressed at that server. It replaces navigation,
 * geolocation, local storage and viewport with in-process versions. PressHotKeyAsync fires a hot
 * key by replaying a registration recorded by JS interop.
 */
using Bunit;
using DroneCharts.Client.Extensions;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

using DroneCharts.Client;
using DroneCharts.Client.Models;
using Microsoft.JSInterop;
using MudBlazor;
using MudBlazor.Services;
using Toolbelt.Blazor.HotKeys2;

namespace DroneCharts.Tests;

/// <summary>The server on a free local port, as the start command runs it.</summary>
public class ServerFixture : WebApplicationFactory<Program>
{
    /// <summary>
    /// Read by ConfigureWebHost while StartServer runs, so it is assigned before the server starts.
    /// </summary>
    private readonly bool _autoConfirmEmail;

    public ServerFixture() : this(true)
    {
    }

    internal ServerFixture(bool autoConfirmEmail)
    {
        _autoConfirmEmail = autoConfirmEmail;
        // Port 0 lets the operating system pick a free port.
        UseKestrel(0);
        StartServer();
    }

    protected override void ConfigureWebHost(IWebHostBuilder builder) =>
        builder.UseSetting("Registration:AutoConfirmEmail", _autoConfirmEmail.ToString());

    public string Address => ClientOptions.BaseAddress.ToString();
}

/// <summary>
/// The name matches the [Collection("server")] attributes. Classes in that collection get one
/// ServerFixture, created once and disposed after they finish.
/// </summary>
[CollectionDefinition("server")]
public class ServerCollection : ICollectionFixture<ServerFixture>
{
}

/// <summary>A browser-like context: the client's own services, addressed at the running server.</summary>
public class ClientContext : BunitContext
{
    public FakeGeolocation Geolocation { get; } = new();

    public ClientContext(ServerFixture server)
    {
        // Loose mode answers JS calls without a planned handler with default values instead of
        // throwing.
        JSInterop.Mode = JSRuntimeMode.Loose;
        // bunit's placeholders for authorization give way to the client's own; the WebAssembly host gives a configuration
        Services.RemoveAll<IAuthorizationService>();
        Services.RemoveAll<IAuthorizationPolicyProvider>();
        Services.RemoveAll<AuthenticationStateProvider>();
        // An empty configuration, so the client services have one to read.
        Services.AddSingleton<IConfiguration>(new ConfigurationBuilder().Build());
        Services.AddClientServices(server.Address);
        // Base and current URI both start at the server address, so relative page paths resolve
        // against it.
        Services.AddSingleton<NavigationManager>(new ServerNavigationManager(server.Address));
        Services.AddSingleton<IGeolocationService>(Geolocation);
        JSInterop.AddInvocationHandler(new BrowserStorage(JSInterop));
        Services.AddSingleton<IBrowserViewportService, DesktopViewport>();
    }

    /// <summary>The app at <paramref name="page"/>, once its markup shows <paramref name="shown"/>.</summary>
    public IRenderedComponent<App> Open(string page, string shown)
    {
        var app = Render<App>();
        // Navigation runs on the renderer's dispatcher, and the markup check then waits until the
        // page has rendered the expected text.
        app.InvokeAsync(() => Services.GetRequiredService<NavigationManager>().NavigateTo(page));
        app.WaitForAssertion(() => Assert.Contains(shown, app.Markup));
        return app;
    }

    private class ServerNavigationManager : NavigationManager
    {
        public ServerNavigationManager(string baseUri) => Initialize(baseUri, baseUri);

        protected override void NavigateToCore(string uri, NavigationOptions options)
        {
            Uri = ToAbsoluteUri(uri).ToString();
            // false reports the change as not an intercepted link click.
            NotifyLocationChanged(false);
        }
    }
}

/// <summary>The test browser's local storage: an item reads as its last setItem.</summary>
public class BrowserStorage : JSRuntimeInvocationHandlerBase<string>
{
    private readonly BunitJSInterop _interop;

    /// <summary>
    /// Matches only localStorage.getItem calls; false makes it a specific handler, not a catch-all.
    /// </summary>
    public BrowserStorage(BunitJSInterop interop) : base(i => i.Identifier == "localStorage.getItem", false) => _interop = interop;

    protected override Task<string> HandleAsync(JSRuntimeInvocation invocation) =>
        Task.FromResult((string)_interop.Invocations["localStorage.setItem"].LastOrDefault(i => Equals(i.Arguments[0], invocation.Arguments[0])).Arguments?[1]);
}

/// <summary>The test's browser window: a desktop one.</summary>
public class DesktopViewport : IBrowserViewportService
{
    public ResizeOptions ResizeOptions { get; } = new();

    public Task SubscribeAsync(IBrowserViewportObserver observer, bool fireImmediately = true) => Task.CompletedTask;

    public Task SubscribeAsync(Guid observerId, Action<BrowserViewportEventArgs> lambda, ResizeOptions options = null, bool fireImmediately = true) => Task.CompletedTask;

    public Task SubscribeAsync(Guid observerId, Func<BrowserViewportEventArgs, Task> lambda, ResizeOptions options = null, bool fireImmediately = true) => Task.CompletedTask;

    public Task UnsubscribeAsync(IBrowserViewportObserver observer) => Task.CompletedTask;

    public Task UnsubscribeAsync(Guid observerId) => Task.CompletedTask;

    public Task<bool> IsMediaQueryMatchAsync(string mediaQuery) => Task.FromResult(false);

    /// <summary>
    /// Lg and larger breakpoints count as within the window, matching the Lg breakpoint and
    /// 1400×900 size reported below.
    /// </summary>
    public Task<bool> IsBreakpointWithinWindowSizeAsync(Breakpoint breakpoint) => Task.FromResult(breakpoint >= Breakpoint.Lg);

    public Task<bool> IsBreakpointWithinReferenceSizeAsync(Breakpoint breakpoint, Breakpoint reference) => Task.FromResult(false);

    public Task<Breakpoint> GetCurrentBreakpointAsync() => Task.FromResult(Breakpoint.Lg);

    public Task<BrowserWindowSize> GetCurrentBrowserWindowSizeAsync() => Task.FromResult(new BrowserWindowSize { Width = 1400, Height = 900 });

    public ValueTask DisposeAsync() => ValueTask.CompletedTask;
}

/// <summary>What the test's browser answers when asked for its position.</summary>
public class FakeGeolocation : IGeolocationService
{
    /// <summary>
    /// Tests may replace the position before the app asks for it.
    /// </summary>
    public GeolocationPosition Position { get; set; } = new() { Coords = new GeolocationCoordinates { Latitude = 50.11, Longitude = 14.27 } };

    /// <summary>
    /// When set, every request fails with this message instead of giving a position.
    /// </summary>
    public string Error { get; set; }

    public void GetCurrentPosition(Action<GeolocationPosition> success, Action<GeolocationPositionError> error)
    {
        if (Error == null)
        {
            success(Position);
        }
        else
        {
            error(new GeolocationPositionError { Message = Error });
        }
    }
}

public static class ClientContextExtensions
{
    /// <summary>Presses a registered hot key, as the stand-in's keydown listener does.</summary>
    public static Task PressHotKeyAsync<T>(this BunitContext context, IRenderedComponent<T> component, string code) where T : IComponent
    {
        // Takes the latest add call registered for the key code, so a re-registration wins; Last
        // throws if none was recorded. Argument 0 is the hot key context's object reference and
        // argument 2 the identifier passed to Invoke.
        var add = context.JSInterop.Invocations["stubHotKeys.add"].Last(i => (string)i.Arguments[3] == code);
        var hotKeys = (DotNetObjectReference<HotKeysContext>)add.Arguments[0];
        // Runs on the component's dispatcher so any re-render happens on the renderer's context.
        return component.InvokeAsync(() => hotKeys.Value.Invoke((int)add.Arguments[2]));
    }
}
