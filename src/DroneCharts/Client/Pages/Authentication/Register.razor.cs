/*
 * Code-behind for the registration form. On init it fetches registration settings to prefill
 * AutoConfirmEmail. Two toggles show or hide the password and confirmation fields, and an upload
 * handler turns a picked image into a PNG data URL on the command. Submit posts the command and
 * reports the outcome through NotifyService.
 */
using Blazored.LocalStorage;
using DroneCharts.Shared.Constants.Application;
using DroneCharts.Shared.Constants.Role;
using DroneCharts.Application.Requests.Identity;
using DroneCharts.Application.Responses.Identity;
using Microsoft.AspNetCore.Components;
using MudBlazor;
using System;
using System.Collections.Generic;
using System.Net.Http.Json;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components.Forms;
using System.IO;

namespace DroneCharts.Client.Pages.Authentication
{
    public partial class Register
    {

        /// <summary>
        /// Bound form model; new accounts default to the User role.
        /// </summary>
        private RegisterUserCommand context = new() { Role = Roles.User };

        private bool _passwordVisibility;
        private InputType _passwordInput = InputType.Password;
        private string _passwordInputIcon = Icons.Material.Filled.VisibilityOff;
        private bool _confirmPasswordVisibility;
        private InputType _confirmPasswordInput = InputType.Password;
        private string _confirmPasswordInputIcon = Icons.Material.Filled.VisibilityOff;
        private bool _loaded;
        /// <summary>
        /// Role choices offered by the form, built from the Roles constants.
        /// </summary>
        private IEnumerable<string> roles = new[] { Roles.User, Roles.Admin };

        protected async override Task OnInitializedAsync()
        {
            // Re-renders this page whenever the shared state raises StateChanged.
            state.StateChanged += StateHasChanged;
            var result = await HttpConnector.GetIfSuccess<GetRegistrationSettingsResponse>(Globals.ClientEndPoints.Identity.GetRegistrationSettings, false);
            // A null result leaves AutoConfirmEmail at its default.
            if (result != null)
            {
                context.AutoConfirmEmail = result.AutoConfirmEmail;
            }
            // Set after the settings call whether or not it returned data.
            _loaded = true;
        }
       

        private void TogglePasswordVisibility()
        {
            if (_passwordVisibility)
            {
                _passwordVisibility = false;
                _passwordInputIcon = Icons.Material.Filled.VisibilityOff;
                _passwordInput = InputType.Password;
            }
            else
            {
                _passwordVisibility = true;
                _passwordInputIcon = Icons.Material.Filled.Visibility;
                _passwordInput = InputType.Text;
            }
        }
        /// <summary>
        /// Mirrors TogglePasswordVisibility for the confirmation field, with its own state so the
        /// two fields toggle independently.
        /// </summary>
        private void ToggleConfirmPasswordVisibility()
        {
            if (_confirmPasswordVisibility)
            {
                _confirmPasswordVisibility = false;
                _confirmPasswordInputIcon = Icons.Material.Filled.VisibilityOff;
                _confirmPasswordInput = InputType.Password;
            }
            else
            {
                _confirmPasswordVisibility = true;
                _confirmPasswordInputIcon = Icons.Material.Filled.Visibility;
                _confirmPasswordInput = InputType.Text;
            }
        }

        private async Task SubmitAsync()
        {
            var response = await HttpConnector.Post(Globals.ClientEndPoints.Identity.Register, context);
            await response.TryOnSuccessAsync<CommandResult>(
                async result =>
                {
                    // An empty or null Data selects the immediate-success message; any non-empty
                    // value selects the email-confirmation message.
                    var message = string.IsNullOrEmpty(result.Data)
                        ? "Registration was successful. You can now can close this window"
                        : "Registration has completed but requires email confirmation before login. "
                          + "The confirmation link needs to be clicked within 7 days. "
                          + "The email confirmation link should arrive shortly. The link can be sent again from the login form if it expires";

                    NotifyService.Success(message);
                },
                NotifyService.OnError
            );
        }

        private async Task UploadFiles(InputFileChangeEventArgs e)
        {
            var file = e.File;
            if (file != null)
            {
                var extension = Path.GetExtension(e.File.Name);
                var format = "image/png";
                // The browser resizes the image to fit within 300 by 300 pixels, keeping its
                // aspect ratio, and re-encodes it as PNG.
                var imageFile = await e.File.RequestImageFileAsync(format, 300, 300);
                var buffer = new byte[imageFile.Size];
                // Without an argument, OpenReadStream allows at most 512,000 bytes, so a larger
                // resized image makes the read throw.
                await using var stream = imageFile.OpenReadStream();
                await stream.ReadExactlyAsync(buffer);
                // Yields a string of the form data:image/png;base64, followed by the encoded
                // bytes; the extension stored next comes from the original file name, not the PNG
                // format.
                context.ProfilePictureDataURL = $"data:{format};base64,{Convert.ToBase64String(buffer)}";
                context.Extension = extension;
            }
        }
    }
}
