/*
 * Runs the catalog page and the catalog API against the server fixture that the constructor
 * receives. The UI tests render the client App on /catalog through a ClientContext. They click a
 * row or toolbar button, fill and submit the MudBlazor dialog that opens, then wait for the page
 * markup to change. The API test uses a plain HttpClient from the fixture for an upload, a product
 * image change and a refused brand. Test classes in the same xUnit collection never run in
 * parallel with each other.
 */
using Bunit;
using DroneCharts.Application.Requests.Identity;
using DroneCharts.Client;
using DroneCharts.Client.Pages.Catalog;
using DroneCharts.Domain.Entities.Catalog;
using DroneCharts.Shared.Wrapper;
using MudBlazor;
using System.Net;
using System.Net.Http.Json;

namespace DroneCharts.Tests;

[Collection("server")]
public class CatalogTests
{
    /// <summary>
    /// Fixed bytes for the upload. The test reads the stored file back and compares it with them
    /// byte for byte.
    /// </summary>
    private static readonly byte[] Png = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAAC0lEQVR4nGNgAAIAAAUAAXpeqz8AAAAASUVORK5CYII=");
    private readonly ServerFixture _server;

    public CatalogTests(ServerFixture server) => _server = server;

    /// <summary>Clicks the button in the catalog's row that shows <paramref name="text"/>; its handler waits for the dialog that it opens.</summary>
    private static void Click(IRenderedComponent<App> app, string text) =>
        _ = app.FindAll("tr, .mud-stack").First(i => i.TextContent.Contains(text)).QuerySelector("button").ClickAsync(new());

    [Fact]
    public async Task EditingAProductShowsItsDroneAndSavingStoresIt()
    {
        await using var context = new ClientContext(_server);
        var app = context.Open("/catalog", "Survey kit");

        Click(app, "Inspection kit");
        app.WaitForAssertion(() => Assert.Contains("Drone: Mavic 3 Enterprise (60:60:1F:A1:B2:C3)", app.Markup));
        var name = app.FindComponents<MudTextField<string>>().First(i => i.Instance.Label == "Name");
        await name.Find("input").ChangeAsync(new() { Value = "Inspection kit Pro" });
        await app.Find(".mud-dialog form").SubmitAsync();

        // Searched in the Catalog component's markup only. The five-second wait leaves time for
        // the save and the re-render.
        app.WaitForAssertion(() => Assert.Contains("Inspection kit Pro", app.FindComponent<Catalog>().Markup), TimeSpan.FromSeconds(5));
        // the drone's name is shown, not stored
        Assert.Contains("<td>60:60:1F:A1:B2:C3</td>", app.FindComponent<Catalog>().Markup.Replace("<td class=\"mud-table-cell\">", "<td>"));
    }

    [Fact]
    public async Task AProductWhoseDroneIsUnknownShowsItsAddress()
    {
        await using var context = new ClientContext(_server);
        var app = context.Open("/catalog", "Survey kit");

        // The Training kit's drone address matches no known drone, so only the address follows
        // "Drone:".
        Click(app, "Training kit");
        app.WaitForAssertion(() => Assert.Contains("Drone: 00:11:22:33:44:55", app.Markup));
    }

    [Fact]
    public async Task ABrandIsAddedAndOneWithoutANameIsRefused()
    {
        await using var context = new ClientContext(_server);
        var app = context.Open("/catalog", "Survey kit");

        _ = app.FindComponents<MudButton>().First(i => i.Markup.Contains("Add brand")).Find("button").ClickAsync(new());
        app.WaitForAssertion(() => Assert.Contains("Save", app.FindComponent<MudDialogProvider>().Markup));
        // The empty form must be refused with the snackbar message and must leave the dialog open.
        await app.Find(".mud-dialog form").SubmitAsync();
        app.WaitForAssertion(() => Assert.Contains(app.FindComponents<MudSnackbarElement>(), i => i.Markup.Contains("Name is required!")));
        Assert.NotEmpty(app.FindAll(".mud-dialog form"));

        await app.FindComponents<MudTextField<string>>().First(i => i.Instance.Label == "Name").Find("input").ChangeAsync(new() { Value = "Autel" });
        await app.Find(".mud-dialog form").SubmitAsync();
        app.WaitForAssertion(() => Assert.Contains("Autel", app.FindComponent<Catalog>().Markup));
        Assert.Empty(app.FindAll(".mud-dialog form"));
    }

    [Fact]
    public async Task TheServerStoresAnUploadAsAProductsImageAndRefusesABrandWithoutAName()
    {
        var http = _server.CreateClient();
        var upload = await http.PostAsJsonAsync("api/v1/uploads", new { DroneCMac = "AA:BB:CC", Data = Png, Extension = ".png" });
        var url = (await upload.Content.ReadFromJsonAsync<UploadResponse>()).Message;

        // The drone address becomes a folder, escaped for URLs, and the file gets a 32-digit
        // lowercase hex name plus the extension. For example, "AA:BB:CC" gives
        // uploads/AA%3ABB%3ACC/ followed by 32 hex digits and .png.
        Assert.Matches("^uploads/AA%3ABB%3ACC/[0-9a-f]{32}\\.png$", url);
        Assert.Equal(Png, await http.GetByteArrayAsync(url));
        await new ProductItemService(http).ChangeImageAsync("2", url);
        Assert.Equal(url, (await http.GetFromJsonAsync<ProductItemDto>("api/v1/products/2")).Image);

        // An empty name must give 400 Bad Request, with the validation message first in the
        // Result's Messages.
        var brand = await http.PostAsJsonAsync("api/v1/brands", new { Name = "" });
        Assert.Equal(HttpStatusCode.BadRequest, brand.StatusCode);
        Assert.Equal("Name is required!", (await brand.Content.ReadFromJsonAsync<Result<object>>()).Messages[0]);
    }
}
