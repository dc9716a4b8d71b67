/*
 * Each test builds a WebApplication through Create, which writes the given JSON into a fresh
 * temporary content root, optionally with a secrets file, and calls Setup with a SerilogFactory.
 * The tests then extend the builder chain and check the built app's configuration, services, log
 * output or a live HTTP response. The last two tests need no host and call the extensions directly
 * on a DefaultHttpContext.
 */
namespace GallaTor.Tests;

using System.IO.Abstractions;
using System.Net;
using System.Net.Sockets;
using System.Security.Claims;

using GallaTor.Domain.Authorization.StrongIds;
using GallaTor.Extensions;
using GallaTor.Security;
using GallaTor.Serilog;
using GallaTor.Web;
using GallaTor.Web.Hosting;

using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

using global::Serilog.Events;

using Xunit;

public class WebApplicationTests
{
    /// <summary>
    /// Each call gets its own temporary directory, so tests never share settings files.
    /// </summary>
    private static LoggedWebApplicationBuilder Create(string appSettings, SerilogFactory? factory = null, string environment = "Production", string? secrets = null)
    {
        var root = Directory.CreateTempSubdirectory().FullName;
        File.WriteAllText(Path.Combine(root, "appsettings.json"), appSettings);
        if (secrets != null)
        {
            File.WriteAllText(Path.Combine(root, "appsettings.secrets.json"), secrets);
        }

        // The content root points settings and secrets lookup at that directory.
        var options = new WebApplicationOptions { ContentRootPath = root, EnvironmentName = environment };
        return WebApplication.CreateBuilder(options).Setup(factory ?? new SerilogFactory());
    }

    [Fact]
    public void Setup_ReadsSecretsAndRegistersServices()
    {
        // Both files set Key and the secrets value is expected, so the secrets file has to be read
        // after appsettings.json.
        var app = Create("""{"Key":"public"}""", secrets: """{"Key":"secret"}""").Build();

        Assert.Equal("secret", app.Configuration["Key"]);
        Assert.NotNull(app.Services.GetService<IFileSystem>());
        Assert.NotNull(app.Services.GetService<IHttpContextAccessor>());
    }

    [Fact]
    public void AddSerilog_WritesToConfiguredFile()
    {
        var log = Path.Combine(Directory.CreateTempSubdirectory().FullName, "log.txt");
        var factory = new SerilogFactory();
        (SerilogSinks, LogEventLevel)? received = null;

        // The triple-dollar raw string keeps the JSON braces literal while {{{log}}} inserts the
        // path; with Sinks set to File alone, nothing goes to the console.
        var app = Create($$$"""{"Serilog":{"Sinks":"File","MinimumLevel":"Warning","FilePath":"{{{log}}}"}}""", factory)
            .AddSerilog((_, sinks, level) => received = (sinks, level))
            .Build();
        app.Services.GetRequiredService<ILoggerFactory>().CreateLogger("Test").LogWarning("logged through serilog");
        // Disposing the factory disposes the Serilog logger it holds, which closes the file sink
        // so the read below sees the written text.
        factory.Dispose();

        Assert.Equal((SerilogSinks.File, LogEventLevel.Warning), received);
        Assert.Contains("logged through serilog", File.ReadAllText(log));
    }

    [Fact]
    public async Task SetupWebServer_ListensOnConfiguredPort()
    {
        // Binding to port 0 makes the OS choose a free port, which is freed again and passed to
        // the web server.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();

        var app = Create($$$"""{"WebServer":{"HttpPort":{{{port}}},"RedirectToHttps":true}}""", environment: "Development").SetupWebServer().Build();
        app.MapGet("/", () => "up");
        await app.StartAsync();

        using var client = new HttpClient();
        // Plain HTTP still answers with RedirectToHttps true, because this app never adds the
        // redirection middleware; the setting is only read back below.
        Assert.Equal("up", await client.GetStringAsync($"http://127.0.0.1:{port}/"));
        var settings = app.Services.GetRequiredService<IOptions<WebServerSettings>>().Value;
        Assert.Equal((port, true), (settings.HttpPort, settings.RedirectToHttps));
        await app.StopAsync();
    }

    [Fact]
    public void RegisterServices_AddsCallbackServices()
    {
        var claimId = new ClaimId("registered");

        var app = Create("{}").RegisterServices(builder => builder.ApplicationBuilder.Services.AddSingleton(claimId)).Build();

        Assert.Same(claimId, app.Services.GetService<ClaimId>());
    }

    [Fact]
    public void GetCurrentUserId_ReadsTheClaim()
    {
        var claimId = new ClaimId(ClaimTypes.NameIdentifier);
        var context = new DefaultHttpContext();

        // With no claim, the lookup gives null; once the claim holds "42" it becomes UserId(42),
        // and a null context throws.
        Assert.Null(context.GetCurrentUserId(claimId));
        context.User = new ClaimsPrincipal(new ClaimsIdentity([new Claim(claimId.CId, "42")]));
        Assert.Equal(new UserId(42), context.GetCurrentUserId(claimId));
        Assert.Throws<ArgumentNullException>(() => ((HttpContext?)null).GetCurrentUserId(claimId));
    }

    [Fact]
    public void GetFullPath_JoinsSchemeHostAndPath()
    {
        var request = new DefaultHttpContext().Request;
        request.Scheme = "https";
        request.Host = new HostString("example.org:8443");

        // With an empty Path, only scheme and host are joined, with no trailing slash.
        Assert.Equal("https://example.org:8443", request.GetFullPath());
        request.Path = "/a/b";
        Assert.Equal("https://example.org:8443/a/b", request.GetFullPath());
    }
}
