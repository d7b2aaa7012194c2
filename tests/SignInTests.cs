/*
 * Tests registration and sign-in both through the rendered client pages and directly through the
 * server's identity endpoints. All but one test share the collection's server, and each uses its
 * own e-mail addresses. Page tests fill the form through SubmitAsync and read the outcome from
 * snackbars or the app bar. One test builds a second server with automatic confirmation off to
 * follow the confirmation link.
 */
using Bunit;
using DroneCharts.Application.Responses.Identity;
using DroneCharts.Client;
using DroneCharts.Shared.Wrapper;
using MudBlazor;
using System.Net;
using System.Net.Http.Json;

namespace DroneCharts.Tests;

[Collection("server")]
public class SignInTests
{
    private readonly ServerFixture _server;

    public SignInTests(ServerFixture server) => _server = server;

    /// <summary>Types into the form's text fields, in their order, and submits it.</summary>
    private static async Task SubmitAsync(IRenderedComponent<App> app, params string[] values)
    {
        // values fill the first fields in render order, so callers pass them as the form lays them
        // out: e-mail, password, then confirmation.
        var fields = app.FindComponents<MudTextField<string>>();
        for (var i = 0; i < values.Length; i++)
        {
            await fields[i].Find("input").ChangeAsync(new() { Value = values[i] });
        }
        await app.Find("form").SubmitAsync();
    }

    /// <summary>
    /// Snackbars appear after the server answers, so this waits up to five seconds for one
    /// containing the text.
    /// </summary>
    private static void AssertSnackbar(IRenderedComponent<App> app, string text) =>
        app.WaitForAssertion(() => Assert.Contains(app.FindComponents<MudSnackbarElement>(), i => i.Markup.Contains(text)), TimeSpan.FromSeconds(5));

    [Fact]
    public async Task RegisteringShowsSuccessAndTheSameEmailAgainIsRefused()
    {
        await using var context = new ClientContext(_server);
        var app = context.Open("/register", "Confirm password");

        await SubmitAsync(app, "pilot@example.com", "Secret1!", "Secret1!");
        AssertSnackbar(app, "Registration was successful");
        // Submitting the same e-mail a second time must be refused with a message naming it.
        await SubmitAsync(app, "pilot@example.com", "Secret1!", "Secret1!");
        AssertSnackbar(app, "E-mail pilot@example.com is already registered.");
    }

    [Fact]
    public async Task LoggingInShowsTheUserAndAWrongPasswordIsRefused()
    {
        // Registers the account straight through the API with role Admin; the response is not
        // checked.
        await _server.CreateClient().PostAsJsonAsync("api/identity/register", new { Email = "ops@example.com", Password = "Secret1!", ConfirmPassword = "Secret1!", Role = "Admin" });
        await using var context = new ClientContext(_server);
        var app = context.Open("/login", "Sign in");

        await SubmitAsync(app, "ops@example.com", "wrong");
        AssertSnackbar(app, "Invalid e-mail or password.");
        await SubmitAsync(app, "ops@example.com", "Secret1!");
        // Signing in succeeds once the app bar shows the e-mail.
        app.WaitForAssertion(() => Assert.Contains("ops@example.com", app.FindComponent<MudAppBar>().Markup));
        Assert.Contains("CZ HOP 150", app.Markup);
    }

    /// <summary>
    /// Each row must give a 400 status and exactly one message; Assert.Single fails on none or
    /// several.
    /// </summary>
    [Theory]
    [InlineData("", "Secret1!", "Secret1!", "E-mail is required.")]
    [InlineData("a@example.com", "", "", "Password is required.")]
    [InlineData("a@example.com", "Secret1!", "Secret2!", "Passwords do not match.")]
    public async Task TheServerRefusesAnIncompleteRegistration(string email, string password, string confirmation, string message)
    {
        var response = await _server.CreateClient().PostAsJsonAsync("api/identity/register", new { Email = email, Password = password, ConfirmPassword = confirmation });

        Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
        Assert.Equal(message, Assert.Single((await response.Content.ReadFromJsonAsync<Result<object>>()).Messages));
    }

    [Fact]
    public async Task WithoutAutomaticConfirmationTheLinkMustBeOpenedBeforeLogin()
    {
        // Uses a separate server with automatic confirmation off, disposed at the end of the test,
        // instead of the shared one.
        await using var server = new ServerFixture(autoConfirmEmail: false);
        await using var context = new ClientContext(server);
        var app = context.Open("/register", "Confirm password");
        await SubmitAsync(app, "new@example.com", "Secret1!", "Secret1!");
        AssertSnackbar(app, "requires email confirmation");

        var http = server.CreateClient();
        var register = await http.PostAsJsonAsync("api/identity/register", new { Email = "late@example.com", Password = "Secret1!", ConfirmPassword = "Secret1!" });
        // The registration result's Data holds the confirmation link.
        var link = (await register.Content.ReadFromJsonAsync<CommandResult>()).Data;
        var credentials = new { Email = "late@example.com", Password = "Secret1!" };
        var early = await http.PostAsJsonAsync("api/identity/token", credentials);
        Assert.Contains("not confirmed", (await early.Content.ReadFromJsonAsync<Result<TokenResponse>>()).Messages[0]);

        // Only the path and query are used, so the request goes to this server through the
        // client's base address; new Uri needs the link to be absolute.
        Assert.True((await http.GetAsync(new Uri(link).PathAndQuery)).IsSuccessStatusCode);
        var token = await (await http.PostAsJsonAsync("api/identity/token", credentials)).Content.ReadFromJsonAsync<Result<TokenResponse>>();
        Assert.True(token.Succeeded);
    }
}
