using AdminDashboard.Wasm.Providers;
using Blazored.LocalStorage;

namespace DroneCharts.Client.Infrastructure.Authentication
{
    /// <summary>The app's auth state provider, one instance registered under both of its names.</summary>
    public class BlazorHeroStateProvider : CustomAuthenticationStateProvider
    {
        public BlazorHeroStateProvider(ILocalStorageService localStorage) : base(localStorage)
        {
        }
    }
}
