/*
 * Authenticates requests from the Authorization header. A header with the Basic scheme is decoded
 * into an email and a password, which are checked through IAuthService. A match becomes a
 * principal that carries the user's id. A request with no Basic header gets NoResult, so it stays
 * anonymous. Wrong credentials or an inactive account fail.
 */
using System;
using System.Net.Http.Headers;
using System.Security.Claims;
using System.Text;
using System.Text.Encodings.Web;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authentication;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using CyveVia.Services;

namespace CyveVia.Auth
{
    // HTTP Basic authentication (email:password); the signed-in user gets the claim "GebruikerID".
    public class BasicAuthenticationHandler : AuthenticationHandler<AuthenticationSchemeOptions>
    {
        public const string SchemeName = "Basic";
        private readonly IAuthService _authService;

        public BasicAuthenticationHandler(IOptionsMonitor<AuthenticationSchemeOptions> options, ILoggerFactory logger, UrlEncoder encoder, IAuthService authService)
            : base(options, logger, encoder)
        {
            _authService = authService;
        }

        protected override Task<AuthenticateResult> HandleAuthenticateAsync()
        {
            if (!AuthenticationHeaderValue.TryParse(Request.Headers.Authorization, out var header) || header.Scheme != SchemeName)
                return Task.FromResult(AuthenticateResult.NoResult());

            // The split is limited to two parts, so a password that contains ':' stays whole:
            // "u:x:y" gives "u" and "x:y".
            var credentials = Encoding.UTF8.GetString(Convert.FromBase64String(header.Parameter)).Split(':', 2);
            var gebruiker = _authService.Authenticate(credentials[0], credentials[1]);
            // An inactive user fails here even with the right password, so an archived account
            // cannot call protected endpoints.
            if (gebruiker == null || !gebruiker.Actief)
                return Task.FromResult(AuthenticateResult.Fail("Email of wachtwoord is incorrect."));

            var identity = new ClaimsIdentity(new[] {new Claim("GebruikerID", gebruiker.Id.ToString())}, SchemeName);
            return Task.FromResult(AuthenticateResult.Success(new AuthenticationTicket(new ClaimsPrincipal(identity), SchemeName)));
        }
    }
}
