// Stands in for the Azure AD B2C endpoints that MSAL.js uses: discovery, keys, authorize (a user picker
// instead of a password form), token (authorization code with PKCE, refresh token) and logout.
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using MarvinApi.Data;
using Microsoft.AspNetCore.WebUtilities;

namespace MarvinApi.Auth;

public static class SignInEndpoints
{
    private const string Base = "/b2c";

    public static void MapSignIn(this WebApplication app)
    {
        var discovery = new
        {
            issuer = Tokens.Issuer,
            authorization_endpoint = Tokens.Authority + "/oauth2/v2.0/authorize",
            token_endpoint = Tokens.Authority + "/oauth2/v2.0/token",
            end_session_endpoint = Tokens.Authority + "/oauth2/v2.0/logout",
            jwks_uri = Tokens.Authority + "/discovery/v2.0/keys",
            response_types_supported = new[] { "code" },
            response_modes_supported = new[] { "query", "fragment" },
            code_challenge_methods_supported = new[] { "S256" },
        };
        // MSAL asks for the first; the second is the plain OpenID Connect location.
        app.MapGet(Base + "/v2.0/.well-known/openid-configuration", () => discovery);
        app.MapGet(Base + "/.well-known/openid-configuration", () => discovery);
        // Tokens are HS256 with a shared key, so there is no public key to publish.
        app.MapGet(Base + "/discovery/v2.0/keys", () => new { keys = Array.Empty<object>() });

        app.MapGet(Base + "/oauth2/v2.0/authorize", (HttpRequest request, Store store) =>
        {
            var q = request.Query;
            // No remembered session: a silent (iframe) sign-in fails at once, as B2C's does without a cookie.
            if (q["prompt"] == "none")
                return Results.Redirect(Reply(q, new() { ["error"] = "login_required", ["state"] = q["state"] }));
            var user = store.Users.FirstOrDefault(u => u.Id.ToString() == q["user"]);
            if (user == null)
                return Results.Content(PickerPage(request, store), "text/html");
            var code = Tokens.CreateGrant("code", new()
            {
                ["user"] = user.Id,
                ["redirect_uri"] = q["redirect_uri"].ToString(),
                ["code_challenge"] = q["code_challenge"].ToString(),
                ["nonce"] = q["nonce"].ToString(),
            }, 300);
            return Results.Redirect(Reply(q, new() { ["code"] = code, ["state"] = q["state"], ["client_info"] = ClientInfo(user) }));
        });

        app.MapPost(Base + "/oauth2/v2.0/token", async (HttpRequest request, Store store) =>
        {
            var form = await request.ReadFormAsync();
            Dictionary<string, JsonElement> grant = null;
            string nonce = null;
            if (form["grant_type"] == "authorization_code")
            {
                grant = Tokens.ReadGrant("code", form["code"]);
                var challenge = Tokens.B64(SHA256.HashData(Encoding.ASCII.GetBytes(form["code_verifier"].ToString())));
                if (grant != null && (grant["redirect_uri"].GetString() != form["redirect_uri"].ToString()
                                      || grant["code_challenge"].GetString() != challenge))
                    grant = null;
                nonce = grant?["nonce"].GetString();
            }
            else if (form["grant_type"] == "refresh_token")
                grant = Tokens.ReadGrant("refresh", form["refresh_token"]);
            else
                return Results.BadRequest(new { error = "unsupported_grant_type" });

            var user = grant == null ? null : store.Users.FirstOrDefault(u => u.Id == grant["user"].GetInt32());
            if (user == null)
                return Results.BadRequest(new { error = "invalid_grant", error_description = "The code or refresh token is invalid or expired." });
            return Results.Json(new
            {
                token_type = "Bearer",
                scope = form["scope"].ToString(),
                expires_in = Tokens.Lifetime,
                access_token = Tokens.CreateAccessToken(user),
                id_token = Tokens.CreateIdToken(user, nonce),
                refresh_token = Tokens.CreateGrant("refresh", new() { ["user"] = user.Id }, 86400),
                client_info = ClientInfo(user),
            });
        });

        app.MapGet(Base + "/oauth2/v2.0/logout", (HttpRequest request) =>
        {
            string target = request.Query["post_logout_redirect_uri"], state = request.Query["state"];
            if (string.IsNullOrEmpty(target))
                return Results.Content("Signed out.");
            return Results.Redirect(string.IsNullOrEmpty(state) ? target : QueryHelpers.AddQueryString(target, "state", state));
        });
    }

    private static string ClientInfo(StoredUser user) =>
        Tokens.B64(JsonSerializer.SerializeToUtf8Bytes(new { uid = Tokens.ObjectId(user), utid = Tokens.TenantId }));

    /// <summary>The redirect back to the app, with the values in the fragment or, if asked, the query.</summary>
    private static string Reply(IQueryCollection q, Dictionary<string, string> values)
    {
        var pairs = string.Join("&", values.Where(v => !string.IsNullOrEmpty(v.Value))
            .Select(v => v.Key + "=" + Uri.EscapeDataString(v.Value)));
        string target = q["redirect_uri"];
        if (q["response_mode"] == "query")
            return target + (target.Contains('?') ? "&" : "?") + pairs;
        return target + "#" + pairs;
    }

    private static string PickerPage(HttpRequest request, Store store)
    {
        var html = new StringBuilder("<!DOCTYPE html><html><head><meta charset=\"utf-8\"><title>Sign in</title></head>"
            + "<body style=\"font-family:sans-serif\"><h1>Sign in</h1><p>Choose a user:</p><ul>");
        foreach (var user in store.Users)
        {
            var href = QueryHelpers.AddQueryString(request.Path + request.QueryString, "user", user.Id.ToString());
            html.Append($"<li><a href=\"{WebUtility.HtmlEncode(href)}\">{WebUtility.HtmlEncode(user.DisplayName)}</a> "
                + $"({WebUtility.HtmlEncode(user.Email)}, {WebUtility.HtmlEncode(user.Role)})</li>");
        }
        return html.Append("</ul></body></html>").ToString();
    }
}
