/*
 * Shows a one-line label for a map feature inside a bordered box coloured from that feature's
 * layer style. OnInitializedAsync runs once before the first render and builds _styleString from
 * StyleOptions, hiding the box for certain "ctr-parsed" features. BuildRenderTree writes that
 * string into a div's style and puts GetDescription's text in a paragraph. Because the style is
 * built only once, later parameter changes do not restyle the box, while the description is
 * recomputed on every render. Feature properties are cast to JsonElement, so each key read without
 * a ContainsKey check must exist and hold the expected JSON kind, or the lookup or Get call
 * throws.
 */
using Microsoft.AspNetCore.Components;
using OpenLayers.Blazor.Internal;
using System.Text.Json.Nodes;
using OpenLayers.Blazor;
using System.Text.Json;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Linq;
using DroneCharts.Client.Infrastructure.Managers.Identity.Account;
using DroneCharts.Client.Infrastructure.Managers.Identity.Authentication;
using DroneCharts.Client.Infrastructure.Managers.Interceptors;
using DroneCharts.Client.Infrastructure.Managers.Identity.Users;
using DroneCharts.Client.Infrastructure.Managers.Preferences;
using DroneCharts.Shared.Constants.Role;
using DroneCharts.Client.Infrastructure.Authentication;
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.Configuration;
using Microsoft.JSInterop;
using MudBlazor;
using System.Net.Http;
using Blazored.LocalStorage;
using DroneCharts.Application.Extensions;
using DroneCharts.Domain.Enums;

namespace DroneCharts.Client.Shared.Components;

[Authorize]
public class FeatureIdentification : ComponentBase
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
    /// Must be non-null, and Feature.Properties must contain "layer"; both OnInitializedAsync and
    /// GetDescription read it unconditionally.
    /// </summary>
    [Parameter] public FeatureLayerPair Pair { get; set; }

    /// <summary>
    /// Stroke must be non-null because its colour is read directly; Fill may be null.
    /// </summary>
    [Parameter] public StyleOptions StyleOptions { get; set; }

    private string _styleString;

    /// <summary>
    /// Filled only in OnInitializedAsync, which runs once per instance, so Dictionary.Add never
    /// meets a duplicate key here.
    /// </summary>
    private Dictionary<string, string> _styles = new();

    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "style", _styleString);
        builder.OpenElement(2, "p");
        // Called on every render, so the label follows the current Pair even though the style does
        // not.
        builder.AddContent(3, GetDescription(Pair));
        builder.CloseElement();
        builder.CloseElement();
    }

    protected override async Task OnInitializedAsync()
    {
        // For a "ctr-parsed" feature with fid missing and fid_1 equal to 1, fid1 == 1 is true and
        // the box is hidden.
        if (((JsonElement)Pair.Feature.Properties["layer"]).GetString() == "ctr-parsed")
        {
            var fid = Pair.Feature.Properties.ContainsKey("fid")
                ? (int?)((JsonElement)Pair.Feature.Properties["fid"]).GetInt32()
                : null;

            var fid1 = Pair.Feature.Properties.ContainsKey("fid_1")
                ? (int?)((JsonElement)Pair.Feature.Properties["fid_1"]).GetInt32()
                : null;

            // Lifted int? comparison: a missing id gives null, and null == 1 is false, so a
            // feature with neither key stays visible.
            if (fid == 1 || fid1 == 1)
            {
                _styles.Add("display", "none");
            }
        }

        _styles.Add("margin-bottom", "10px");
        _styles.Add("width", "100%");
        _styles.Add("height", "50px");
        _styles.Add("text-align", "center");
        // For a stroke colour of "#ff0000" this yields the entry "border: 2px solid #ff0000".
        _styles.Add("border", $"2px solid {StyleOptions.Stroke.Color}");
        _styles.Add("border-radius", "5px");
        // A missing fill or fill colour gives "background: ;", which browsers ignore as an invalid declaration.
        _styles.Add("background", StyleOptions.Fill?.Color ?? "");

        // Each entry becomes "key: value;" and entries are joined by a space, giving for example
        // "margin-bottom: 10px; width: 100%; ...".
        _styleString = string.Join(" ", _styles.Select(i => $"{i.Key}: {i.Value};"));
    }

    /// <summary>
    /// Chooses the label format from the "layer" property, reading a different property per known
    /// layer. The Czech "max výška" means maximum height.
    /// </summary>
    private string GetDescription(FeatureLayerPair featureLayerPair)
    {
        var layerName = ((JsonElement)featureLayerPair.Feature.Properties["layer"]).GetString();

        if (layerName == "cz-asp-500")
        {
            // The integer is cast straight to the enum, so a value with no matching member still
            // casts, and its display name comes from the GetDisplayName extension.
            var typ = (OAAirspaceType)((JsonElement)featureLayerPair.Feature.Properties["typ"]).GetInt32();
            
            return $"{((JsonElement)featureLayerPair.Feature.Properties["name"]).GetString()} ({typ.GetDisplayName()})";
        } else if (layerName == "ctr-parsed")
        {
            // With grid_r = 120, the result is "CTR grid - max výška 120 m".
            var max_alt = ((JsonElement)featureLayerPair.Feature.Properties["grid_r"]).GetInt32();

            return $"CTR grid - max výška {max_alt} m";
        }
        else if (layerName == "atz-parsed")
        {
            var max_alt = ((JsonElement)featureLayerPair.Feature.Properties["max_alt_m"]).GetInt32();

            return $"ATZ grid - max výška {max_alt} m";
        }
        else if (layerName == "lkaa-ndz")
        {
            var name = ((JsonElement)featureLayerPair.Feature.Properties["name"]).GetString();

            return $"NDZ: {name}";
        }
        else
        {
            // Fallback for any other layer: fid is preferred over fid_1. Layer "x" with fid 7
            // gives "x (#7)"; with neither key the label is just the layer name.
            var id = featureLayerPair.Feature.Properties.ContainsKey("fid")
                ? (int?)((JsonElement)featureLayerPair.Feature.Properties["fid"]).GetInt32()
                : null;

            var id2 = featureLayerPair.Feature.Properties.ContainsKey("fid_1")
                ? (int?)((JsonElement)featureLayerPair.Feature.Properties["fid_1"]).GetInt32()
                : null;

            if (id is not null) return $"{layerName} (#{id})";
            if (id2 is not null) return $"{layerName} (#{id2})";

            // GetString returns null for a JSON null value; ?? turns that into an empty label.
            return layerName ?? "";
        }
    }
}
