/*
 * Client side of sign-in, sharing the scoped state provider with the rest of the app so its change
 * notification reaches the page's components.
 */
using Blazored.LocalStorage;
using DroneCharts.Application.Requests.Identity;
using DroneCharts.Application.Responses.Identity;
using DroneCharts.Client.Infrastructure.Authentication;
using DroneCharts.Shared.Constants.Application;
using DroneCharts.Shared.Constants.Storage;
using DroneCharts.Shared.Wrapper;
using System.Net.Http.Json;

namespace DroneCharts.Client.Infrastructure.Managers.Identity.Authentication
{
    public interface IAuthenticationManager
    {
        Task<IResult<TokenResponse>> Login(TokenRequest model);
    }

    /// <summary>Signs in: asks the server for a token, keeps it and tells the auth state provider.</summary>
    public class AuthenticationManager : IAuthenticationManager
    {
        private readonly HttpClient _httpClient;
        private readonly ILocalStorageService _localStorage;
        private readonly BlazorHeroStateProvider _stateProvider;

        public AuthenticationManager(HttpClient httpClient, ILocalStorageService localStorage, BlazorHeroStateProvider stateProvider)
        {
            _httpClient = httpClient;
            _localStorage = localStorage;
            _stateProvider = stateProvider;
        }

        public async Task<IResult<TokenResponse>> Login(TokenRequest model)
        {
            var response = await _httpClient.PostAsJsonAsync(Globals.ClientEndPoints.Identity.Token, model);
            // The body is read as a Result whatever the status, so a server refusal, a 400
            // carrying a failed Result, returns to the caller as a failed result.
            var result = await response.Content.ReadFromJsonAsync<Result<TokenResponse>>();
            if (result.Succeeded)
            {
                // The token must be stored before StateChangedAsync, because the provider reads it
                // back from local storage rather than taking it as an argument.
                await _localStorage.SetItemAsync(StorageConstants.Local.AuthToken, result.Data.Token);
                await _stateProvider.StateChangedAsync();
            }
            return result;
        }
    }
}
