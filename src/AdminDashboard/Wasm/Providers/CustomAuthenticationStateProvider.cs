/*
 * Turns the token kept in browser local storage into the current user. Every request for the state
 * reads the token again, and a missing or blank token gives an anonymous identity. Code that
 * changes the stored token calls StateChangedAsync afterwards so that listening components receive
 * the new state.
 */
using Blazored.LocalStorage;
using DroneCharts.Shared.Constants.Storage;
using Microsoft.AspNetCore.Components.Authorization;
using System.Security.Claims;
using System.Text;
using System.Text.Json;

namespace AdminDashboard.Wasm.Providers
{
    /// <summary>Builds the signed-in user from the token kept in local storage.</summary>
    public class CustomAuthenticationStateProvider : AuthenticationStateProvider
    {
        private readonly ILocalStorageService _localStorage;

        public CustomAuthenticationStateProvider(ILocalStorageService localStorage)
        {
            _localStorage = localStorage;
        }

        public async Task StateChangedAsync()
        {
            // Reads the state once and hands it over as a finished task, so every listener gets
            // the same principal.
            var authState = Task.FromResult(await GetAuthenticationStateAsync());
            NotifyAuthenticationStateChanged(authState);
        }

        public override async Task<AuthenticationState> GetAuthenticationStateAsync()
        {
            var token = await _localStorage.GetItemAsync<string>(StorageConstants.Local.AuthToken);
            // Giving an authentication type marks the identity as authenticated, and "name" and
            // "role" are the claim types that Identity.Name and IsInRole look up.
            var identity = string.IsNullOrWhiteSpace(token)
                ? new ClaimsIdentity()
                : new ClaimsIdentity(GetClaimsFromJwt(token), "jwt", "name", "role");
            return new AuthenticationState(new ClaimsPrincipal(identity));
        }

        /// <summary>The claims of the token's payload; a claim holding an array gives one claim per item.</summary>
        private static IEnumerable<Claim> GetClaimsFromJwt(string jwt)
        {
            // The payload is the second dot-separated part, in base64url; swapping '-' and '_'
            // back gives the alphabet Convert.FromBase64String expects, and a token with no dot
            // throws here.
            var payload = jwt.Split('.')[1].Replace('-', '+').Replace('_', '/');
            // Pads to a multiple of four: a length of 10 gets (4 - 2) % 4 = 2 '=' signs, a length
            // of 12 gets (4 - 0) % 4 = 0.
            payload = payload.PadRight(payload.Length + (4 - payload.Length % 4) % 4, '=');
            using var document = JsonDocument.Parse(Encoding.UTF8.GetString(Convert.FromBase64String(payload)));
            foreach (var property in document.RootElement.EnumerateObject())
            {
                // For example, {"role":["Admin","User"]} yields two role claims, so IsInRole
                // matches either.
                if (property.Value.ValueKind == JsonValueKind.Array)
                {
                    foreach (var item in property.Value.EnumerateArray())
                    {
                        yield return new Claim(property.Name, item.ToString());
                    }
                }
                else
                {
                    yield return new Claim(property.Name, property.Value.ToString());
                }
            }
        }
    }
}
