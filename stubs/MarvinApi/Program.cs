// Stand-in for the product's backend API and the Azure AD B2C sign-in (see README).
using MarvinApi.Auth;
using MarvinApi.Data;
using Microsoft.AspNetCore.Authentication;

var builder = WebApplication.CreateBuilder(args);
builder.Services.AddSingleton<Store>();
builder.Services.AddCors(o => o.AddDefaultPolicy(p => p.WithOrigins("http://localhost:5080").AllowAnyHeader().AllowAnyMethod()));
builder.Services.AddAuthentication(BearerHandler.SchemeName)
    .AddScheme<AuthenticationSchemeOptions, BearerHandler>(BearerHandler.SchemeName, null);
builder.Services.AddAuthorization();

var app = builder.Build();
app.UseCors();
app.UseAuthentication();
app.UseAuthorization();

app.MapSignIn();
// The signed-in user's own record; the user id comes from the bearer token's extension_MarvinUserId claim.
app.MapGet("/api/users/me", (System.Security.Claims.ClaimsPrincipal user, Store store) =>
    store.Users.FirstOrDefault(u => u.Id.ToString() == user.FindFirst("extension_MarvinUserId")?.Value))
    .RequireAuthorization();

app.Run();

public partial class Program { }
