// Exemple : une application web démarrée par la bibliothèque.
// Example: a web application started through the library.
using System.Security.Claims;

using GallaTor.Extensions;
using GallaTor.Security;
using GallaTor.Serilog;
using GallaTor.Web;
using GallaTor.Web.Hosting;

using Microsoft.AspNetCore.Authentication.BearerToken;
using Microsoft.Extensions.Options;

// The login endpoint writes the user id under this claim type and the catch-all endpoint reads it
// back, so both use the same ClaimId.
var userClaim = new ClaimId(ClaimTypes.NameIdentifier);

// The RegisterServices callback gets the LoggedWebApplicationBuilder and adds the bearer-token
// scheme that the sign-in below issues tokens for.
var app = WebApplication.CreateBuilder(args)
    .Setup(new SerilogFactory())
    .AddSerilog(null)
    .SetupWebServer()
    .RegisterServices(builder => builder.ApplicationBuilder.Services.AddAuthentication().AddBearerToken())
    .Build();

// HTTPS redirection is added only when the bound WebServerSettings ask for it.
if (app.Services.GetRequiredService<IOptions<WebServerSettings>>().Value.RedirectToHttps)
{
    app.UseHttpsRedirection();
}

// For example, POST /login/42 signs in a principal whose claim holds "42"; the int constraint
// keeps non-numeric ids off this route.
app.MapPost("/login/{id:int}", (int id) => Results.SignIn(
    new ClaimsPrincipal(new ClaimsIdentity([new Claim(userClaim.CId, id.ToString())], BearerTokenDefaults.AuthenticationScheme))));

// Every other GET echoes the full request URL and the id read from the claim.
app.MapGet("/{**path}", (HttpContext context) => new
{
    fullPath = context.Request.GetFullPath(),
    userId = context.GetCurrentUserId(userClaim)?.Value,
});

app.Run();
