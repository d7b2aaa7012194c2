/*
 * Backs a dialog that checks pasted route text while the user types and hands the query model back
 * to the caller. InputDebounceElapsed splits the text into lines, looks for an optional shape
 * header, tests the remaining lines against a coordinate pattern, and writes flags and a line
 * count onto ParseCaaRouteModel. SaveAsync returns that model as the dialog's OK result.
 */
using Blazored.FluentValidation;
using DroneCharts.Application.Features.FlightScenario.Queries.CaaRoutes.ParseCaaRoute;
using DroneCharts.Client.Extensions;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.SignalR.Client;
using MudBlazor;
using System.Text.RegularExpressions;
namespace DroneCharts.Client.Pages.Content;

[Authorize]
public partial class AddCaaRouteModal
{

    [CascadingParameter]
    private MudDialogInstance MudDialog { get; set; }


    [CascadingParameter]
    private HubConnection HubConnection { get; set; }

    [Parameter]
    public ParseCaaRouteQuery ParseCaaRouteModel { get; set; } = new();

    private FluentValidationValidator _fluentValidationValidator;

    private int _lineCount;

    /// <summary>
    /// Includes every rule set, not only the default one.
    /// </summary>
    private bool Validated => _fluentValidationValidator.Validate(options => options.IncludeAllRuleSets());

    public void Cancel()
    {
        MudDialog.Cancel();
    }

    private async Task SaveAsync()
    {
        MudDialog.Close(DialogResult.Ok(ParseCaaRouteModel));


    }
    protected override async Task OnInitializedAsync()
    {
        await LoadDataAsync();
        HubConnection = HubConnection.TryInitialize(_navigationManager);
        // Starts the hub only when it is disconnected, so an active connection is reused.
        if (HubConnection.State == HubConnectionState.Disconnected)
            await HubConnection.StartAsync();
    }
    private async Task LoadDataAsync()
    {
        await Task.CompletedTask;

    }

    private void InputDebounceElapsed(string input)
    {
        var lines = (input ?? string.Empty).Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        _lineCount = lines.Length - 1;
        var polygonRegex = new Regex(@"^Polygon$");
        var circleRegex = new Regex(@"^Kruh, poloměr: (\d*) m$");
        var lineRegex = new Regex(@"^Linie, šířka pásma: (\d*) m$");
        // Accepts an optional sign or hemisphere letter on each number, with a dot or comma
        // decimal, such as "50.1 N, 14.4 E".
        var coordinatesRegex = new Regex(@"^([\+\-NEWSnews])?[ ]?([\d]*[,.]?[\d]+)[ ]?([\+\-NEWSnews])?[ ,]+([\+\-NEWSnews])?[ ]?([\d]*[,.]?[\d]+)[ ]?([\+\-NEWSnews])?$");
        // Reset first, so an error from earlier text doesn't stay set.
        ParseCaaRouteModel.InputTextHasWrongCoordinates = false;
        if (lines.Length > 0 && (polygonRegex.IsMatch(lines[0]) || circleRegex.IsMatch(lines[0]) || lineRegex.IsMatch(lines[0])))
        {
            ParseCaaRouteModel.InputTextParsingFailed = false;
            foreach (string line in lines.Skip(1))
            {
                if (!coordinatesRegex.IsMatch(line))
                {
                    ParseCaaRouteModel.InputTextHasWrongCoordinates = true;
                }
            }
            // A recognised header clears any previously parsed shape type and altitude.
            ParseCaaRouteModel.InputShapeType = null;
            ParseCaaRouteModel.Altitude = null;
        }
        else
        {
            ParseCaaRouteModel.InputTextParsingFailed = true;

            foreach (string line in lines)
            {
                if (!coordinatesRegex.IsMatch(line))
                {
                    ParseCaaRouteModel.InputTextHasWrongCoordinates = true;
                    Console.WriteLine($"Line {line} does not match regex.");
                }
            }
            // Without a header, every line counts as a coordinate line.
            _lineCount++;
        }
        StateHasChanged();
    }
}
