/*
 * Shows messages as MudBlazor snackbars with success or error severity; the HTTP helpers pass
 * server refusals to OnError.
 */
using MudBlazor;

namespace DroneCharts.Client
{
    public class NotifyService
    {
        private readonly ISnackbar _snackBar;

        public NotifyService(ISnackbar snackBar)
        {
            _snackBar = snackBar;
        }

        public void Success(string message) => _snackBar.Add(message, Severity.Success);

        public void OnError(string message) => _snackBar.Add(message, Severity.Error);
    }
}
