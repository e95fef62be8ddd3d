/*
 * Sets up the web API: controllers, a MySQL connection per request scope from the CyveVia
 * connection string, the auth service, and Basic as the default authentication scheme.
 * UseAuthentication comes before UseAuthorization, so authorization sees the principal the Basic
 * handler built.
 */
using System.Data;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using MySqlConnector;
using CyveVia.Auth;
using CyveVia.Services;

var builder = WebApplication.CreateBuilder(args);

builder.Services.AddControllers();
builder.Services.AddScoped<IDbConnection>(_ => new MySqlConnection(builder.Configuration.GetConnectionString("CyveVia")));
builder.Services.AddScoped<IAuthService, AuthService>();
builder.Services.AddAuthentication(BasicAuthenticationHandler.SchemeName)
    .AddScheme<AuthenticationSchemeOptions, BasicAuthenticationHandler>(BasicAuthenticationHandler.SchemeName, null);

var app = builder.Build();

app.UseAuthentication();
app.UseAuthorization();
app.MapControllers();

app.Run();
