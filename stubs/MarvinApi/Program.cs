// Stand-in for the product's backend API and the Azure AD B2C sign-in (see README).
using MarvinApi.Auth;
using MarvinApi.Data;
using MarvinApi.Endpoints;
using Microsoft.AspNetCore.Authentication;

var builder = WebApplication.CreateBuilder(args);
builder.Services.AddSingleton<Store>();
builder.Services.AddSingleton<ILoggerProvider, StoreLoggerProvider>();
builder.Services.AddCors(o => o.AddDefaultPolicy(p => p.WithOrigins("http://localhost:5080").AllowAnyHeader().AllowAnyMethod()));
builder.Services.AddAuthentication(BearerHandler.SchemeName)
    .AddScheme<AuthenticationSchemeOptions, BearerHandler>(BearerHandler.SchemeName, null);
builder.Services.AddAuthorization();

var app = builder.Build();
app.UseCors();
app.UseAuthentication();
app.UseAuthorization();

app.MapSignIn();
app.MapPeople();
app.MapCourses();

app.Run();

public partial class Program { }
