/*
 * Drives the main map page. On first render it fills an OpenLayers map with hidden raster and
 * vector tile layers, a homepoint marker, an info marker and Ctrl+Shift hot keys, and the rest of
 * the page works through that map. The homepoint comes from browser geolocation or a map click,
 * gets an elevation from the browser or from MapDataManager, and is written into the tile URLs of
 * the altitude-dependent layers. A drawn or imported flight shape is sent to MapDataManager for a
 * dropzone and for collisions; the results are drawn on the dropzone and intersection layers and
 * kept for a details dialog. Vector tiles are styled per feature by GetShapeStyle, and the layer
 * toggles, the set-location mode and the identification panel all act on the shared _map, which
 * exists only after the first render.
 */
using Blazored.LocalStorage;
using BytexDigital.Blazor.Components.CookieConsent;

using DroneCharts.Application.Enums;
using DroneCharts.Application.Extensions;
using DroneCharts.Application.Features.FlightScenario.Queries.Abstraction;
using DroneCharts.Application.Features.FlightScenario.Queries.CaaRoutes.ParseCaaRoute;
using DroneCharts.Application.Features.FlightScenario.Queries.Collisions.GetCollisionsForAreaFlight;
using DroneCharts.Application.Features.FlightScenario.Queries.Collisions.GetCollisionsForLinearFlight;
using DroneCharts.Application.Features.FlightScenario.Queries.Dropzone.GetDropzoneForAreaFlight;
using DroneCharts.Application.Features.FlightScenario.Queries.Dropzone.GetDropzoneForLinearFlight;
using DroneCharts.Application.Features.Maps.Queries.GetElevationForPoint;
using DroneCharts.Application.Models.Maps;
using DroneCharts.Client.Extensions;
using DroneCharts.Client.Infrastructure.Authentication;
using DroneCharts.Client.Infrastructure.Extensions;
using DroneCharts.Client.Infrastructure.Managers.Identity.Account;
using DroneCharts.Client.Infrastructure.Managers.Identity.Authentication;
using DroneCharts.Client.Infrastructure.Managers.Identity.Users;
using DroneCharts.Client.Infrastructure.Managers.Interceptors;
using DroneCharts.Client.Infrastructure.Managers.Maps;
using DroneCharts.Client.Infrastructure.Managers.Preferences;
using DroneCharts.Client.Models;
using DroneCharts.Client.Shared.Components;

using DroneCharts.Domain.Enums;
using DroneCharts.Shared.Wrapper;

using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;

using MudBlazor;

using OpenLayers.Blazor;
using OpenLayers.Blazor.Events;
using OpenLayers.Blazor.Internal;

using System.Globalization;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.RegularExpressions;

using Toolbelt.Blazor.HotKeys2;

namespace DroneCharts.Client.Pages.Content;

[Authorize]
[AllowAnonymous]
[Route("/home")]
[Route("/")]
public partial class Home : IAsyncDisposable
{
    #region [  Private properties  ]

    /// <summary>
    /// Matches one line holding two numbers separated by spaces or commas. Each number may have a
    /// sign or hemisphere letter before or after it and may use a point or a comma as its decimal
    /// mark. Groups 1 to 3 are the prefix, number and suffix of the first value, and groups 4 to 6
    /// are those of the second; ParseCoordinate reads them.
    /// </summary>
    private Regex _coordRegex = new Regex(@"^([\+\-NEWSnews])?[ ]?([\d]*[,.]?[\d]+)[ ]?([\+\-NEWSnews])?[ ,]+([\+\-NEWSnews])?[ ]?([\d]*[,.]?[\d]+)[ ]?([\+\-NEWSnews])?$");
    #endregion [  Private properties  ]

    #region [  Injected dependencies  ]

    [Inject] private IStringLocalizer<Home> _localizer { get; set; }
    [Inject] private IConfiguration _configuration { get; set; }
    [Inject] private IJSRuntime _jsRuntime { get; set; }
    [Inject] private ILocalStorageService _localStorage { get; set; }
    [Inject] private IUserManager _userManager { get; set; }
    [Inject] private ClientPreferenceManager _clientPreferenceManager { get; set; }
    [Inject] private IHttpInterceptorManager _interceptor { get; set; }
    [Inject] private HttpClient _httpClient { get; set; }
    [Inject] private IDialogService _dialogService { get; set; }
    [Inject] private ISnackbar _snackBar { get; set; }
    [Inject] private IGeolocationService GeolocationService { get; set; }
    [Inject] private IAuthorizationService _authorizationService { get; set; }
    [Inject] private BlazorHeroStateProvider _stateProvider { get; set; }
    [Inject] private NavigationManager _navigationManager { get; set; }
    [Inject] private IAccountManager _accountManager { get; set; }
    [Inject] private IAuthenticationManager _authenticationManager { get; set; }
    [Inject] private IMapDataManager MapDataManager { get; set; }
    [Inject] private CookieConsentService CookieConsentService { get; set; }
    #endregion [  Injected dependencies  ]

    #region [  Cascading parameters  ]

    /// <summary>
    /// Drawer state shared through the layout; ToggleMenu flips its GeoZonesOpened and
    /// FlightPlanningOpened flags.
    /// </summary>
    [CascadingParameter] private LayoutSettings LayoutSettings { get; set; }
    #endregion [  Cascading parameters  ]

    #region [  Private members  ]

    /// <summary>
    /// Coordinates here are built as longitude then latitude, the same order the geolocation
    /// callbacks use. This is the starting view until geolocation answers.
    /// </summary>
    private OpenLayers.Blazor.Coordinate _center { get; set; } = new OpenLayers.Blazor.Coordinate(14.2665, 50.1088);
    private double _zoom { get; set; } = 14;
    private bool Open { get; set; } = true;
    private ShapeType _shapeType = ShapeType.LineString;
    private bool _snap = true;
    [Inject] private HttpClient HttpClient { get; set; }
    /// <summary>
    /// Replaced by an image marker on first render; until then it is an empty Marker, so early
    /// reads of its Coordinate don't meet null.
    /// </summary>
    private Marker _locationMarker { get; set; } = new();
    private Marker _infoMarker { get; set; } = new();
    [Inject] private HotKeys HotKeys { get; set; }
    /// <summary>
    /// Created on first render and disposed in DisposeAsync; it stays null if the page is disposed
    /// before that.
    /// </summary>
    private HotKeysContext _hotKeysContext;
    /// <summary>
    /// Set by the component reference in the markup and null until the first render, which is why
    /// all map setup happens in OnAfterRenderAsync.
    /// </summary>
    private Map _map;
    private bool _setLocationModeEnabled;
    private bool _displayOptionsExpanded;
    private bool _routeOptionsExpanded;
    private bool _identificationPanelExpanded;
    private bool _enabledraw;
    private bool _enableedit;
    private bool _freehand;
    /// <summary>
    /// Holds the shapes the user draws, because it becomes the map's ShapesLayer, and also the
    /// routes that ImportRoute adds.
    /// </summary>
    private Layer _flightLayer;
    /// <summary>
    /// Holds the dropzone shapes that OnShapeAdded adds, with ids derived from the id of the flight
    /// shape.
    /// </summary>
    private Layer _dropzoneLayer;
    /// <summary>
    /// Holds the collision geometries that CreateCollisionsForKey adds, each tagged with its source
    /// layer.
    /// </summary>
    private Layer _intersectionsLayer;
    private Layer _selectionLayer;
    private Layer _Layer;
    private MudExpansionPanel _collisionsExpansionPanel;
    /// <summary>
    /// Collision geometries keyed by layer id, from the latest successful collisions query.
    /// ShowCollisionsModal passes it to its dialog, and ClearDrawings leaves it as it is.
    /// </summary>
    private Dictionary<string, List<ChartsGeometry>> _collisionData;
    /// <summary>
    /// Homepoint elevation, from the browser or the DEM lookup, and the third part of the dynamic
    /// layer parameter. It is null after a geolocation error or when the homepoint is removed.
    /// </summary>
    private double? _altitude { get; set; }
    private Shape _selectedShape { get; set; }
    /// <summary>
    /// Layers whose tile URL receives the homepoint as the param query value in
    /// SetDynamicLayersParameters; at present this is only the ATZ grid.
    /// </summary>
    private string[] _altitudeDynamicLayers = ["cz-atz-grid"];
    /// <summary>
    /// Snapshot of XYZ layer visibility, taken when the set-location mode starts and read back when
    /// it ends.
    /// </summary>
    private Dictionary<string, bool> _layerVisibility = new();
    /// <summary>
    /// Features found under the last long click and shown in the identification panel; cleared when
    /// the panel closes or the menu toggles.
    /// </summary>
    private List<FeatureLayerPair> _featureLayerPairs = [];
    /// <summary>
    /// Layer ids switched together by ToggleGroundLayers. The CTR and ATZ grids are also in
    /// _airLayers, so either toggle changes them.
    /// </summary>
    private string[] _geoZoneLayers = ["hop-cz", "lkaa-ndz", "op-power-cz", "op-railways-cz", "op-highways-m-cz", "op-highways-n-cz", "op-nature-simplified", "op-water-cz", "cz-ctr-grid", "cz-atz-grid"];
    /// <summary>
    /// Layer ids switched together by ToggleAirLayers.
    /// </summary>
    private string[] _airLayers = ["cz-asp-500", "cz-helipad-slz", "cz-ctr-grid", "cz-atz-grid"];


    private string[] _groundRiskLayers = ["cz-grc-25r", "cz-grc-25"];
    private string[] _airRiskLayers = ["cz-arc-500r", "cz-arc-500"];
    private string[] _utilityLayers = ["cz-dem-hillshade", "adsb-density", "cz-aepr-log10"];
    #endregion [  Private members  ]

    #region [  Charts properties  ]

    /// <summary>
    /// Altitude reference sent, together with FlightAltitude, in the dropzone and collision
    /// queries.
    /// </summary>
    private AltitudeMode _altitudeMode { get; set; } = AltitudeMode.Agl;
    /// <summary>
    /// Red outline and translucent yellow fill, used by the Test polygon.
    /// </summary>
    private StyleOptions _styleOptions = new()
    {
        Stroke = new StyleOptions.StrokeOptions
        {
            Color = "#dd1111",
            Width = 2
        },
        Fill = new StyleOptions.FillOptions
        {
            Color = "#f3db0060"
        }
    };

    /// <summary>Gets or sets the flight altitude.</summary>
    public int FlightAltitude { get; set; } = 30;
    #endregion [  Charts properties  ]

    #region [  Lifecycle hooks  ]

    /// <summary>
    /// Starts geolocation before the first render. The answer arrives later through a callback, and
    /// at that point only the map centre moves; no marker is placed.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        // LoadDataAsync awaits nothing, so this returns at once and base initialisation follows
        // immediately.
        await LoadDataAsync();
        await base.OnInitializedAsync();
    }

    /// <summary>
    /// Only asks the browser for a position; the result centres the map through
    /// SuccessGeolocationCallback.
    /// </summary>
    private async Task LoadDataAsync()
    {
        GeolocationService.GetCurrentPosition(SuccessGeolocationCallback, ErrorGeolocationCallback);
    }

    /// <summary>
    /// Like LoadDataAsync, but answers through SuccessGeolocationCallbackWithMarker, which also
    /// places the homepoint and fetches its elevation.
    /// </summary>
    private async Task SetCurrentLocationAsHomepointAsync()
    {
        GeolocationService.GetCurrentPosition(SuccessGeolocationCallbackWithMarker, ErrorGeolocationCallback);
    }

    /// <summary>
    /// A null position takes the reset branch of SuccessGeolocationCallbackWithMarker: the marker
    /// goes back to an empty coordinate, the altitude is cleared and the dynamic layers get empty
    /// parameters.
    /// </summary>
    private async Task RemoveHomepointAsync()
    {
        SuccessGeolocationCallbackWithMarker(null);
    }

    /// <summary>
    /// Builds the map contents once, on the first render, because _map and the layer references
    /// exist only from then on.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender)
        {
            // XYZ layers fetch their tiles from the app's own API below this base URI.
            var baseUri = _navigationManager.BaseUri;
            // Homepoint marker drawn from an image scaled to a tenth; its coordinate stays empty
            // until a position is set.
            _locationMarker = new Marker(new OpenLayers.Blazor.Coordinate(), "media/homepoint.png", 355, 470, 178, 470)
            {
                Scale = 0.1
            };
            // Info marker that OnMapLongClicked moves to the long-clicked point and
            // CloseIdentification resets.
            _infoMarker = new Marker(new OpenLayers.Blazor.Coordinate(), "media/info_marker.png", 86, 113, 43, 113)
            {
                Scale = 0.3
            };

            // Four Ctrl+Shift shortcuts: G opens cookie preferences, M cycles the drawers, C
            // recentres on the current position and L starts the set-location mode. None of them
            // fire while focus is in a text area or input.
            _hotKeysContext = HotKeys.CreateContext()
                .Add(ModCode.Ctrl | ModCode.Shift, Code.G, ShowCookieConsent, new HotKeyOptions { Description = "Show cookie consent", Exclude = Exclude.TextArea | Exclude.InputText | Exclude.InputNonText })
                .Add(ModCode.Ctrl | ModCode.Shift, Code.M, ToggleMenu, new HotKeyOptions { Description = "Toggle menu", Exclude = Exclude.TextArea | Exclude.InputText | Exclude.InputNonText })
                .Add(ModCode.Ctrl | ModCode.Shift, Code.C, SetCurrentLocationAsync, new HotKeyOptions { Description = "Update location to current", Exclude = Exclude.TextArea | Exclude.InputText | Exclude.InputNonText })
                .Add(ModCode.Ctrl | ModCode.Shift, Code.L, SetUpdateLocationModeAsync, new HotKeyOptions { Description = "Update location", Exclude = Exclude.TextArea | Exclude.InputText | Exclude.InputNonText });

            // Both markers are added before any location is known; later code moves them with
            // UpdateShape rather than adding them again.
            _map.MarkersList.Add(_locationMarker);
            _map.MarkersList.Add(_infoMarker);

            // Shapes the user draws land in _flightLayer.
            _map.ShapesLayer = _flightLayer;

            // WMS layers like this one arrive as ready-made PNG tiles, while the XYZ layers carry
            // features styled in the browser by GetShapeStyle. Every layer added here starts
            // hidden and raises no shape events.
            _map.LayersList.Add(new Layer()
            {
                Id = "cz-arc-500r",
                Title = "CZ ARC (500 ft) rast",
                SourceType = SourceType.TileWms,
                Url = "https://gis.maps.example/geoserver/dronecharts/wms",
                Layers = "dronecharts:cz_arc_500",
                Format = "image/png",
                Opacity = 0.4,
                Visibility = false,
                RaiseShapeEvents = false
            });

            // The doubled braces leave literal {x}, {y} and {z} placeholders, so the URL ends in
            // ?x={x}&y={y}&z={z} and the map fills those in for each tile.
            _map.LayersList.Add(new Layer()
            {
                StyleCallback = GetShapeStyle,
                Id = "cz-arc-500",
                Title = "CZ ARC (500 ft)",
                SourceType = SourceType.XYZ,
                Opacity = 0.5,
                Url = $"{baseUri}api/v1/xyz/cz-arc-500/?x={{x}}&y={{y}}&z={{z}}",
                Visibility = false,
                RaiseShapeEvents = false
            });

            _map.LayersList.Add(new Layer()
            {
                Id = "adsb-density",
                Title = "Hustota provozu (ADSB)",
                SourceType = SourceType.TileWms,
                
                Url = "https://gis.maps.example/geoserver/dronecharts/wms",
                Layers = "dronecharts:cz-adsb-density",
                Format = "image/png",
                Opacity = 0.6,
                Visibility = false,
                RaiseShapeEvents = false
            });

            _map.LayersList.Add(new Layer()
            {
                Id = "cz-aepr-log10",
                Title = "Hustota provozu (ADSB) 2.0",
                SourceType = SourceType.TileWms,

                Url = "https://gis.maps.example/geoserver/dronecharts/wms",
                Layers = "dronecharts:cz_aepr_log10",
                Format = "image/png",
                Opacity = 0.6,
                Visibility = false,
                RaiseShapeEvents = false
            });

            // Its features carry a grid_r value that GetShapeStyle turns into a fill colour and,
            // when zoomed in far enough, a label.
            _map.LayersList.Add(new Layer()
            {
                StyleCallback = GetShapeStyle,
                Id = "cz-ctr-grid",
                Title = "CZ CTR grid (max alt)",
                SourceType = SourceType.XYZ,
                Opacity = 0.5,
                Url = $"{baseUri}api/v1/xyz/ctr-parsed/?x={{x}}&y={{y}}&z={{z}}",
                Visibility = false,
                RaiseShapeEvents = false
            });

            // Listed in _altitudeDynamicLayers, so SetDynamicLayersParameters later adds the
            // homepoint to this URL as the param query value.
            _map.LayersList.Add(new Layer()
            {
                StyleCallback = GetShapeStyle,
                Id = "cz-atz-grid",
                Title = "CZ ATZ grid (max alt)",
                SourceType = SourceType.XYZ,
                Opacity = 0.5,
                Url = $"{baseUri}api/v1/xyz/atz-parsed/?x={{x}}&y={{y}}&z={{z}}",
                Visibility = false,
                RaiseShapeEvents = false
            });

            _map.LayersList.Add(new Layer()
            {
                StyleCallback = GetShapeStyle,
                Id = "cz-asp-500",
                Title = "CZ ASP (500 ft)",
                SourceType = SourceType.XYZ,
                Opacity = 0.5,
                Url = $"{baseUri}api/v1/xyz/cz-asp-500/?x={{x}}&y={{y}}&z={{z}}",
                Visibility = false,
                RaiseShapeEvents = false
            });

            _map.LayersList.Add(new Layer()
            {
                StyleCallback = GetShapeStyle,
                Id = "cz-helipad-slz",
                Title = "CZ helipad & SLZ",
                SourceType = SourceType.XYZ,
                Opacity = 0.5,
                Url = $"{baseUri}api/v1/xyz/cz-helipad-slz/?x={{x}}&y={{y}}&z={{z}}",
                Visibility = false,
                RaiseShapeEvents = false
            });

            // The raster and vector forms of a dataset are separate layers, here cz-grc-25r and
            // next cz-grc-25, and each can be shown on its own.
            _map.LayersList.Add(new Layer()
            {
                Id = "cz-grc-25r",
                Title = "CZ GRC (SORA 2.5) rast",
                SourceType = SourceType.TileWms,
                Url = "https://gis.maps.example/geoserver/dronecharts/wms",
                Layers = "dronecharts:cz_grc_25_v3",
                Format = "image/png",
                Opacity = 0.6,
                Visibility = false, 
                RaiseShapeEvents = false
            });

            _map.LayersList.Add(new Layer()
            {
                StyleCallback = GetShapeStyle,
                Id = "cz-grc-25",
                Title = "CZ GRC (SORA 2.5)",
                SourceType = SourceType.XYZ,
                Opacity = 0.5,
                Url = $"{baseUri}api/v1/xyz/cz-grc-25/?x={{x}}&y={{y}}&z={{z}}",
                Visibility = false,
                RaiseShapeEvents = false
            });

            // Styled with a red fill and an NDZ label at every zoom.
            _map.LayersList.Add(new Layer()
            {
                StyleCallback = GetShapeStyle,
                Id = "lkaa-ndz",
                Title = "CZ No-drone zóny",
                SourceType = SourceType.XYZ,
                Opacity = 0.5,
                Url = $"{baseUri}api/v1/xyz/lkaa-ndz/?x={{x}}&y={{y}}&z={{z}}",
                Visibility = false,
                RaiseShapeEvents = false
            });

            _map.LayersList.Add(new Layer()
            {
                StyleCallback = GetShapeStyle,
                Id = "hop-cz",
                Title = "CZ HOP 150",
                SourceType = SourceType.XYZ,
                Opacity = 0.5,
                Url = $"{baseUri}api/v1/xyz/hop-cz/?x={{x}}&y={{y}}&z={{z}}",
                Visibility = false,
                RaiseShapeEvents = false
            });

            _map.LayersList.Add(new Layer()
            {
                StyleCallback = GetShapeStyle,
                Id = "op-power-cz",
                Title = "CZ OP elektrické vedení",
                SourceType = SourceType.XYZ,
                Opacity = 0.5,
                Url = $"{baseUri}api/v1/xyz/op-power-cz/?x={{x}}&y={{y}}&z={{z}}",
                Visibility = false,
                RaiseShapeEvents = false
            });

            _map.LayersList.Add(new Layer()
            {
                StyleCallback = GetShapeStyle,
                Id = "op-railways-cz",
                Title = "CZ OP železnice",
                SourceType = SourceType.XYZ,
                Opacity = 0.5,
                Url = $"{baseUri}api/v1/xyz/op-railways-cz/?x={{x}}&y={{y}}&z={{z}}",
                Visibility = false,
                RaiseShapeEvents = false
            });

            _map.LayersList.Add(new Layer()
            {
                StyleCallback = GetShapeStyle,
                Id = "op-highways-m-cz",
                Title = "CZ OP dálnic, SMV, I. tř.",
                SourceType = SourceType.XYZ,
                Opacity = 0.5,
                Url = $"{baseUri}api/v1/xyz/op-highways-m-cz/?x={{x}}&y={{y}}&z={{z}}",
                Visibility = false,
                RaiseShapeEvents = false
            });

            _map.LayersList.Add(new Layer()
            {
                StyleCallback = GetShapeStyle,
                Id = "op-highways-n-cz",
                Title = "CZ OP silnic (II. a III. tř)",
                SourceType = SourceType.XYZ,
                Opacity = 0.5,
                Url = $"{baseUri}api/v1/xyz/op-highways-n-cz/?x={{x}}&y={{y}}&z={{z}}",
                Visibility = false,
                RaiseShapeEvents = false
            });

            // Its fill depends on the ochrana property, as set in GetShapeStyle.
            _map.LayersList.Add(new Layer()
            {
                StyleCallback = GetShapeStyle,
                Id = "op-nature-simplified",
                Title = "Oblasti ochrany přírody (zjednodušeno)",
                SourceType = SourceType.XYZ,
                Opacity = 0.5,
                Url = $"{baseUri}api/v1/xyz/op-nature-simplified/?x={{x}}&y={{y}}&z={{z}}",
                Visibility = false,
                RaiseShapeEvents = false
            });

            _map.LayersList.Add(new Layer()
            {
                StyleCallback = GetShapeStyle,
                Id = "op-water-cz",
                Title = "Ochrana vodních zdrojů",
                SourceType = SourceType.XYZ,
                Opacity = 0.5,
                Url = $"{baseUri}api/v1/xyz/op-water-cz/?x={{x}}&y={{y}}&z={{z}}",
                Visibility = false,
                RaiseShapeEvents = false
            });

            // Terrain hillshade tiles from an external WMS image service, shown at reduced
            // opacity.
            _map.LayersList.Add(new Layer()
            {
                Id = "cz-dem-hillshade",
                Title = "Terén (hillshade)",
                SourceType = SourceType.TileWms,
                Url = "https://ags.cuzk.cz/arcgis2/services/dmr5g/ImageServer/WMSServer",
                Layers = "dmr5g:GrayscaleHillshade",
                Format = "image/png",
                Opacity = 0.4,
                Visibility = false,
                RaiseShapeEvents = false
            });

            // the drawers list the layers just added
            StateHasChanged();
        }

        await base.OnAfterRenderAsync(firstRender);
    }

    #endregion [  Lifecycle hooks  ]

    /// <summary>
    /// Empties the map's shape list and the dropzone and intersection layers. _collisionData keeps
    /// the last results, so the details dialog still shows them.
    /// </summary>
    public async Task ClearDrawings()
    {
        _map.ShapesList.Clear();
        _dropzoneLayer.ShapesList.Clear();
        _intersectionsLayer.ShapesList.Clear();
    }

    #region [  Part : Auto-query airspaces  ]

    /// <summary>
    /// Stores the new altitude and reapplies it, together with the current homepoint coordinate, to
    /// the dynamic layers.
    /// </summary>
    private async Task AltitudeChanged(double? altitude)
    {
        _altitude = altitude;
        await SetDynamicLayersParameters(_locationMarker.Coordinate.Latitude, _locationMarker.Coordinate.Longitude, altitude);
    }

    /// <summary>
    /// Builds the parameter as latitude;longitude;altitude, for example 50.1;14.2;312. Null values
    /// become empty parts, so a cleared homepoint gives ;;.
    /// </summary>
    private async Task SetDynamicLayersParameters(double? latitude, double? longitude, double? altitude)
    {
        var paramValue = $"{latitude};{longitude};{altitude}";
        // Only layers listed in _altitudeDynamicLayers that have a URL are touched; every other
        // layer keeps its URL.
        foreach (var layer in _map.LayersList)
        {
            if (_altitudeDynamicLayers.Contains(layer.Id) && !String.IsNullOrEmpty(layer.Url))
            {
                // The param value is written into the layer's existing URL through SetQueryVal.
                // The new URL is then pushed to the map and the layer reloaded so its tiles are
                // fetched again with it.
                layer.Url = new Uri(layer.Url).SetQueryVal("param", paramValue).ToString();

                await _map.UpdateLayerUrl(layer, layer.Url);
                await _map.ReloadLayer(layer);
            }
        }
    }
    #endregion [  Part : Auto-query airspaces  ]

    #region [  Part : Geographic zones  ]

    /// <summary>
    /// Async void handler for a long click: it moves the info marker to the point and shows the
    /// features that the event found under it.
    /// </summary>
    private async void OnMapLongClicked(MapLongClickEventArgs args)
    {
        // let's move the info marker to the point so it is more conspicuous and then fetch the info
        _infoMarker.Coordinate = args.Coordinates;
        // The marker is pushed to the map through UpdateShape after its coordinate changes, the
        // same pattern the homepoint marker uses.
        _map.UpdateShape(_infoMarker);

        // we delete existing pairs
        _featureLayerPairs.Clear();
        // Renders the emptied list first, so the panel drops the previous result before the new
        // features replace the list.
        StateHasChanged();

        // then assign new ones
        _featureLayerPairs = args.Features;
        _identificationPanelExpanded = true;
    }

    private void OnFeatureClick(OpenLayers.Blazor.Feature feature)
    {
    }


    private async Task ToggleAllLayers()
    {
        // If any non-Bing layer is visible, every non-Bing layer is turned off; otherwise all of
        // them are turned on. For example, with 2 of 5 visible the target is false and all 5 end
        // up hidden. Bing base layers are never touched.
        var turnedOnLayersCount = _map.LayersList.Count(i => i.SourceType != SourceType.Bing && i.Visibility == true);
        var targetVisibility = turnedOnLayersCount > 0 ? false : true;
        foreach (var item in _map.LayersList.Where(i => i.SourceType != SourceType.Bing))
        {
            // Only layers whose state actually changes are sent to the map with UpdateLayer.
            if (item.Visibility != targetVisibility)
            {
                item.Visibility = targetVisibility;
                await _map.UpdateLayer(item);
            }
        }


    }

    private async Task ToggleGroundLayers()
    {
        // Same rule as ToggleAllLayers, limited to the ids in _geoZoneLayers.
        var turnedOnLayersCount = _map.LayersList.Count(i => _geoZoneLayers.Contains(i.Id) && i.Visibility == true);
        var targetVisibility = turnedOnLayersCount > 0 ? false : true;
        foreach (var item in _map.LayersList.Where(i => _geoZoneLayers.Contains(i.Id)))
        {
            if (item.Visibility != targetVisibility)
            {
                item.Visibility = targetVisibility;
                await _map.UpdateLayer(item);
            }
        }
    }

    private async Task ToggleAirLayers()
    {
        // Same rule, limited to _airLayers. The CTR and ATZ grids are in both groups, so this
        // result also changes what ToggleGroundLayers counts.
        var turnedOnLayersCount = _map.LayersList.Count(i => _airLayers.Contains(i.Id) && i.Visibility == true);
        var targetVisibility = turnedOnLayersCount > 0 ? false : true;
        foreach (var item in _map.LayersList.Where(i => _airLayers.Contains(i.Id)))
        {
            if (item.Visibility != targetVisibility)
            {
                item.Visibility = targetVisibility;
                await _map.UpdateLayer(item);
            }
        }
    }

    /// <summary>
    /// Unlike the toggles, this sends every non-Bing layer to UpdateLayer, even one that is already
    /// hidden.
    /// </summary>
    private async Task HideAllLayers()
    {
        foreach (var item in _map.LayersList.Where(i => i.SourceType != SourceType.Bing))
        {
            item.Visibility = false;
            await _map.UpdateLayer(item);
        }
    }

    /// <summary>
    /// Counterpart of HideAllLayers: every non-Bing layer is shown and updated.
    /// </summary>
    private async Task ShowAllLayers()
    {
        foreach (var item in _map.LayersList.Where(i => i.SourceType != SourceType.Bing))
        {
            item.Visibility = true;
            await _map.UpdateLayer(item);
        }
    }
    #endregion [  Part : Geographic zones  ]

    #region [  Part : Identification  ]

    /// <summary>
    /// Resets the info marker to an empty coordinate, drops the identified features and collapses
    /// the panel; OnMapClicked calls it for ordinary clicks.
    /// </summary>
    private async Task CloseIdentification()
    {

        // update marker coordinates
        _infoMarker.Coordinate = new OpenLayers.Blazor.Coordinate();
        _map.UpdateShape(_infoMarker);

        //removing fetched info

        _featureLayerPairs.Clear();

        //closing pannel
        _identificationPanelExpanded = false;
    }
    #endregion [  Part : Identification  ]

    #region [  Part : Drawer & menu handling  ]

    /// <summary>
    /// Besides cycling the drawers, it closes the identification panel the same way
    /// CloseIdentification does, and it awaits nothing, so it works as a plain hot key callback.
    /// </summary>
    private void ToggleMenu()
    {
        // if flight planning and geo-zones pannels are opened, we just close these two.
        // if geo-zones are opened, we switch to flight planning; if flight planning is opened, we close it; otherwise we open geo-zones
        if (LayoutSettings.GeoZonesOpened && LayoutSettings.FlightPlanningOpened)
        {
            LayoutSettings.GeoZonesOpened = false;
            LayoutSettings.FlightPlanningOpened = false;
        }
        else if (LayoutSettings.GeoZonesOpened)
        {
            LayoutSettings.GeoZonesOpened = false;
            LayoutSettings.FlightPlanningOpened = true;
        }
        else if (LayoutSettings.FlightPlanningOpened)
        {
            LayoutSettings.GeoZonesOpened = false;
            LayoutSettings.FlightPlanningOpened = false;
        }
        else
        {
            LayoutSettings.GeoZonesOpened = true;
            LayoutSettings.FlightPlanningOpened = false;
        }

        // update marker coordinates
        _infoMarker.Coordinate = new OpenLayers.Blazor.Coordinate();
        _map.UpdateShape(_infoMarker);

        //removing fetched info
        _featureLayerPairs.Clear();

        //closing pannel
        _identificationPanelExpanded = false;

        // a hot key calls this outside of any event of the page
        StateHasChanged();
    }
    #endregion [  Part : Drawer & menu handling  ]

    #region [  Part : HotKeys  ]

    /// <summary>
    /// Opens the cookie consent preferences dialog; bound to Ctrl+Shift+G.
    /// </summary>
    private async Task ShowCookieConsent()
    {
        await CookieConsentService.ShowPreferencesModalAsync();
    }
    #endregion [  Part : HotKeys  ]

    #region [  Part : Location handling  ]

    /// <summary>
    /// Bound to Ctrl+Shift+C: recentres the map on the browser position without moving the
    /// homepoint.
    /// </summary>
    private async Task SetCurrentLocationAsync()
    {
        GeolocationService.GetCurrentPosition(SuccessGeolocationCallback, ErrorGeolocationCallback);
    }

    /// <summary>
    /// Switch handler: true starts the set-location mode, and false ends it and restores the
    /// layers.
    /// </summary>
    private async Task ToggleUpdateLocationModeAsync(bool enabled)
    {
        if (enabled)
        {
            await SetUpdateLocationModeAsync();
        }
        else
        {
            await DisableUpdateLocationModeAsync();
        }
    }

    /// <summary>
    /// Starts the set-location mode: it shows a persistent prompt, records the visibility of every
    /// XYZ layer and then hides them. The next map click sets the homepoint.
    /// </summary>
    private async Task SetUpdateLocationModeAsync()
    {
        if (_setLocationModeEnabled)
        {
            // the layers are hidden already; their visibility was kept when the mode began
            return;
        }

        _setLocationModeEnabled = true;
        // The update-location key ties this snackbar to RemoveByKey in
        // DisableUpdateLocationModeAsync, and RequireInteraction keeps it open until then or until
        // the user dismisses it.
        _snackBar.Add("Kliknutím do mapy nastavíte homepoint", Severity.Info, config =>
        {
            config.RequireInteraction = true;
        }, "update-location");
        // A fresh snapshot is taken on each entry into the mode, so the restore matches the state
        // from that entry.
        _layerVisibility = new();

        foreach (var layer in _map.LayersList.Where(i => i.SourceType == SourceType.XYZ))
        {
            _layerVisibility.Add(layer.Id, layer.Visibility);
        }

        // Hiding comes after the snapshot. In the other order every layer would be recorded as
        // hidden and would stay hidden after the mode ends.
        foreach (var layer in _map.LayersList.Where(i => i.SourceType == SourceType.XYZ))
        {
            layer.Visibility = false;
            await _map.UpdateLayer(layer);
        }
    }

    /// <summary>
    /// Ends the mode, removes the prompt and puts each XYZ layer back to its recorded visibility.
    /// </summary>
    private async Task DisableUpdateLocationModeAsync()
    {
        _setLocationModeEnabled = false;
        _snackBar.RemoveByKey("update-location");

        foreach (var layer in _map.LayersList.Where(i => i.SourceType == SourceType.XYZ))
        {

            // A layer with no recorded value, such as one added while the mode was on, is shown.
            var originalVisibility = _layerVisibility.TryGetValue(layer.Id, out var value) ? value : true;
            layer.Visibility = originalVisibility;
            await _map.UpdateLayer(layer);
        }
    }

    /// <summary>
    /// Shows the error in a snackbar and clears the altitude; the marker and the map centre stay as
    /// they were.
    /// </summary>
    private void ErrorGeolocationCallback(GeolocationPositionError error)
    {
        _snackBar.Add("Error getting altitude: " + error.Message, Severity.Error);
        _altitude = null;
    }

    /// <summary>
    /// Async void callback that awaits nothing: it moves only the map centre, and a null position
    /// just re-renders.
    /// </summary>
    private async void SuccessGeolocationCallback(GeolocationPosition position)
    {
        if (position != null)
        {
            Console.WriteLine($"Obtained position: {position.Coords.Latitude}, {position.Coords.Longitude} / {position.Coords.Accuracy}");
            // Longitude comes first in this coordinate type.
            _center = new OpenLayers.Blazor.Coordinate(position.Coords.Longitude, position.Coords.Latitude);
        }

        StateHasChanged();
    }

    /// <summary>
    /// Async void so it can be passed as a geolocation callback. OnMapClicked also calls it with a
    /// position built from a click, which sets no altitude and so takes the DEM branch.
    /// </summary>
    private async void SuccessGeolocationCallbackWithMarker(GeolocationPosition position)
    {
        if (position != null)
        {
            Console.WriteLine($"Obtained position: {position.Coords.Latitude}, {position.Coords.Longitude} / {position.Coords.Accuracy}");

            // Center the map and add the marker where the user is
            _center = new OpenLayers.Blazor.Coordinate(position.Coords.Longitude, position.Coords.Latitude);
            _locationMarker.Coordinate = _center;
            // UpdateShape moves the existing marker rather than adding a new one.
            _map.UpdateShape(_locationMarker);

            // get altitude and set it to be visible in the interface
            if (position.Coords.Altitude.HasValue)
            {
                // The browser's altitude takes priority; the DEM lookup runs only when the browser
                // gives none.
                _altitude = position.Coords.Altitude;
            }
            else
            {
                // if altitude is not provided by browser (usual), we fetch is using DEM
                var elevationResult = await MapDataManager.FetchElevationAsync(new GpsPoint() { Lat = position.Coords.Latitude, Lon = position.Coords.Longitude });
                // On failure _altitude keeps its previous value and no message is shown.
                if (elevationResult.Succeeded)
                {
                    // These elevation messages share the snackbar key elevation.
                    _snackBar.Add($"Elevation is: {elevationResult.Data.Elevation} m", Severity.Success, null, "elevation");
                    _altitude = elevationResult.Data.Elevation;
                }
            }

            // Reload all dynamic layers
            await SetDynamicLayersParameters(position.Coords.Latitude, position.Coords.Longitude, _altitude);
        }
        else
        {
            Console.WriteLine($"Reseting position to null");
            _locationMarker.Coordinate = new OpenLayers.Blazor.Coordinate();
            _map.UpdateShape(_locationMarker);
            _altitude = null;
            // Empty parameters (;;) reach the dynamic layers, so they reload without a homepoint.
            await SetDynamicLayersParameters(null, null, null);
        }

        // Needed because this runs from a callback, outside the page's own event handling.
        StateHasChanged();
    }
    #endregion [  Part : Location handling  ]

    #region [  Part : GeoJson layer handling  ]

    /// <summary>
    /// Sets one layer's visibility from its switch and pushes the change to the map.
    /// </summary>
    private async Task ChangeVisibility(bool value, Layer layer)
    {
        layer.Visibility = value;
        await _map.UpdateLayer(layer);
    }
    #endregion [  Part : GeoJson layer handling  ]

    #region [  Part : StyleFunctions  ]
    /// <summary>
    /// Style callback for drawn shapes. Both overloads reduce to the property dictionary.
    /// </summary>
    public StyleOptions GetShapeStyle(Shape feature)
    {
        return GetShapeStyle(feature.Properties);
    }

    /// <summary>
    /// Same for tile features, which carry the properties of the vector tiles.
    /// </summary>
    public StyleOptions GetShapeStyle(OpenLayers.Blazor.Internal.Feature feature)
    {
        return GetShapeStyle(feature.Properties);
    }

    /// <summary>
    /// Chooses stroke, fill and sometimes a label from the feature's layer property, reading each
    /// value as a JsonElement. A layer name not listed here falls through to the final grey and
    /// orange style.
    /// </summary>
    public StyleOptions GetShapeStyle(Dictionary<string, object> properties)
    {
        var styleOptions = new StyleOptions();
        String layer = ((JsonElement)properties["layer"]).GetString();

        // Labels on the CTR and ATZ grids appear only at zoom 12.7 or more, read from the map at
        // style time: zoom 13 shows them and zoom 12 does not.
        var zoomThreshold = 12.7;

        if (layer == "ctr-parsed")
        {
            // grid_r drives both the fill band and the label text.
            var grid_r = ((JsonElement)properties["grid_r"]).GetInt32();

            styleOptions.Stroke = new StyleOptions.StrokeOptions()
            {
                Color = "#888888",
                Width = 1
            };

            styleOptions.Fill = new StyleOptions.FillOptions()
            {
                Color = GetColorForAltitude(grid_r)
            };

            if (_map.Zoom >= zoomThreshold)
            {
                styleOptions.Text = new StyleOptions.TextOptions()
                {
                    TextAlign = StyleOptions.CanvasTextAlign.Center,
                    TextBaseline = StyleOptions.CanvasTextBaseline.Middle,
                    Font = "12px Verdana",
                    Fill = new StyleOptions.FillOptions { Color = "black" },
                    Stroke = new StyleOptions.StrokeOptions { Color = "black", Width = 0.5 },
                    Text = $"{grid_r}"
                };
            }
        }
        else if (layer == "atz-parsed")
        {
            // The ATZ grid uses max_alt_m the same way the CTR grid uses grid_r.
            var max_alt_m = ((JsonElement)properties["max_alt_m"]).GetInt32();

            styleOptions.Stroke = new StyleOptions.StrokeOptions()
            {
                Color = "#888888",
                Width = 1
            };

            styleOptions.Fill = new StyleOptions.FillOptions()
            {
                Color = GetColorForAltitude(max_alt_m)
            };

            if (_map.Zoom >= zoomThreshold)
            {
                styleOptions.Text = new StyleOptions.TextOptions()
                {
                    TextAlign = StyleOptions.CanvasTextAlign.Center,
                    TextBaseline = StyleOptions.CanvasTextBaseline.Middle,
                    Font = "12px Verdana",
                    Fill = new StyleOptions.FillOptions { Color = "black" },
                    Stroke = new StyleOptions.StrokeOptions { Color = "black", Width = 0.5 },
                    Text = $"{max_alt_m}"
                };
            }
        }
        else if (layer == "op-power-cz")
        {
            styleOptions.Stroke = new StyleOptions.StrokeOptions()
            {
                Color = "#ffff66",
                Width = 1
            };

            styleOptions.Fill = new StyleOptions.FillOptions()
            {
                Color = "#ffff66"
            };
        }
        else if (layer == "op-railways-cz")
        {
            styleOptions.Stroke = new StyleOptions.StrokeOptions()
            {
                Color = "#ffb366",
                Width = 1
            };

            styleOptions.Fill = new StyleOptions.FillOptions()
            {
                Color = "#ffb366"
            };
        }
        else if (layer == "hop-cz")
        {
            styleOptions.Stroke = new StyleOptions.StrokeOptions()
            {
                Color = "#dfbf9f",
                Width = 1
            };

            styleOptions.Fill = new StyleOptions.FillOptions()
            {
                Color = "#dfbf9f"
            };
        }
        else if (layer == "op-water-cz")
        {
            styleOptions.Stroke = new StyleOptions.StrokeOptions()
            {
                Color = "#3366ff",
                Width = 1
            };

            styleOptions.Fill = new StyleOptions.FillOptions()
            {
                Color = "#3366ff"
            };
        }
        else if (layer == "cz-asp-500")
        {
            // typ is stored as an integer and cast to OAAirspaceType. The seven listed types fill
            // red and any other type fills amber.
            var airspaceType = (OAAirspaceType)((JsonElement)properties["typ"]).GetInt32();
            styleOptions.Stroke = new StyleOptions.StrokeOptions()
            {
                Color = "#ff00ff",
                Width = 1
            };

            styleOptions.Fill = airspaceType switch
            {
                OAAirspaceType.Prohibited => new StyleOptions.FillOptions()
                {
                    Color = "#ff0000"
                },
                OAAirspaceType.Restricted => new StyleOptions.FillOptions()
                {
                    Color = "#ff0000"
                },
                OAAirspaceType.Danger => new StyleOptions.FillOptions()
                {
                    Color = "#ff0000"
                },
                OAAirspaceType.Ctr => new StyleOptions.FillOptions()
                {
                    Color = "#ff0000"
                },
                OAAirspaceType.Tmz => new StyleOptions.FillOptions()
                {
                    Color = "#ff0000"
                },
                OAAirspaceType.Ftz => new StyleOptions.FillOptions()
                {
                    Color = "#ff0000"
                },
                OAAirspaceType.Matz => new StyleOptions.FillOptions()
                {
                    Color = "#ff0000"
                },
                _ => new StyleOptions.FillOptions()
                {
                    Color = "#ffcc00"
                },
            };
        }
        else if (layer == "cz-arc-500")
        {
            // ARC letters b, c and d fill yellow, orange and red; any other value, such as a,
            // fills amber.
            var arc = ((JsonElement)properties["arc"]).GetString();
            styleOptions.Stroke = new StyleOptions.StrokeOptions()
            {
                Color = "#ff00ff",
                Width = 1
            };

            styleOptions.Fill = arc switch
            {
                "b" => new StyleOptions.FillOptions()
                {
                    Color = "#ffee01"
                },
                "c" => new StyleOptions.FillOptions()
                {
                    Color = "#ff9101"
                },
                "d" => new StyleOptions.FillOptions()
                {
                    Color = "#ff0901"
                },
                _ => new StyleOptions.FillOptions()
                {
                    Color = "#ffcc00"
                },
            };
        }
        else if (layer == "cz-grc-25")
        {
            // grc_row values 1 to 6 run from green to red; any other value gets blue.
            var grc = ((JsonElement)properties["grc_row"]).GetInt32();
            styleOptions.Stroke = new StyleOptions.StrokeOptions()
            {
                Color = "#ff00ff",
                Width = 1
            };

            styleOptions.Fill = grc switch
            {
                1 => new StyleOptions.FillOptions()
                {
                    Color = "#80bfab"
                },
                2 => new StyleOptions.FillOptions()
                {
                    Color = "#c7e8ad"
                },
                3 => new StyleOptions.FillOptions()
                {
                    Color = "#ffffbf"
                },
                4 => new StyleOptions.FillOptions()
                {
                    Color = "#fec980"
                },
                5 => new StyleOptions.FillOptions()
                {
                    Color = "#f07c4a"
                },
                6 => new StyleOptions.FillOptions()
                {
                    Color = "#d7191c"
                },
                _ => new StyleOptions.FillOptions()
                {
                    Color = "#2b83ba"
                },
            };
        }
        else if (layer == "op-nature-simplified")
        {
            // An ochrana value of CHKOIV fills green, NP fills red and any other value fills
            // orange.
            var ochrana = ((JsonElement)properties["ochrana"]).GetString();
            styleOptions.Stroke = new StyleOptions.StrokeOptions()
            {
                Color = "#ff944d",
                Width = 1
            };

            if (ochrana == "CHKOIV")
            {
                styleOptions.Fill = new StyleOptions.FillOptions()
                {
                    Color = "#99ff33"
                };
            }
            else if (ochrana == "NP")
            {
                styleOptions.Fill = new StyleOptions.FillOptions()
                {
                    Color = "#ff0000"
                };
            }
            else
            {
                styleOptions.Fill = new StyleOptions.FillOptions()
                {
                    Color = "#ff944d"
                };
            }
        }
        else if (layer == "op-highways-m-cz" || layer == "op-highways-n-cz")
        {
            styleOptions.Stroke = new StyleOptions.StrokeOptions()
            {
                Color = "#ff99ff",
                Width = 1
            };

            styleOptions.Fill = new StyleOptions.FillOptions()
            {
                Color = "#ff99ff"
            };
        }
        else if (layer == "cz-helipad-slz")
        {
            styleOptions.Stroke = new StyleOptions.StrokeOptions()
            {
                Color = "#888888",
                Width = 1
            };

            styleOptions.Fill = new StyleOptions.FillOptions()
            {
                Color = "#ffcc00"
            };
        }
        else if (layer == "lkaa-ndz")
        {
            // The name goes into an NDZ label that, unlike the grid labels, has no zoom threshold.
            var name = ((JsonElement)properties["name"]).GetString();
            styleOptions.Stroke = new StyleOptions.StrokeOptions()
            {
                Color = "#888888",
                Width = 1
            };

            styleOptions.Fill = new StyleOptions.FillOptions()
            {
                Color = "#ff0000"
            };

            styleOptions.Text = new StyleOptions.TextOptions()
            {
                TextAlign = StyleOptions.CanvasTextAlign.Center,
                TextBaseline = StyleOptions.CanvasTextBaseline.Middle,
                Font = "12px Verdana",
                Fill = new StyleOptions.FillOptions { Color = "black" },
                Stroke = new StyleOptions.StrokeOptions { Color = "black", Width = 0.5 },
                Text = $"NDZ: {name}"
            };
        }
        else
        {
            styleOptions.Stroke = new StyleOptions.StrokeOptions()
            {
                Color = "#888888",
                Width = 1
            };

            styleOptions.Fill = new StyleOptions.FillOptions()
            {
                Color = "#ff944d"
            };
        }

        // Replaces whatever stroke the branches chose, so every feature ends with a thin grey
        // outline and the branches differ only in fill and text.
        styleOptions.Stroke = new StyleOptions.StrokeOptions()
        {
            Color = "#888888",
            Width = 0.5
        };



        return styleOptions;
    }

    /// <summary>
    /// Maps a value to one of eleven translucent colours: 0 is red, then one band per 10 up to 90,
    /// and anything above 90 is blue. For example, 35 falls in the band up to 40 and gets rgba(127,
    /// 255, 0, 0.2), while negative values land in the band up to 10.
    /// </summary>
    private string GetColorForAltitude(int altitude)
    {
        if (altitude == 0)
        {
            return "rgba(255, 0, 0, 0.2)";
        }
        else if (altitude <= 10)
        {
            return "rgba(255, 127, 0, 0.2)";
        }
        else if (altitude <= 20)
        {
            return "rgba(255, 255, 0, 0.2)";
        }
        else if (altitude <= 30)
        {
            return "rgba(191, 255, 0, 0.2)";
        }
        else if (altitude <= 40)
        {
            return "rgba(127, 255, 0, 0.2)";
        }
        else if (altitude <= 50)
        {
            return "rgba(0, 255, 127, 0.2)";
        }
        else if (altitude <= 60)
        {
            return "rgba(0, 255, 255, 0.2)";
        }
        else if (altitude <= 70)
        {
            return "rgba(0, 191, 255, 0.2)";
        }
        else if (altitude <= 80)
        {
            return "rgba(0, 127, 255, 0.2)";
        }
        else if (altitude <= 90)
        {
            return "rgba(0, 63, 255, 0.2)";
        }
        else
        {
            return "rgba(0, 0, 255, 0.2)";
        }
    }
    #endregion [  Part : StyleFunctions  ]

    #region [ Hot keys ]

    /// <summary>
    /// The hot key context exists only after the first render, hence the null check.
    /// </summary>
    public async ValueTask DisposeAsync()
    {
        if (_hotKeysContext != null) await _hotKeysContext.DisposeAsync();
    }
    #endregion [ Hot keys ]

    #region [  UI events  ]
    /// <summary>
    /// Each of these click handlers flips the expanded state of its panel.
    /// </summary>
    private void OnDisplayOptionsClick()
    {
        _displayOptionsExpanded = !_displayOptionsExpanded;
    }

    private void OnRouteOptionsClick()
    {
        _routeOptionsExpanded = !_routeOptionsExpanded;
    }

    /// <summary>
    /// Handles a finished flight shape: it asks for the dropzone, then for collisions, and draws
    /// both. A failed dropzone query does not stop the collisions query.
    /// </summary>
    private async Task OnShapeAdded(Shape shape)
    {
        Console.WriteLine("added");
        var dropzoneResult = await GetDropzoneForShape(shape, FlightAltitude, _altitudeMode);
        if (dropzoneResult.Succeeded)
        {
            // The WKT may hold one geometry or several. One gets the id shapeId-dropzone; several
            // get shapeId-dropzone-0, shapeId-dropzone-1 and so on.
            var dropzones = Shape.ManyFromWkt(dropzoneResult.Data.DropzoneWkt);
            if (dropzones.Count == 1)
            {
                var dropzone = Shape.FromWkt(dropzoneResult.Data.DropzoneWkt);
                dropzone.Id = $"{shape.Id}-dropzone";

                dropzone.Fill = "#33DD5588";

                // An id already on the layer is skipped, so running this twice for the same shape
                // adds no duplicates.
                if (_dropzoneLayer.ShapesList.Any(i => i.Id == dropzone.Id) == false)
                {
                    _dropzoneLayer.ShapesList.Add(dropzone);
                }
            }
            else
            {
                for (var i = 0; i < dropzones.Count; i++)
                {
                    var dropzone = dropzones[i];
                    dropzone.Id = $"{shape.Id}-dropzone-{i}";

                    dropzone.Fill = "#33DD5588";

                    if (_dropzoneLayer.ShapesList.Any(i => i.Id == dropzone.Id) == false)
                    {
                        _dropzoneLayer.ShapesList.Add(dropzone);
                    }
                }
            }
        }

        // Draw and edit mode end after the dropzone step, before the collisions query is awaited.
        _enabledraw = false;
        _enableedit = false;

        var collisionsResult = await GetCollisionsForShape(shape, FlightAltitude, _altitudeMode);
        if (collisionsResult.Succeeded)
        {
            // Kept for the details dialog, including layers that are not among the ones drawn
            // below.
            _collisionData = collisionsResult.Data.Collisions;

            // Draw intersections to map
            CreateCollisionsForKey(collisionsResult.Data.Collisions, "hop-cz", "#FF660088");
            CreateCollisionsForKey(collisionsResult.Data.Collisions, "op-highways-m-cz", "#FF660088");
            CreateCollisionsForKey(collisionsResult.Data.Collisions, "op-highways-n-cz", "#FF660088");
            CreateCollisionsForKey(collisionsResult.Data.Collisions, "op-railways-cz", "#FF660088");
            CreateCollisionsForKey(collisionsResult.Data.Collisions, "op-power-cz", "#FF660088");
            CreateCollisionsForKey(collisionsResult.Data.Collisions, "op-nature-simplified", "#FF660088");
            CreateCollisionsForKey(collisionsResult.Data.Collisions, "op-water-cz", "#FF660088");
            CreateCollisionsForKey(collisionsResult.Data.Collisions, "lkaa-ndz", "#FF660088");
            CreateCollisionsForKey(collisionsResult.Data.Collisions, "cz-ctr-grid", "#FF660088");
            CreateCollisionsForKey(collisionsResult.Data.Collisions, "cz-atz-grid", "#FF660088");

            // Expand panel
            await _collisionsExpansionPanel.ExpandAsync();
        }
        else
        {
            // The localized format takes the first server message; with no messages,
            // FirstOrDefault gives null and the placeholder prints empty.
            _snackBar.Add(String.Format(_localizer["Error identifying collisions ({0})"], collisionsResult.Messages.FirstOrDefault()), Severity.Error);
        }
    }

    private async Task OnShapeChanged(Shape shape)
    {
    }

    /// <summary>
    /// For one layer key, splits each collision geometry's WKT into shapes, fills them with the
    /// colour, tags them with src-layer plus the item's attributes and adds them to the
    /// intersection layer. A key missing from the dictionary adds nothing.
    /// </summary>
    private void CreateCollisionsForKey(Dictionary<string, List<ChartsGeometry>> collisionsDict, string key, string color)
    {
        if (collisionsDict.ContainsKey(key))
        {
            foreach (var item in collisionsDict[key])
            {
                // One collision item can hold several geometries; a null or empty result adds
                // nothing.
                var intersections = Shape.ManyFromWkt(item.Geometry);
                if (intersections != null && intersections.Count > 0)
                {
                    foreach (var intersection in intersections)
                    {
                        intersection.Fill = color;
                        // src-layer records which layer the collision came from, next to the
                        // item's own attributes.
                        intersection.Properties.Add("src-layer", key);

                        foreach (var attribute in item.Attributes)
                        {
                            intersection.Properties.Add(attribute.Key, attribute.Value);
                        }

                        _intersectionsLayer.ShapesList.Add(intersection);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Polygons go to the area query with RoundCorners set; every other geometry type, lines
    /// included, goes to the linear query. Altitude comes from FlightAltitude.
    /// </summary>
    private async Task<IResult<GetDropzoneForFlightResponse>> GetDropzoneForShape(Shape shape, double altitude, AltitudeMode altitudeMode)
    {
        if (shape.GeometryType == OpenLayers.Blazor.Internal.GeometryTypes.Polygon)
        {
            var dropzoneQuery = new GetDropzoneForAreaFlightQuery
            {
                Wkt = await shape.AsWktAsync(),
                Altitude = FlightAltitude,
                AltitudeMode = altitudeMode,
                RoundCorners = true
            };
            return await MapDataManager.GetDropzoneForAreaFlightAsync(dropzoneQuery);
        }
        else
        {
            var dropzoneQuery = new GetDropzoneForLinearFlightQuery()
            {
                Wkt = await shape.AsWktAsync(),
                Altitude = FlightAltitude,
                AltitudeMode = altitudeMode
            };
            return await MapDataManager.GetDropzoneForLinearFlightAsync(dropzoneQuery);
        }
    }

    /// <summary>
    /// Same split as GetDropzoneForShape, applied to the collision queries.
    /// </summary>
    private async Task<IResult<GetCollisionsForFlightResponse>> GetCollisionsForShape(Shape shape, double altitude, AltitudeMode altitudeMode)
    {
        if (shape.GeometryType == OpenLayers.Blazor.Internal.GeometryTypes.Polygon)
        {
            var collisionsQuery = new GetCollisionsForAreaFlightQuery
            {
                Wkt = await shape.AsWktAsync(),
                Altitude = FlightAltitude,
                AltitudeMode = altitudeMode,
                RoundCorners = true
            };

            return await MapDataManager.GetCollisionsForAreaFlightAsync(collisionsQuery);
        }
        else
        {
            var collisionsQuery = new GetCollisionsForLinearFlightQuery
            {
                Wkt = await shape.AsWktAsync(),
                Altitude = FlightAltitude,
                AltitudeMode = altitudeMode
            };
            return await MapDataManager.GetCollisionsForLinearFlightAsync(collisionsQuery);
        }
    }
    #endregion [  UI events  ]

    #region [  UI interactions  ]
    /// <summary>
    /// Opens the intersection details dialog with the latest collisions and waits until it closes;
    /// before any shape has been analysed the data is null.
    /// </summary>
    private async Task ShowCollisionsModal()
    {
        var parameters = new DialogParameters
        {
            { "Intersections", _collisionData }
        };
        var options = new DialogOptions() { CloseButton = true, MaxWidth = MaxWidth.Large, FullWidth = true, BackdropClick = false };

        await _dialogService.Show<ShowIntersectionsModal>(_localizer["Intersection details"], parameters, options).Result;
    }

    /// <summary>
    /// Opens the import dialog and returns early on cancel. Otherwise the result is read as a
    /// ParseCaaRouteQuery, turned into a shape, added to the flight layer and analysed as if it had
    /// been drawn.
    /// </summary>
    private async Task ImportRoute()
    {
        var options = new DialogOptions() { CloseButton = true, MaxWidth = MaxWidth.Medium, FullWidth = true, BackdropClick = false };
        var result = await _dialogService.Show<AddCaaRouteModal>(_localizer["Import route"], options).Result;
        if (result.Canceled)
        {
            return;
        }

        var shape = await CreateShapeFromCaaRouteAsync((ParseCaaRouteQuery)result.Data);
        // Null means there are too few readable coordinates for the shape type.
        if (shape == null)
        {
            _snackBar.Add(_localizer["The route does not have enough coordinates for its shape."], Severity.Error);
            return;
        }

        _flightLayer.ShapesList.Add(shape);
        await OnShapeAdded(shape);
    }

    /// <summary>
    /// The flight shape of an imported route: the header line that the dialog recognised, or else the chosen shape
    /// type with Altitude as its size in metres, gives a polygon through the points, a circle around the one point
    /// or a band along the line. Null when there are too few points for the shape.
    /// </summary>
    private async Task<Shape> CreateShapeFromCaaRouteAsync(ParseCaaRouteQuery query)
    {
        // Splits on the platform newline, trimming lines and dropping blank ones; a null text
        // gives no lines.
        var lines = (query.InputText ?? string.Empty).Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        var shapeType = query.InputShapeType;
        double size = query.Altitude ?? 0;
        // When the dialog parsed the text, its first line is a header that sets the shape type and
        // size, replacing the values chosen in the dialog.
        if (!query.InputTextParsingFailed)
        {
            // Group 1 holds a circle radius and group 2 a band width. A Polygon header, or a first
            // line that matches nothing, leaves both empty and means polygon.
            var header = Regex.Match(lines[0], @"^(?:Polygon|Kruh, poloměr: (\d*) m|Linie, šířka pásma: (\d*) m)$");
            shapeType = header.Groups[1].Success ? InputShapeType.Circle : header.Groups[2].Success ? InputShapeType.Line : InputShapeType.Polygon;
            // Prefixing 0 turns an empty capture into 0: a radius of 150 becomes "0150" and parses
            // as 150, while an empty capture parses as 0.
            size = double.Parse("0" + header.Groups[1].Value + header.Groups[2].Value, CultureInfo.InvariantCulture);
            // The header line is dropped, so only coordinate lines remain.
            lines = lines.Skip(1).ToArray();
        }

        // Lines that ParseCoordinate can't read are skipped rather than failing the import.
        var coordinates = lines.Select(ParseCoordinate).Where(i => i != null).ToList();
        if (shapeType == InputShapeType.Polygon)
        {
            // A polygon needs at least three readable points before the closing point is added.
            if (coordinates.Count < 3)
            {
                return null;
            }
            var polygon = new Polygon();
            // Closes the ring by repeating the first point, so A, B, C becomes A, B, C, A.
            coordinates.Add(coordinates.First());
            polygon.Coordinates.Values.Add(coordinates);
            return polygon;
        }

        var isCircle = shapeType == InputShapeType.Circle;
        // A circle needs one point and uses only the first; a band needs two.
        if (coordinates.Count < (isCircle ? 1 : 2))
        {
            return null;
        }
        // The axis is a point for a circle and the whole line for a band; its WKT is then buffered
        // in metres.
        var axis = new Shape { GeometryType = isCircle ? GeometryTypes.Point : GeometryTypes.LineString };
        axis.Coordinates.Values.Add(isCircle ? coordinates.Take(1).ToList() : coordinates);
        // The buffer is the full size for a circle and half of it for a line, so a band width of
        // 40 m puts 20 m on each side.
        return Shape.FromWkt(GeometryExtensions.BufferInMetres(await axis.AsWktAsync(), isCircle ? size : size / 2, true, !isCircle));
    }
    #endregion [  UI interactions  ]

    #region  [  Map interactions  ]
    /// <summary>
    /// In set-location mode a click sets the homepoint and ends the mode; otherwise it closes
    /// identification.
    /// </summary>
    private async Task OnMapClicked(OpenLayers.Blazor.Coordinate coordinate)
    {
        if (_setLocationModeEnabled)
        {
            // the clicked point becomes the homepoint, as if the browser reported it
            SuccessGeolocationCallbackWithMarker(new GeolocationPosition { Coords = new GeolocationCoordinates { Latitude = coordinate.Latitude, Longitude = coordinate.Longitude } });
            // The callback is async void, so this runs as soon as the callback reaches its first
            // await, not after the elevation arrives.
            await DisableUpdateLocationModeAsync();
        }
        else
        {
            await CloseIdentification();
        }
    }

    private async Task ShapeHover(Shape shape)
    {
    }

    /// <summary>
    /// Remembers the clicked shape and writes its id to the console.
    /// </summary>
    private async Task ShapeClick(Shape shape)
    {
        _selectedShape = shape;
        Console.WriteLine(_selectedShape.Id);
    }

    #endregion

    #region [  Part: OpenLayers.Blazor test  ]

    private bool _ctrGridsDisplayed;

    /// <summary>
    /// The setter changes Visibility on the cz-ctr-grid entry when the layer list exists, and keeps
    /// the value in the backing field either way.
    /// </summary>
    private bool CtrGridsDisplayed
    {
        get => _ctrGridsDisplayed;
        set
        {
            // Before the first render _map is null, and the ?. keeps the setter away from the
            // layer.
            if (_map?.LayersList != null)
            {
                _map.LayersList.SingleOrDefault(i => i.Id == "cz-ctr-grid").Visibility = value;
            }
            _ctrGridsDisplayed = value;
        }
    }


    /// <summary>
    /// Draws a fixed square between longitudes 14 and 15 and latitudes 48 and 49, styled with
    /// _styleOptions, and centres the map on its first corner.
    /// </summary>
    private async Task Test()
    {


        Shape poly = new Polygon();
        var coordinates = new List<OpenLayers.Blazor.Coordinate>() {
            new OpenLayers.Blazor.Coordinate(14.00, 49.00),
            new OpenLayers.Blazor.Coordinate(15.00, 49.00),
            new OpenLayers.Blazor.Coordinate(15.00, 48.00),
            new OpenLayers.Blazor.Coordinate(14.00, 48.00),
        };
        // Repeats the first corner to close the ring.
        coordinates.Add(coordinates.First());

        poly.Coordinates.Values.Add(coordinates);


        // set shape and style
        poly.Styles = new List<StyleOptions>();
        poly.Styles.Add(_styleOptions);

        _map.ShapesList.Add(poly);
        _map.SetCenter(coordinates.First());

        StateHasChanged();
    }

    /// <summary>
    /// Reads one text line into a coordinate. It returns null when either number is missing,
    /// including for lines the regex does not match, since all groups are then empty.
    /// </summary>
    private OpenLayers.Blazor.Coordinate? ParseCoordinate(string line)
    {
        var match = _coordRegex.Match(line);

        bool isLonLat = false;

        string[] negativeMarkers = { "S", "s", "W", "w", "-" };
        string[] longitudeMarkers = { "W", "w", "E", "e" };
        string[] latitudeMarkers = { "N", "n", "S", "s" };

        string prefix1 = match.Groups[1].Value;
        string coord1 = match.Groups[2].Value;
        string suffix1 = match.Groups[3].Value;
        string prefix2 = match.Groups[4].Value;
        string coord2 = match.Groups[5].Value;
        string suffix2 = match.Groups[6].Value;

        // Groups that took part in no match come back as empty strings, so an unmatched line ends
        // here.
        if (string.IsNullOrEmpty(coord1) || string.IsNullOrEmpty(coord2))
        {
            return null;
        }

        // Commas become points so both decimal marks parse under the invariant culture. Signs
        // never reach Parse because the regex captures them separately.
        double value1 = double.Parse(coord1.Replace(',', '.'), NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture);
        double value2 = double.Parse(coord2.Replace(',', '.'), NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture);

        // S, W or a minus sign before or after a number negates it; a plus sign, N or E leaves it
        // positive.
        if (negativeMarkers.Contains(prefix1) || negativeMarkers.Contains(suffix1))
        {
            value1 = -value1;
        }
        if (negativeMarkers.Contains(prefix2) || negativeMarkers.Contains(suffix2))
        {
            value2 = -value2;
        }

        // Letters decide the order: a longitude letter on the first value or a latitude letter on
        // the second means longitude first. This check runs before the latitude-first one, so it
        // wins when the letters conflict.
        if (longitudeMarkers.Contains(prefix1) || longitudeMarkers.Contains(suffix1) || latitudeMarkers.Contains(prefix2) || latitudeMarkers.Contains(suffix2))
        {
            // LonLat
            isLonLat = true;
        }
        else if (latitudeMarkers.Contains(prefix1) || latitudeMarkers.Contains(suffix1) || longitudeMarkers.Contains(prefix2) || longitudeMarkers.Contains(suffix2))
        {
            // LatLon
            isLonLat = false;
        }

        // Without letters, the first value is read as latitude. For example, "50.1N, 14.2E" has
        // suffix N, so latitude comes first and the result is Coordinate(14.2, 50.1). "14.2 E 50.1
        // N" reads longitude first and gives the same coordinate.
        if (isLonLat)
        {
            return new OpenLayers.Blazor.Coordinate(value1, value2);
        }
        else
        {
            return new OpenLayers.Blazor.Coordinate(value2, value1);
        }

    }
    #endregion [  Part: OpenLayers.Blazor test  ]
}
