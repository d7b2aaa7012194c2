/*
 * Tests the route import dialog end to end against the running server, and then its validator on
 * its own. Each UI test opens the app on a fresh client context, opens the dialog through
 * OpenImportAsync and feeds it text through TypeAsync. It submits the form and reads the resulting
 * shapes back from the map layers as WKT. The dialog must have checked the text before AddButton's
 * disabled state means anything, which is why typing always ends with the debounce callback.
 */
using AngleSharp.Dom;
using Bunit;
using DroneCharts.Application.Enums;
using DroneCharts.Application.Features.FlightScenario.Queries.CaaRoutes.ParseCaaRoute;
using DroneCharts.Client;
using DroneCharts.Client.Pages.Content;
using MudBlazor;
using NetTopologySuite.Geometries;
using NetTopologySuite.IO;
using OpenLayers.Blazor;

namespace DroneCharts.Tests;

[Collection("server")]
public class RouteImportTests
{
    private const string Square = "Polygon\n50.1060N 14.2630E\n50.1060N 14.2700E\n50.1110N 14.2700E\n50.1110N 14.2630E";
    private readonly ServerFixture _server;

    public RouteImportTests(ServerFixture server) => _server = server;

    /// <summary>Opens "Import trasy", types the text and lets the dialog check it.</summary>
    private static async Task<IRenderedComponent<AddCaaRouteModal>> OpenImportAsync(IRenderedComponent<App> app, string text)
    {
        // the click's handler waits for the dialog to close
        _ = app.FindComponents<MudButton>().First(i => i.Markup.Contains("Import trasy")).Find("button").ClickAsync(new());
        // Blocks until the dialog has rendered; the click task was discarded above, so this wait
        // is what orders the steps.
        var dialog = app.WaitForComponent<AddCaaRouteModal>();
        await TypeAsync(dialog, text);
        return dialog;
    }

    /// <summary>What the text field hands on once the user stops typing: the value, then the debounced text.</summary>
    private static Task TypeAsync(IRenderedComponent<AddCaaRouteModal> dialog, string text)
    {
        var field = dialog.FindComponent<MudTextField<string>>();
        // Both callbacks run on the renderer's dispatcher. Invoking the debounce callback directly
        // skips waiting for the real interval, so the dialog checks the text at once.
        return field.InvokeAsync(async () =>
        {
            await field.Instance.ValueChanged.InvokeAsync(text);
            await field.Instance.OnDebounceIntervalElapsed.InvokeAsync(text);
        });
    }

    /// <summary>
    /// Single throws unless exactly one button's markup contains "Add", so a second matching button
    /// would fail every test that uses it.
    /// </summary>
    private static IElement AddButton(IRenderedComponent<AddCaaRouteModal> dialog) =>
        dialog.FindComponents<MudButton>().Single(i => i.Markup.Contains("Add")).Find("button");

    /// <summary>
    /// Indexes follow the render order FindComponents returns; the tests expect the imported shape
    /// on index 0.
    /// </summary>
    private static Layer Layer(IRenderedComponent<App> app, int index) => app.FindComponents<Layer>()[index].Instance;

    [Fact]
    public async Task AnImportedPolygonIsAFlightWithItsDropzoneCollisionsAndDetails()
    {
        await using var context = new ClientContext(_server);
        var app = context.Open("/", "CZ HOP 150");

        var dialog = await OpenImportAsync(app, Square);
        Assert.False(AddButton(dialog).HasAttribute("disabled"));
        await dialog.Find("form").SubmitAsync();

        // The layers fill only after the submitted route comes back from the server, so the test
        // waits up to ten seconds on layer 2 before checking the others without waiting.
        app.WaitForAssertion(() => Assert.NotEmpty(Layer(app, 2).ShapesList), TimeSpan.FromSeconds(10));
        Assert.Single(Layer(app, 0).ShapesList);
        Assert.Single(Layer(app, 1).ShapesList);
        Assert.Contains("Kolize s CZ No-drone zóny", app.Markup);
        Assert.Contains("Kolize s CZ HOP 150", app.Markup);
        Assert.Contains("- CHKOIV", app.Markup);

        _ = app.FindComponents<MudButton>().First(i => i.Markup.Contains("Intersection details")).Find("button").ClickAsync(new());
        var details = app.WaitForComponent<ShowIntersectionsModal>();
        Assert.Contains("Route intersections", app.Markup);
        Assert.Contains("Kralupy nad Vltavou", details.Markup);
        // Every column heading must have a cell in the first body row.
        Assert.Equal(details.FindAll("thead th").Count, details.Find("tbody tr").QuerySelectorAll("td").Length);

        // Awaited, unlike the clicks that open dialogs, so the layers can be checked right after
        // without waiting.
        await app.FindComponents<MudButton>().First(i => i.Markup.Contains("Vyčistit")).Find("button").ClickAsync(new());
        Assert.Empty(Layer(app, 0).ShapesList);
        Assert.Empty(Layer(app, 2).ShapesList);
    }

    /// <summary>
    /// metres is the expected radius for a circle or band width for a line, and 0 for polygons.
    /// chosen stays null when the text has a header, and size is only given with a chosen circle or
    /// line.
    /// </summary>
    [Theory]
    [InlineData(Square, null, null, 0)]
    [InlineData("Kruh, poloměr: 200 m\n50.1088, 14.2665", null, null, 200)]
    [InlineData("Linie, šířka pásma: 100 m\n50.1088 14.2665\n50.1088 14.2765", null, null, 100)]
    [InlineData("50.1060 14.2630\n50.1060 14.2700\n50.1110 14.2700", InputShapeType.Polygon, null, 0)]
    [InlineData("50.1088 14.2665", InputShapeType.Circle, 150, 150)]
    [InlineData("14.2665E 50.1088N\n14.2765E 50.1088N", InputShapeType.Line, 80, 80)]
    [InlineData("Polygon\n50,1100N 14,2500E\n50,1100N 14,2800E\n50,0950N 14,2800E", null, null, 0)]
    public async Task TheHeaderOrTheChosenTypeGivesTheShape(string text, InputShapeType? chosen, int? size, int metres)
    {
        await using var context = new ClientContext(_server);
        var app = context.Open("/", "CZ HOP 150");
        var dialog = await OpenImportAsync(app, text);
        // Only rows without a header choose the type in the select; size is then typed into the
        // number field.
        if (chosen != null)
        {
            var select = dialog.FindComponent<MudSelect<InputShapeType?>>();
            await select.InvokeAsync(() => select.Instance.ValueChanged.InvokeAsync(chosen));
            if (size != null)
            {
                await dialog.FindComponent<MudTextField<int?>>().Find("input").ChangeAsync(new() { Value = size.ToString() });
            }
        }
        Assert.False(AddButton(dialog).HasAttribute("disabled"));
        await dialog.Find("form").SubmitAsync();
        app.WaitForAssertion(() => Assert.NotEmpty(Layer(app, 0).ShapesList), TimeSpan.FromSeconds(10));

        // Every kind of input is expected to end up as a polygon on layer 0.
        var shape = new WKTReader().Read(await Layer(app, 0).ShapesList[0].AsWktAsync());
        Assert.IsType<NetTopologySuite.Geometries.Polygon>(shape);
        // Converts an area in square degrees to square metres: 111195 m per degree of latitude,
        // times that scaled by cos(latitude) per degree of longitude. At 50.1088° the cosine is
        // about 0.641, giving about 71,300 m per degree.
        var scale = 111195 * Math.Cos(50.1088 * Math.PI / 180);
        var area = shape.Area * scale * 111195;
        if (text.StartsWith("Kruh") || chosen == InputShapeType.Circle)
        {
            // For a 200 m radius, π·200² ≈ 125,660 m², so the area must lie between about 121,890
            // and 126,920 m²; a polygonal circle falls slightly below the true area.
            Assert.InRange(area, Math.PI * metres * metres * 0.97, Math.PI * metres * metres * 1.01);
        }
        else if (text.StartsWith("Linie") || chosen == InputShapeType.Line)
        {
            // a band along 0.01° of longitude, as wide as asked, ending at its end points
            Assert.InRange(area, 0.01 * scale * metres * 0.98, 0.01 * scale * metres * 1.02);
        }
        else
        {
            // Counts the lines that start with a digit, which are the coordinate lines. One is
            // added because a closed ring repeats its first point. The Square has four lines and
            // therefore five points.
            Assert.Equal(text.Split('\n').Count(i => char.IsDigit(i[0])) + 1, shape.NumPoints);
        }
    }

    [Fact]
    public async Task ALineThatIsNoCoordinateKeepsAddDisabled()
    {
        await using var context = new ClientContext(_server);
        var app = context.Open("/", "CZ HOP 150");

        var dialog = await OpenImportAsync(app, "Polygon\n50.1060N 14.2630E\nsomewhere near Prague");
        // A line that cannot be read sets this flag on the dialog's model.
        Assert.True(dialog.Instance.ParseCaaRouteModel.InputTextHasWrongCoordinates);
        Assert.True(AddButton(dialog).HasAttribute("disabled"));

        await TypeAsync(dialog, Square);
        // Retyping valid text clears the flag, but the button re-renders asynchronously, hence the
        // five-second wait.
        app.WaitForAssertion(() => Assert.False(AddButton(dialog).HasAttribute("disabled")), TimeSpan.FromSeconds(5));
    }

    [Theory]
    [InlineData(null, false, false, null, null, false)]
    [InlineData("Polygon\n50 14\nx", false, true, null, null, false)]
    [InlineData("Polygon\n50 14", false, false, null, null, true)]
    [InlineData("50 14", true, false, null, null, false)]
    [InlineData("50 14", true, false, InputShapeType.Polygon, null, true)]
    [InlineData("50 14", true, false, InputShapeType.Circle, null, false)]
    [InlineData("50 14", true, false, InputShapeType.Line, 0, false)]
    [InlineData("50 14", true, false, InputShapeType.Line, 30, true)]
    public void TheValidatorHoldsTheDialogsChecks(string text, bool noHeader, bool wrongLines, InputShapeType? type, int? size, bool valid)
    {
        // noHeader is set as InputTextParsingFailed and size as Altitude. The rows show what the
        // validator requires. No text fails. Wrong lines fail. Text without a header needs a type.
        // A circle needs a size, and a line with size 0 fails while 30 passes.
        var query = new ParseCaaRouteQuery { InputText = text, InputTextParsingFailed = noHeader, InputTextHasWrongCoordinates = wrongLines, InputShapeType = type, Altitude = size };

        Assert.Equal(valid, new ParseCaaRouteQueryValidator().Validate(query).IsValid);
    }
}
