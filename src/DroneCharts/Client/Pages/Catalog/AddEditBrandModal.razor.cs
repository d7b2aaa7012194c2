/*
 * Generic add/edit brand dialog that receives its request model as a parameter and the dialog
 * instance by cascade; its LoadDataAsync override does nothing.
 */
using Microsoft.AspNetCore.Components;
using MudBlazor;
using System.Threading.Tasks;

namespace DroneCharts.Client.Pages.Catalog
{
    public partial class AddEditBrandModal<TRequest,TResponse,TId,TValidator>
    {
        #region Parameters

        [Parameter] public TRequest Model { get; set; }
        [CascadingParameter] private MudDialogInstance MudDialog { get; set; }

        #endregion Parameters

        #region Methods

        protected override async Task LoadDataAsync()
        {
        }
        #endregion Methods
    }
}
