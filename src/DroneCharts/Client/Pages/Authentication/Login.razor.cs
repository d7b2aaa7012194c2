/*
 * Code-behind state for the login form: the token request the inputs bind to, plus a password
 * field that toggles between hidden and shown text. Each toggle notifies the authentication state
 * provider.
 */
using Blazored.LocalStorage;
using AdminDashboard.Wasm.Providers;
using DroneCharts.Client.Infrastructure.Managers.Preferences;
using DroneCharts.Application.Requests.Identity;
using DroneCharts.Application.Responses.Identity;
using DroneCharts.Shared.Constants.Application;
using DroneCharts.Shared.Constants.Storage;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using MudBlazor;
using System;
using System.Net.Http.Json;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components.Web;

namespace DroneCharts.Client.Pages.Authentication
{
    public partial class Login
    {
        private readonly TokenRequest _tokenModel = new();
        private bool _passwordVisibility;
        /// <summary>
        /// Starts hidden; these three fields always change together in TogglePasswordVisibility so
        /// the icon matches the input type.
        /// </summary>
        private InputType _passwordInput = InputType.Password;
        private string _passwordInputIcon = Icons.Material.Filled.VisibilityOff;

        private async Task TogglePasswordVisibility()
        {
            if (_passwordVisibility)
            {
                _passwordVisibility = false;
                _passwordInputIcon = Icons.Material.Filled.VisibilityOff;
                _passwordInput = InputType.Password;
            }
            else
            {
                _passwordVisibility = true;
                _passwordInputIcon = Icons.Material.Filled.Visibility;
                _passwordInput = InputType.Text;
            }

            // Hard cast: if the registered provider is not a CustomAuthenticationStateProvider,
            // this throws InvalidCastException after the fields have already flipped.
            await ((CustomAuthenticationStateProvider)_authenticationStateProvider).StateChangedAsync();
        }
    }
}
