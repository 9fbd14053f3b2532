// Stands in for the backend's Azure AD B2C JWT bearer authentication: accepts the tokens of Tokens.cs.
using System.Text.Encodings.Web;
using Microsoft.AspNetCore.Authentication;
using Microsoft.Extensions.Options;

namespace MarvinApi.Auth;

public class BearerHandler(IOptionsMonitor<AuthenticationSchemeOptions> options, ILoggerFactory logger, UrlEncoder encoder)
    : AuthenticationHandler<AuthenticationSchemeOptions>(options, logger, encoder)
{
    public const string SchemeName = "Bearer";

    protected override Task<AuthenticateResult> HandleAuthenticateAsync()
    {
        var header = Request.Headers.Authorization.ToString();
        if (!header.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase))
            return Task.FromResult(AuthenticateResult.NoResult());
        var user = Tokens.ReadAccessToken(header["Bearer ".Length..].Trim(), SchemeName);
        return Task.FromResult(user == null
            ? AuthenticateResult.Fail("Invalid or expired token")
            : AuthenticateResult.Success(new AuthenticationTicket(user, SchemeName)));
    }
}
