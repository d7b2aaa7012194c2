using DroneCharts.Application.Requests;
using FluentValidation;
using Microsoft.AspNetCore.Components;
using MudBlazor;

namespace DroneCharts.Client.Pages.Catalog
{
    /// <summary>
    /// An add/edit dialog: loads its data when it opens, validates the model with
    /// <typeparamref name="TValidator"/>, saves it through the server and closes with the server's
    /// <typeparamref name="TResponse"/>.
    /// </summary>
    public abstract class AddEditModalBase<TRequest, TResponse, TId, TValidator> : ComponentBase
        where TRequest : class, IAddEditRequest<TId>, new()
        where TValidator : AbstractValidator<TRequest>, new()
    {
        [Inject] protected HttpConnector Connector { get; set; }
        [Inject] protected NotifyService Notifier { get; set; }
        [CascadingParameter] private MudDialogInstance DialogInstance { get; set; }

        /// <summary>The dialog's model, as the dialog names it.</summary>
        protected abstract TRequest EditedModel { get; set; }

        /// <summary>Where the model is posted to be saved.</summary>
        protected abstract string SaveEndpoint { get; }

        protected override async Task OnInitializedAsync()
        {
            await LoadDataAsync();
        }

        protected virtual Task LoadDataAsync() => Task.CompletedTask;

        /// <summary>Makes sure there is a model to fill and save.</summary>
        protected void PrepareModel()
        {
            EditedModel ??= new TRequest();
        }

        protected async Task OnValidSubmitAsync()
        {
            PrepareModel();
            var validation = new TValidator().Validate(EditedModel);
            if (!validation.IsValid)
            {
                foreach (var error in validation.Errors)
                {
                    Notifier.OnError(error.ErrorMessage);
                }
                return;
            }

            var response = await Connector.Post(SaveEndpoint, EditedModel);
            await response.TryOnSuccessAsync<TResponse>(result =>
            {
                Notifier.Success("Saved");
                DialogInstance.Close(DialogResult.Ok(result));
                return Task.CompletedTask;
            }, Notifier.OnError);
        }

        protected void Cancel() => DialogInstance.Cancel();
    }
}
