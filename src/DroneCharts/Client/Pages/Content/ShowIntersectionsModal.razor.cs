/*
 * Shows route intersection geometries, grouped under layer keys, in a MudBlazor dialog built by
 * hand with RenderTreeBuilder. On initialization it first writes each group's key into the `layer`
 * attribute of every geometry in that group. It then replaces the cascaded hub connection with the
 * result of `TryInitialize` and starts it if it is disconnected. The render tree is an EditForm
 * holding a FluentValidationValidator and the MudDialog; separate methods fill the dialog's title,
 * content and action slots. The table flattens every group into one list and shows each geometry
 * as JSON in a single column.
 */
#region

using DroneCharts.Application.Models.Maps;
using DroneCharts.Client.Extensions;
using DroneCharts.Client.Infrastructure.Authentication;
using DroneCharts.Client.Infrastructure.Managers.Catalog.Brand;
using DroneCharts.Client.Infrastructure.Managers.Identity.Account;
using DroneCharts.Client.Infrastructure.Managers.Identity.Authentication;
using DroneCharts.Client.Infrastructure.Managers.Identity.Users;
using DroneCharts.Client.Infrastructure.Managers.Interceptors;
using DroneCharts.Client.Infrastructure.Managers.Preferences;
using DroneCharts.Shared.Constants.Role;
using Blazored.FluentValidation;
using Blazored.LocalStorage;
using FluentValidation;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Localization;
using MudBlazor;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using OpenLayers.Blazor;
using Microsoft.JSInterop;

#endregion

namespace DroneCharts.Client.Pages.Content
{
    
    [Authorize]
    public class ShowIntersectionsModal : ComponentBase
    {

		#region Parameters

        /// <summary>
        /// Each key names a layer and maps to that layer's geometries. The empty default lets the
        /// tagging loop and the table's SelectMany do nothing when the parameter is not supplied.
        /// </summary>
        [Parameter]
        public Dictionary<string, List<ChartsGeometry>> Intersections { get; set; } = new();

		#endregion Parameters

		#region Dependency Injection
		
		[Inject] private IStringLocalizer<ShowIntersectionsModal> _localizer { get; set; }

		#region Injected Properties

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

		[Inject] private IBrandManager BrandManager { get; set; }

		[Inject] private IAccountManager _accountManager { get; set; }

		[Inject] private IAuthenticationManager _authenticationManager { get; set; }

		#endregion Injected Properties

		#endregion Dependency Injection

		#region Cascading Parameters

		[CascadingParameter]
        private MudDialogInstance MudDialog { get; set; }

        [CascadingParameter]
        private HubConnection HubConnection { get; set; }

		#endregion

		#region Properties

        /// <summary>
        /// Runs every rule set through the captured validator, so it only works after the first
        /// render has set `_fluentValidationValidator`.
        /// </summary>
        private bool Validated => _fluentValidationValidator.Validate(options => options.IncludeAllRuleSets());

		#endregion Properties

		#region Member Variables

		/// <summary>
		/// Set by the component reference capture in BuildRenderTree, so it stays null until the
		/// form has rendered once.
		/// </summary>
		private FluentValidationValidator _fluentValidationValidator;

		/// <summary>
		/// SVG markup passed as the `Icon` parameter of the MudIcon in the dialog title.
		/// </summary>
		private const string IntersectionsIcon = "<g><rect fill=\"none\" height=\"24\" width=\"24\"/></g><g><path d=\"M9,9l0-6L7,3l0,2.59L3.91,2.5L2.5,3.91L5.59,7L3,7l0,2L9,9z M21,9V7l-2.59,0l3.09-3.09L20.09,2.5L17,5.59V3l-2,0l0,6L21,9z M3,15l0,2h2.59L2.5,20.09l1.41,1.41L7,18.41L7,21h2l0-6L3,15z M15,15l0,6h2v-2.59l3.09,3.09l1.41-1.41L18.41,17H21v-2L15,15z\"/></g>";

		#endregion Member Variables

		#region Methods

		/// <summary>
		/// Closes the dialog through the cascaded MudDialogInstance with a cancelled result.
		/// </summary>
		public void Cancel() => MudDialog.Cancel();

        private async Task SaveAsync()
        {
            
        }

		protected override async Task OnInitializedAsync()
		{
			// LoadDataAsync finishes synchronously, so the geometries are tagged before the first
			// render.
			await LoadDataAsync();

			HubConnection = HubConnection.TryInitialize(_navigationManager);

			// StartAsync is called only from the Disconnected state because SignalR rejects a
			// start in any other state.
			if (HubConnection.State == HubConnectionState.Disconnected)
				await HubConnection.StartAsync();
		}

		/// <summary>
		/// For example, {"A": [g1, g2], "B": [g3]} sets `layer` to "A" on g1 and g2 and to "B" on
		/// g3. The indexer overwrites any `layer` value a geometry already had.
		/// </summary>
		private async Task LoadDataAsync()
        {
			foreach (var key in Intersections.Keys)
			{
				foreach (var g in Intersections[key])
				{
					g.Attributes["layer"] = key;
				}
			}
			// Keeps the async signature without any real asynchronous work.
			await Task.CompletedTask;
		}

		#endregion

		#region Rendering

		protected override void BuildRenderTree(RenderTreeBuilder builder)
		{
			// Sequence numbers are fixed literals so that Blazor's diff can match frames between
			// renders. The form's model is the Intersections dictionary, and a valid submit routes
			// to SaveAsync.
			builder.OpenComponent<EditForm>(0);
			builder.AddAttribute(1, nameof(EditForm.Model), Intersections);
			builder.AddAttribute(2, nameof(EditForm.OnValidSubmit), EventCallback.Factory.Create<EditContext>(this, SaveAsync));
			builder.AddAttribute(3, nameof(EditForm.ChildContent), (RenderFragment<EditContext>)(context => form =>
			{
				form.OpenComponent<FluentValidationValidator>(4);
				// Stores the validator instance that the `Validated` property later calls.
				form.AddComponentReferenceCapture(5, value => _fluentValidationValidator = (FluentValidationValidator)value);
				form.CloseComponent();

				form.OpenComponent<MudBlazor.MudDialog>(6);
				// MudDialog's slots are set by parameter name; each one points to one of the
				// render methods below.
				form.AddAttribute(7, "TitleContent", (RenderFragment)RenderTitle);
				form.AddAttribute(8, "DialogContent", (RenderFragment)RenderContent);
				form.AddAttribute(9, "DialogActions", (RenderFragment)RenderActions);
				form.CloseComponent();
			}));
			builder.CloseComponent();
		}

		private void RenderTitle(RenderTreeBuilder builder)
		{
			builder.OpenComponent<MudText>(0);
			builder.AddAttribute(1, "Typo", Typo.h6);
			builder.AddAttribute(2, "ChildContent", (RenderFragment)(title =>
			{
				title.OpenComponent<MudIcon>(3);
				title.AddAttribute(4, "Icon", IntersectionsIcon);
				title.AddAttribute(5, "Class", "mr-3 mb-n1");
				title.CloseComponent();
				title.AddContent(6, _localizer["Route intersections"].Value);
			}));
			builder.CloseComponent();
		}

		private void RenderContent(RenderTreeBuilder builder)
		{
			builder.OpenComponent<MudGrid>(0);
			builder.AddAttribute(1, "ChildContent", (RenderFragment)(grid =>
			{
				grid.OpenComponent<MudItem>(2);
				grid.AddAttribute(3, "xs", 12);
				grid.AddAttribute(4, "ChildContent", (RenderFragment)(item =>
				{
					item.OpenComponent<MudTable<ChartsGeometry>>(5);
					// Flattens every group in dictionary order, so the example above yields g1,
					// g2, g3 as one list of rows.
					item.AddAttribute(6, "Items", Intersections.SelectMany(i => i.Value));
					item.AddAttribute(7, "Hover", true);
					item.AddAttribute(8, "Breakpoint", Breakpoint.Sm);
					item.AddAttribute(9, "Loading", false);
					item.AddAttribute(10, "LoadingProgressColor", Color.Info);
					item.AddAttribute(11, "HeaderContent", (RenderFragment)RenderTableHeader);
					item.AddAttribute(12, "RowTemplate", (RenderFragment<ChartsGeometry>)(geometry => row =>
					{
						row.OpenComponent<MudTd>(13);
						row.AddAttribute(14, "DataLabel", "Sign");
						// Each row holds one cell containing the whole geometry serialized with
						// Newtonsoft.Json, and this text is rebuilt on every render.
						row.AddAttribute(15, "ChildContent", (RenderFragment)(cell => cell.AddContent(16, JsonConvert.SerializeObject(geometry))));
						row.CloseComponent();
					}));
					item.CloseComponent();
				}));
				grid.CloseComponent();
			}));
			builder.CloseComponent();
		}

		private void RenderTableHeader(RenderTreeBuilder builder)
		{
			// A single header column that lines up with the single cell written by the row
			// template.
			builder.OpenComponent<MudTh>(3);
			builder.AddAttribute(4, "ChildContent", (RenderFragment)(cell => cell.AddContent(5, "Sign")));
			builder.CloseComponent();
		}

		private void RenderActions(RenderTreeBuilder builder)
		{
			builder.OpenComponent<MudButton>(0);
			builder.AddAttribute(1, "Variant", Variant.Filled);
			// The only action button, Close, goes through Cancel, so dismissing the dialog always
			// gives a cancelled result.
			builder.AddAttribute(2, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
			builder.AddAttribute(3, "ChildContent", (RenderFragment)(button => button.AddContent(4, _localizer["Close"].Value)));
			builder.CloseComponent();
		}

		#endregion Rendering
	}
}
