/*
 * Maps the server's HTTP routes for maps, identity and the catalog onto the stores and services
 * that do the work. Minimal APIs bind handler arguments from the route or query for simple types,
 * from the JSON body for complex types, and from dependency injection for services. Saves go
 * through Save, which validates before storing, and every refusal goes through Refuse, so the
 * client reads each failure as a Result with one message.
 */
using DroneCharts.Application.Features.FlightScenario.Queries.Collisions.GetCollisionsForAreaFlight;
using DroneCharts.Application.Features.FlightScenario.Queries.Collisions.GetCollisionsForLinearFlight;
using DroneCharts.Application.Features.FlightScenario.Queries.Dropzone.GetDropzoneForAreaFlight;
using DroneCharts.Application.Features.FlightScenario.Queries.Dropzone.GetDropzoneForLinearFlight;
using DroneCharts.Application.Features.Products.Commands.AddEdit;
using DroneCharts.Application.Models.Maps;
using DroneCharts.Application.Requests.Catalog;
using DroneCharts.Application.Requests.Identity;
using DroneCharts.Application.Responses.Identity;
using DroneCharts.Server.Catalog;
using DroneCharts.Server.Identity;
using DroneCharts.Server.Maps;
using FluentValidation;
using Microsoft.AspNetCore.Mvc;
using EndPoints = DroneCharts.Shared.Constants.Application.Globals.ClientEndPoints;
using Result = DroneCharts.Shared.Wrapper.Result<object>;

namespace DroneCharts.Server
{
    /// <summary>The api/... calls that the client makes; a refusal answers 400 with a failed Result and its message.</summary>
    public static class Endpoints
    {
        public static void MapMapEndpoints(this WebApplication app)
        {
            // The tile is turned into JSON text and served with the GeoJSON content type.
            app.MapGet(EndPoints.Maps.Xyz, (string name, int x, int y, int z, string param, MapDataService maps) =>
                Results.Content(maps.GetTile(name, x, y, z, param).ToJsonString(), "application/geo+json"));
            // Casting to object makes System.Text.Json write the properties of the value's runtime
            // type.
            app.MapPost(EndPoints.Maps.Elevation, (GpsPoint point, MapDataService maps) => Results.Json((object)maps.GetElevation(point)));
            app.MapPost(EndPoints.Maps.DropzoneLinear, (GetDropzoneForLinearFlightQuery query, MapDataService maps) => Results.Json((object)maps.GetDropzone(query)));
            app.MapPost(EndPoints.Maps.DropzoneArea, (GetDropzoneForAreaFlightQuery query, MapDataService maps) => Results.Json((object)maps.GetDropzone(query)));
            app.MapPost(EndPoints.Maps.CollisionsLinear, (GetCollisionsForLinearFlightQuery query, MapDataService maps) => Results.Json((object)maps.GetCollisions(query)));
            app.MapPost(EndPoints.Maps.CollisionsArea, (GetCollisionsForAreaFlightQuery query, MapDataService maps) => Results.Json((object)maps.GetCollisions(query)));
        }

        public static void MapIdentityEndpoints(this WebApplication app)
        {
            // GetValue<bool> reads false when the Registration:AutoConfirmEmail setting is absent.
            app.MapGet(EndPoints.Identity.GetRegistrationSettings, (IConfiguration configuration) =>
                new GetRegistrationSettingsResponse { AutoConfirmEmail = configuration.GetValue<bool>("Registration:AutoConfirmEmail") });

            app.MapPost(EndPoints.Identity.Register, (RegisterUserCommand request, UserStore users, IConfiguration configuration, HttpRequest http, ILogger<UserStore> logger) =>
            {
                var error = users.Register(request, configuration.GetValue<bool>("Registration:AutoConfirmEmail"), out var user);
                if (error != null)
                {
                    return Refuse(error);
                }
                // An account confirmed at registration needs no link, so the answer carries no
                // data.
                if (user.EmailConfirmed)
                {
                    return Results.Ok(new CommandResult());
                }
                // No mail server is run here: the confirmation link is written to the log instead of being sent.
                var link = $"{http.Scheme}://{http.Host}/{EndPoints.Identity.ConfirmEmail}?email={Uri.EscapeDataString(user.Email)}&code={user.ConfirmationCode}";
                logger.LogInformation("Confirmation link for {Email}: {Link}", user.Email, link);
                // The same link is returned as Data, so the client can follow it without reading
                // the log.
                return Results.Ok(new CommandResult { Data = link });
            });

            // The email and code come from the query string that the logged link carries.
            app.MapGet(EndPoints.Identity.ConfirmEmail, (string email, string code, UserStore users) =>
                users.ConfirmEmail(email, code) ? Results.Text("Your e-mail is confirmed. You can log in now.") : Refuse("The confirmation link is not valid."));

            app.MapPost(EndPoints.Identity.Token, (TokenRequest request, UserStore users) =>
            {
                var error = users.CreateToken(request, out var token);
                // Success wraps the token in a Result<TokenResponse>, the shape
                // AuthenticationManager reads before storing it.
                return error == null
                    ? Results.Json(DroneCharts.Shared.Wrapper.Result<TokenResponse>.Success(new TokenResponse { Token = token }))
                    : Refuse(error);
            });
        }

        public static void MapCatalogEndpoints(this WebApplication app)
        {
            app.MapGet(EndPoints.Products.Route, (CatalogStore catalog) => catalog.Products);
            // The {id:int} constraint means a non-numeric id does not match this route.
            app.MapGet(EndPoints.Products.Route + "/{id:int}", (int id, CatalogStore catalog) => catalog.GetProduct(id) is { } product ? Results.Ok(product) : Results.NotFound());
            app.MapPost(EndPoints.Products.Route, (AddEditProductItemCommand command, CatalogStore catalog) =>
                Save(new AddEditProductItemCommandValidator().Validate(command), () => catalog.SaveProduct(command)));
            // The image address arrives as a bare JSON string in the body, the form in which
            // ProductItemService posts it.
            app.MapPost(EndPoints.Products.Route + "/{id:int}/image", (int id, [FromBody] string image, CatalogStore catalog) =>
                catalog.ChangeImage(id, image) ? Results.Ok() : Results.NotFound());

            app.MapGet(EndPoints.Brands.Route, (CatalogStore catalog) => catalog.Brands);
            app.MapPost(EndPoints.Brands.Route, (AddEditBrandRequest request, CatalogStore catalog) =>
                Save(new AddEditBrandRequestValidator().Validate(request), () => catalog.SaveBrand(request)));

            app.MapGet(EndPoints.Drones.Route + "/{cMac}", (string cMac, CatalogStore catalog) => catalog.GetDrone(cMac) is { } drone ? Results.Ok(drone) : Results.NotFound());

            // An upload is stored under the web root in a folder named after its DroneCMac; its URL is the answer's message.
            app.MapPost(EndPoints.Uploads.Upload(), async (UploadRequest request, IWebHostEnvironment environment) =>
            {
                // Only the last path segment of DroneCMac names the folder: "a/b" gives "b".
                var folder = Path.GetFileName(request.DroneCMac ?? string.Empty);
                if (string.IsNullOrEmpty(folder) || request.Data == null)
                {
                    return Refuse("The upload has no folder or no data.");
                }
                // A new GUID names each file, and only the extension comes from the request:
                // ".png" gives ".png", but "png" gives none.
                var fileName = Guid.NewGuid().ToString("N") + Path.GetExtension(request.Extension ?? string.Empty);
                var directory = Path.Combine(environment.WebRootPath, "uploads", folder);
                // CreateDirectory does nothing when the folder exists, so the first upload for a
                // drone creates it.
                Directory.CreateDirectory(directory);
                await File.WriteAllBytesAsync(Path.Combine(directory, fileName), request.Data);
                return Results.Ok(new UploadResponse { Message = $"uploads/{Uri.EscapeDataString(folder)}/{fileName}" });
            });
        }

        /// <summary>
        /// Validation runs before the store is touched, and only the first error is reported; a
        /// null id from the store, meaning an edit of an unknown id, becomes a 404.
        /// </summary>
        private static IResult Save(FluentValidation.Results.ValidationResult validation, Func<int?> save)
        {
            if (!validation.IsValid)
            {
                return Refuse(validation.Errors[0].ErrorMessage);
            }
            return save() is { } id ? Results.Ok(id) : Results.NotFound();
        }

        /// <summary>
        /// Through the Result&lt;object&gt; alias, each refusal is a 400 whose body is a failed
        /// Result with this one message, which ErrorMessageAsync reads back on the client.
        /// </summary>
        private static IResult Refuse(string message) => Results.BadRequest(Result.Fail(message));
    }
}
