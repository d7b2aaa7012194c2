/*
 * Keeps registered users in memory and signs tokens for them. Register checks the request, hashes
 * the password and adds the user under the trimmed e-mail, compared without regard to case. Unless
 * e-mail is auto-confirmed, the user gets a random confirmation code, and ConfirmEmail must match
 * it before CreateToken will sign the user in. CreateToken checks the password hash, then the
 * confirmation, and signs with a key made when the store is created and never saved, so a new
 * store cannot reproduce earlier signatures.
 */
using DroneCharts.Application.Requests.Identity;
using Microsoft.AspNetCore.Identity;
using Microsoft.IdentityModel.JsonWebTokens;
using Microsoft.IdentityModel.Tokens;
using System.Collections.Concurrent;
using System.Security.Claims;
using System.Security.Cryptography;

namespace DroneCharts.Server.Identity
{
    public class User
    {
        public string Email { get; set; }

        public string PasswordHash { get; set; }

        public string Role { get; set; }

        public string ProfilePictureDataURL { get; set; }

        public bool EmailConfirmed { get; set; }

        public string ConfirmationCode { get; set; }
    }

    /// <summary>The registered users, kept while the server runs, and the tokens that sign them in.</summary>
    public class UserStore
    {
        private readonly ConcurrentDictionary<string, User> _users = new(StringComparer.OrdinalIgnoreCase);
        private readonly PasswordHasher<User> _hasher = new();
        /// <summary>
        /// 32 random bytes drawn once for each store instance.
        /// </summary>
        private readonly SymmetricSecurityKey _signingKey = new(RandomNumberGenerator.GetBytes(32));

        /// <summary>Keeps a new user; the error message when the request is refused, else null.</summary>
        public string Register(RegisterUserCommand request, bool autoConfirmEmail, out User user)
        {
            // Stays null on every refusal, so callers read user only when the returned message is
            // null.
            user = null;
            if (string.IsNullOrWhiteSpace(request.Email))
            {
                return "E-mail is required.";
            }
            if (string.IsNullOrEmpty(request.Password))
            {
                return "Password is required.";
            }
            if (request.Password != request.ConfirmPassword)
            {
                return "Passwords do not match.";
            }

            // The code is 16 random bytes written as 32 hex characters. It is null when
            // auto-confirmed, and ConfirmEmail never matches a null code.
            var candidate = new User
            {
                Email = request.Email.Trim(),
                Role = request.Role,
                ProfilePictureDataURL = request.ProfilePictureDataURL,
                EmailConfirmed = autoConfirmEmail,
                ConfirmationCode = autoConfirmEmail ? null : Convert.ToHexString(RandomNumberGenerator.GetBytes(16))
            };
            // Hashed before the add, so a stored user always has a hash; for a duplicate e-mail
            // the hash is computed and then dropped.
            candidate.PasswordHash = _hasher.HashPassword(candidate, request.Password);
            // TryAdd refuses an e-mail already present, ignoring case, also when two registrations
            // of it arrive at once.
            if (!_users.TryAdd(candidate.Email, candidate))
            {
                return $"E-mail {candidate.Email} is already registered.";
            }
            user = candidate;
            return null;
        }

        public bool ConfirmEmail(string email, string code)
        {
            // A null e-mail is looked up as empty, which Register never stores. The code is not
            // cleared, so confirming again with the same code still returns true.
            if (_users.TryGetValue(email ?? string.Empty, out var user) && user.ConfirmationCode != null && user.ConfirmationCode == code)
            {
                user.EmailConfirmed = true;
                return true;
            }
            return false;
        }

        /// <summary>A signed token with the user's name, e-mail and role; the error message when the credentials are refused.</summary>
        public string CreateToken(TokenRequest request, out string token)
        {
            token = null;
            // An unknown e-mail and a wrong password give the same message. A SuccessRehashNeeded
            // result counts as a match here.
            if (!_users.TryGetValue(request.Email ?? string.Empty, out var user)
                || _hasher.VerifyHashedPassword(user, user.PasswordHash, request.Password ?? string.Empty) == PasswordVerificationResult.Failed)
            {
                return "Invalid e-mail or password.";
            }
            // Checked only after the password, so the "not confirmed" message appears only when
            // the password was right.
            if (!user.EmailConfirmed)
            {
                return "E-mail is not confirmed yet.";
            }

            // Name and email claims both hold the e-mail, and role is empty when the user has
            // none. The token expires seven days after issue and is signed with HMAC-SHA256.
            token = new JsonWebTokenHandler().CreateToken(new SecurityTokenDescriptor
            {
                Subject = new ClaimsIdentity(new[] { new Claim("name", user.Email), new Claim("email", user.Email), new Claim("role", user.Role ?? string.Empty) }),
                Expires = DateTime.UtcNow.AddDays(7),
                SigningCredentials = new SigningCredentials(_signingKey, SecurityAlgorithms.HmacSha256)
            });
            return null;
        }
    }
}
