/*
 * Renders one MudIcon that shows the custom logo with a 500 by 500 view box, a large size and an
 * inline style supplied by the parent. The component requires authorization, and its output
 * depends only on the Style parameter.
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
public class BlazorHeroLogo : ComponentBase
{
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
    /// Inline CSS for the icon element; the 100 by 100 pixel default applies when the parent passes
    /// no Style.
    /// </summary>
    [Parameter] public string Style { get; set; } = "width:100px; height:100px;";

    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder builder)
    {
        // The sequence numbers 0 to 4 are fixed literals so Blazor's diffing can match each frame
        // across re-renders; they must stay constant and unique within this method.
        builder.OpenComponent<MudIcon>(0);
        builder.AddComponentParameter(1, "Icon", CustomIcons.BlazorHero);
        builder.AddComponentParameter(2, "Size", Size.Large);
        // Sets the SVG coordinate space to 0–500 on both axes, so the path is scaled to whatever
        // width and height Style gives.
        builder.AddComponentParameter(3, "ViewBox", "0 0 500 500");
        builder.AddComponentParameter(4, "Style", Style);
        builder.CloseComponent();
    }
}
