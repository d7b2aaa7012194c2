/*
 * Declares an authorized component whose render tree is empty, so placing it in markup produces no
 * output. Its injected properties are still set by the framework when an instance is created.
 */
using DroneCharts.Client.Infrastructure.Authentication;
using DroneCharts.Client.Infrastructure.Managers.Identity.Account;
using DroneCharts.Client.Infrastructure.Managers.Identity.Authentication;
using DroneCharts.Client.Infrastructure.Managers.Interceptors;
using DroneCharts.Client.Infrastructure.Managers.Identity.Users;
using DroneCharts.Client.Infrastructure.Managers.Preferences;
using DroneCharts.Shared.Constants.Role;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Configuration;
using Microsoft.JSInterop;
using MudBlazor;
using System.Net.Http;
using Blazored.LocalStorage;

namespace DroneCharts.Client.Shared.Components;

[Authorize]
public class ExtendedAttributes : ComponentBase
{
    /// <summary>
    /// Blazor fills every [Inject] property right after constructing the component; if any of these
    /// service types is not registered, creating the component throws even though nothing here
    /// reads them.
    /// </summary>
    [Inject] private IConfiguration _configuration { get; set; }
    [Inject] private IJSRuntime _jsRuntime { get; set; }
    [Inject] private ILocalStorageService _localStorage { get; set; }
    [Inject] private IUserManager _userManager { get; set; }
    [Inject] private ClientPreferenceManager _clientPreferenceManager { get; set; }
    [Inject] private IHttpInterceptorManager _interceptor { get; set; }
    [Inject] private HttpClient _httpClient { get; set; }
    [Inject] private IDialogService _dialogService { get; set; }
    [Inject] private ISnackbar _snackBar { get; set; }
    [Inject] private IAuthorizationService _authorizationService { get; set; }
    [Inject] private BlazorHeroStateProvider _stateProvider { get; set; }
    [Inject] private NavigationManager _navigationManager { get; set; }
    [Inject] private IAccountManager _accountManager { get; set; }
    [Inject] private IAuthenticationManager _authenticationManager { get; set; }

    /// <summary>
    /// Overriding with an empty body means no frames are emitted, so the component adds nothing to
    /// the page on any render.
    /// </summary>
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder builder)
    {
    }
}
