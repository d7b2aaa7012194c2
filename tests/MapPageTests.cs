/*
 * Renders the whole client App on the map page through a ClientContext backed by the shared
 * server. The tests drive it by clicking MudBlazor buttons and switches, by pressing hot keys
 * through the context, and by firing events on the first div.card element. State is read back from
 * the OpenStreetMap component's instance: LayersList for layer visibility and URLs, MarkersList
 * for the homepoint and Center for the view. The MudDrawer instances show which drawers are open.
 * The context's Geolocation answers the GPS and centre actions and can be switched to an error.
 */
using Bunit;
using DroneCharts.Client;
using DroneCharts.Client.Shared.Components;
using MudBlazor;
using OpenLayers.Blazor;

namespace DroneCharts.Tests;

[Collection("server")]
public class MapPageTests
{
    private readonly ServerFixture _server;

    public MapPageTests(ServerFixture server) => _server = server;

    private static Map Map(IRenderedComponent<App> app) => app.FindComponent<OpenStreetMap>().Instance;

    /// <summary>
    /// Drawer states in render order. Index 0 is the drawer that the round button and M open, 1 is
    /// open at start, and 2 is the one a long press opens.
    /// </summary>
    private static bool[] DrawersOpen(IRenderedComponent<App> app) => app.FindComponents<MudDrawer>().Select(i => i.Instance.Open).ToArray();

    /// <summary>
    /// Awaited, unlike the dropped clicks in the catalog tests. The first MudButton whose markup
    /// contains the text is used, so a label must not also appear inside an earlier button.
    /// </summary>
    private static Task ClickAsync(IRenderedComponent<App> app, string text) =>
        app.FindComponents<MudButton>().First(i => i.Markup.Contains(text)).Find("button").ClickAsync(new());

    [Fact]
    public async Task MapPageShowsItsDrawersLayersAndTheRoundButtonCyclesThem()
    {
        await using var context = new ClientContext(_server);
        var app = context.Open("/", "CZ HOP 150");

        Assert.Contains("Flight planning", app.Markup);
        Assert.Contains("Geographic zones", app.Markup);
        Assert.Contains("CZ CTR grid (max alt)", app.Markup);
        Assert.Equal(new[] { false, true, false }, DrawersOpen(app));

        // The round button cycles through three states. From the start state (closed, open,
        // closed) it opens the first drawer alone, then closes all, then returns to the start.
        var roundButton = app.Find("button.mud-fab");
        await roundButton.ClickAsync(new());
        Assert.Equal(new[] { true, false, false }, DrawersOpen(app));
        await app.Find("button.mud-fab").ClickAsync(new());
        Assert.Equal(new[] { false, false, false }, DrawersOpen(app));
        await app.Find("button.mud-fab").ClickAsync(new());
        Assert.Equal(new[] { false, true, false }, DrawersOpen(app));
    }

    [Fact]
    public async Task LayersAreToggledAllByGroupAndOneByOne()
    {
        await using var context = new ClientContext(_server);
        var app = context.Open("/", "CZ HOP 150");
        // Only layers with an Id are checked.
        var layers = Map(app).LayersList.Where(i => i.Id != null).ToList();

        // the flight's own vector layers are visible, so the first toggle hides everything
        await ClickAsync(app, "Toggle all");
        Assert.All(layers, i => Assert.False(i.Visibility));
        await ClickAsync(app, "Toggle all");
        Assert.All(layers, i => Assert.True(i.Visibility));
        // A third toggle hides everything again, so the group toggles below start with no layer
        // visible.
        await ClickAsync(app, "Toggle all");

        await ClickAsync(app, "Toggle airspaces");
        // Compared as a sequence, so the order of LayersList matters as well as the set.
        Assert.Equal(new[] { "cz-ctr-grid", "cz-atz-grid", "cz-asp-500", "cz-helipad-slz" }, layers.Where(i => i.Visibility).Select(i => i.Id));
        // the two grids are geo-zones too, so the first toggle hides the geo-zones
        await ClickAsync(app, "Toggle geo-zones");
        Assert.Equal(new[] { "cz-asp-500", "cz-helipad-slz" }, layers.Where(i => i.Visibility).Select(i => i.Id));
        await ClickAsync(app, "Toggle geo-zones");
        // The second geo-zones toggle makes the geo-zones visible again alongside the airspaces.
        // That gives twelve layers in all, with the two grids counted once.
        Assert.Equal(12, layers.Count(i => i.Visibility));

        var hopSwitch = app.FindComponents<MudSwitch<bool>>().First(i => i.Instance.Label == "CZ HOP 150");
        await hopSwitch.Find("input").ChangeAsync(new() { Value = true });
        Assert.True(layers.Single(i => i.Id == "hop-cz").Visibility);
    }

    [Fact]
    public async Task LongPressListsTheZonesOfVisibleLayersAndAMapClickClosesThem()
    {
        await using var context = new ClientContext(_server);
        var app = context.Open("/", "CZ HOP 150");
        // Two toggles leave every named layer visible, because the first hides them all. This way
        // every zone under the point can be listed.
        await ClickAsync(app, "Toggle all");
        await ClickAsync(app, "Toggle all");

        // The long press arrives as a context-menu event on the first div.card. The identification
        // is awaited for up to ten seconds, until the third drawer opens.
        await app.Find("div.card").ContextMenuAsync(new());
        app.WaitForAssertion(() => Assert.True(DrawersOpen(app)[2]), TimeSpan.FromSeconds(10));
        var cards = app.FindComponents<FeatureIdentification>().Select(i => i.Find("p").TextContent).ToList();
        Assert.Contains(cards, i => i.Contains("NDZ: Kralupy nad Vltavou"));
        Assert.Contains(cards, i => i.Contains("CTR Praha (CTR)"));
        Assert.Contains(cards, i => i.Contains("CTR grid - max výška"));
        Assert.Contains(cards, i => i.Contains("ATZ grid - max výška"));
        Assert.Contains(cards, i => i.Contains("op-nature-simplified (#81)"));
        // an outline-only style: the card is bordered and has no background colour
        var outlined = context.Render<FeatureIdentification>(p => p
            .Add(i => i.Pair, app.FindComponent<FeatureIdentification>().Instance.Pair)
            .Add(i => i.StyleOptions, new StyleOptions { Stroke = new() { Color = "#888888" } }));
        // With a stroke and no fill, the card gets a 2 px border in the stroke colour and an empty
        // background value.
        Assert.Contains("border: 2px solid #888888; border-radius: 5px; background: ;", outlined.Find("div").GetAttribute("style"));

        // A plain click on the same element closes the third drawer and clears the cards.
        await app.Find("div.card").ClickAsync(new());
        Assert.False(DrawersOpen(app)[2]);
        Assert.Empty(app.FindComponents<FeatureIdentification>());
    }

    [Fact]
    public async Task GpsSetsTheHomepointWithItsElevationAndRecomputesTheDynamicLayer()
    {
        await using var context = new ClientContext(_server);
        var app = context.Open("/", "CZ HOP 150");

        await ClickAsync(app, "GPS");
        // Waits for the homepoint's height, for example "312.5 m AMSL", to appear.
        app.WaitForAssertion(() => Assert.Matches(@"\d+(\.\d)? m AMSL", app.Markup));
        var map = Map(app);
        // The first marker is the homepoint. Its latitude is also passed to the ATZ grid's Url as
        // param, which the server uses to recompute that grid.
        Assert.Equal(50.11, map.MarkersList[0].Coordinate.Latitude);
        Assert.Contains("param=50.11", map.LayersList.Single(i => i.Id == "cz-atz-grid").Url);
        Assert.Contains(app.FindComponents<MudSnackbarElement>(), i => i.Markup.Contains("Elevation is:"));

        // The Odstranit button clears the homepoint, leaving the marker at latitude 0 and no
        // height shown.
        await ClickAsync(app, "Odstranit");
        Assert.Equal(0, map.MarkersList[0].Coordinate.Latitude);
        Assert.DoesNotMatch(@"\d m AMSL", app.Markup);

        // From here on the context's geolocation answers with this error. The error must reach the
        // snackbar after "Error getting altitude: ".
        context.Geolocation.Error = "User denied Geolocation";
        await ClickAsync(app, "GPS");
        Assert.Contains(app.FindComponents<MudSnackbarElement>(), i => i.Markup.Contains("Error getting altitude: User denied Geolocation"));
    }

    [Fact]
    public async Task SetLocationModeHidesZonesAndAMapClickSetsTheHomepoint()
    {
        await using var context = new ClientContext(_server);
        var app = context.Open("/", "CZ HOP 150");
        var map = Map(app);
        // hop-cz is made visible directly on the instance, so the test can check that set-location
        // mode restores it afterwards.
        map.LayersList.Single(i => i.Id == "hop-cz").Visibility = true;

        await context.PressHotKeyAsync(app, "KeyL");
        Assert.Contains(app.FindComponents<MudSnackbarElement>(), i => i.Markup.Contains("Kliknutím do mapy nastavíte homepoint"));
        // Set-location mode, entered with L, hides every XYZ layer.
        Assert.All(map.LayersList.Where(i => i.SourceType == SourceType.XYZ), i => Assert.False(i.Visibility));

        await app.Find("div.card").ClickAsync(new());
        app.WaitForAssertion(() => Assert.Matches(@"\d+(\.\d)? m AMSL", app.Markup));
        // The homepoint is expected at the map's Center latitude. Afterwards only hop-cz, the XYZ
        // layer that was visible before the mode, is visible again.
        Assert.Equal(map.Center.Latitude, map.MarkersList[0].Coordinate.Latitude);
        Assert.Equal(new[] { "hop-cz" }, map.LayersList.Where(i => i.SourceType == SourceType.XYZ && i.Visibility).Select(i => i.Id));
    }

    [Fact]
    public async Task HotKeysCycleTheDrawersAndCentreTheMapOnTheBrowsersPosition()
    {
        await using var context = new ClientContext(_server);
        var app = context.Open("/", "CZ HOP 150");
        // Set before any key press, so the C key centres the map on longitude 15.5.
        context.Geolocation.Position.Coords = new() { Latitude = 49.5, Longitude = 15.5 };

        await context.PressHotKeyAsync(app, "KeyM");
        // M opens the first drawer alone, the same state that one round-button press gives from
        // the start.
        Assert.Equal(new[] { true, false, false }, DrawersOpen(app));
        await context.PressHotKeyAsync(app, "KeyC");
        Assert.Equal(15.5, Map(app).Center.Longitude);
    }

    [Fact]
    public async Task CookiePreferencesAreShownAndKept()
    {
        await using var context = new ClientContext(_server);
        var app = context.Open("/", "CZ HOP 150");

        // the hot key's handler waits for the dialog to close
        var pressed = context.PressHotKeyAsync(app, "KeyG");
        app.WaitForAssertion(() => Assert.Contains("Analytics cookies", app.Markup));
        await app.FindComponents<MudSwitch<bool>>().Single(i => i.Instance.Label == "Analytics cookies").Find("input").ChangeAsync(new() { Value = true });
        await ClickAsync(app, "Save");

        // The hot key's task completes only after Save ends the dialog. By then the choice must
        // have been written to localStorage as cookie-consent = all.
        await pressed;
        Assert.Contains(context.JSInterop.Invocations["localStorage.setItem"], i => i.Arguments.SequenceEqual(new object[] { "cookie-consent", "all" }));
    }

    [Fact]
    public async Task TheAppBarShowsTheLogo()
    {
        await using var context = new ClientContext(_server);
        var app = context.Open("/", "CZ HOP 150");

        // The logo is looked for inside the app bar, and its SVG must keep a 500 by 500 viewBox.
        var logo = app.FindComponent<MudAppBar>().FindComponent<BlazorHeroLogo>();
        Assert.Contains("viewBox=\"0 0 500 500\"", logo.Markup);
    }
}
