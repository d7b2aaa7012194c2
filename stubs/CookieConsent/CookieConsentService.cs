// Stand-in for the BytexDigital.Blazor.Components.CookieConsent package (not served here): a small
// cookie preferences dialog whose choice the browser keeps in its local storage.
using Microsoft.JSInterop;
using MudBlazor;

namespace BytexDigital.Blazor.Components.CookieConsent
{
    public class CookieConsentService
    {
        internal const string StorageKey = "cookie-consent";

        private readonly IDialogService _dialogService;
        private readonly IJSRuntime _jsRuntime;

        public CookieConsentService(IDialogService dialogService, IJSRuntime jsRuntime)
        {
            _dialogService = dialogService;
            _jsRuntime = jsRuntime;
        }

        public async Task ShowPreferencesModalAsync()
        {
            var stored = await _jsRuntime.InvokeAsync<string>("localStorage.getItem", StorageKey);
            var parameters = new DialogParameters { { nameof(CookiePreferencesDialog.AnalyticsAllowed), stored == "all" } };
            var result = await (await _dialogService.ShowAsync<CookiePreferencesDialog>("Cookie preferences", parameters)).Result;
            if (!result.Canceled)
            {
                await _jsRuntime.InvokeVoidAsync("localStorage.setItem", StorageKey, (bool)result.Data ? "all" : "necessary");
            }
        }
    }
}
