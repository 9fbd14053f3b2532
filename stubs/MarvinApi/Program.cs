// Stand-in for the product's backend API and the Azure AD B2C sign-in (see README).
var builder = WebApplication.CreateBuilder(args);
var app = builder.Build();
app.Run();

public partial class Program { }
