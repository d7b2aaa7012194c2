/*
 * Bodies and answers of the identity endpoints: sign-in credentials, a registration with its
 * confirmation choice, the registration settings and the issued token.
 */
namespace DroneCharts.Application.Requests.Identity
{
    public class TokenRequest
    {
        public string Email { get; set; }

        public string Password { get; set; }
    }

    public class RegisterUserCommand
    {
        public string Email { get; set; }

        public string Password { get; set; }

        /// <summary>
        /// UserStore.Register refuses the request unless this equals Password exactly.
        /// </summary>
        public string ConfirmPassword { get; set; }

        public string Role { get; set; }

        public string ProfilePictureDataURL { get; set; }

        public string Extension { get; set; }

        public bool AutoConfirmEmail { get; set; }
    }

    public class UploadResponse
    {
        public string Message { get; set; }
    }
}

namespace DroneCharts.Application.Responses.Identity
{
    public class GetRegistrationSettingsResponse
    {
        public bool AutoConfirmEmail { get; set; }
    }

    public class TokenResponse
    {
        /// <summary>
        /// The signed JWT produced by UserStore.CreateToken.
        /// </summary>
        public string Token { get; set; }
    }

    /// <summary>The answer to a command: Data carries what the caller needs next (for a registration, the confirmation link, if any).</summary>
    public class CommandResult
    {
        public string Data { get; set; }
    }
}
