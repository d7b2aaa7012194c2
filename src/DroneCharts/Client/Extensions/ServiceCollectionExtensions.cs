/*
 * Registers the client's services in one call, all of the app's own services as scoped. One
 * BlazorHeroStateProvider instance is exposed under three service types. This lets the
 * authentication manager, which notifies it after sign-in, and the framework's authorization
 * components share one state. The HttpClient is given the base address, and the managers' relative
 * endpoint paths resolve against it.
 */
using AdminDashboard.Wasm.Providers;
using Blazored.LocalStorage;
using BytexDigital.Blazor.Components.CookieConsent;
using DroneCharts.Application.Features.FlightScenario.Queries.CaaRoutes.ParseCaaRoute;
using DroneCharts.Client.Infrastructure.Authentication;
using DroneCharts.Client.Infrastructure.Managers.Catalog.Brand;
using DroneCharts.Client.Infrastructure.Managers.Identity.Account;
using DroneCharts.Client.Infrastructure.Managers.Identity.Authentication;
using DroneCharts.Client.Infrastructure.Managers.Identity.Users;
using DroneCharts.Client.Infrastructure.Managers.Interceptors;
using DroneCharts.Client.Infrastructure.Managers.Maps;
using DroneCharts.Client.Infrastructure.Managers.Preferences;
using DroneCharts.Client.Models;
using FluentValidation;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.Extensions.DependencyInjection;
using MudBlazor.Services;
using Toolbelt.Blazor.HotKeys2;

namespace DroneCharts.Client.Extensions
{
    public static class ServiceCollectionExtensions
    {
        /// <summary>Everything that the pages, dialogs and components inject, with HTTP calls going to <paramref name="baseAddress"/>.</summary>
        public static IServiceCollection AddClientServices(this IServiceCollection services, string baseAddress)
        {
            services.AddMudServices();
            // Local storage holds the authentication token that the state provider reads back.
            services.AddBlazoredLocalStorage();
            services.AddLocalization();
            services.AddAuthorizationCore();
            services.AddScoped(_ => new HttpClient { BaseAddress = new Uri(baseAddress) });

            services.AddScoped<BlazorHeroStateProvider>();
            // Resolving through the concrete type returns the same scoped instance, rather than a
            // second provider whose change notifications no component would hear.
            services.AddScoped<CustomAuthenticationStateProvider>(sp => sp.GetRequiredService<BlazorHeroStateProvider>());
            services.AddScoped<AuthenticationStateProvider>(sp => sp.GetRequiredService<BlazorHeroStateProvider>());

            services.AddScoped<IAccountManager, AccountManager>();
            services.AddScoped<IAuthenticationManager, AuthenticationManager>();
            services.AddScoped<IUserManager, UserManager>();
            services.AddScoped<IHttpInterceptorManager, HttpInterceptorManager>();
            services.AddScoped<ClientPreferenceManager>();
            services.AddScoped<IMapDataManager, MapDataManager>();
            services.AddScoped<IBrandManager, BrandManager>();

            services.AddScoped<ApplicationState>();
            services.AddScoped<NotifyService>();
            services.AddScoped<HttpConnector>();
            services.AddScoped<IProductItemService, ProductItemService>();
            services.AddScoped<IDroneItemService, DroneItemService>();
            // Registers each FluentValidation validator found in the assembly that holds
            // ParseCaaRouteQuery.
            services.AddValidatorsFromAssemblyContaining<ParseCaaRouteQuery>();

            services.AddScoped<HotKeys>();
            services.AddScoped<CookieConsentService>();
            services.AddScoped<IGeolocationService, GeolocationService>();
            return services;
        }
    }
}
