namespace GallaTor.Web.Hosting;

using System;
using System.Net;

using GallaTor.Hosting;
using GallaTor.Serilog;

using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Server.Kestrel.Core;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

using global::Serilog;
using global::Serilog.Events;

public static class SetupWebApplication
{
    // -----------------------------------------------------------------------
    // Setup
    // -----------------------------------------------------------------------
    public static LoggedWebApplicationBuilder Setup(this WebApplicationBuilder builder, ILoggerFactory loggerFactory)
    {
        ArgumentNullException.ThrowIfNull(builder);
        ArgumentNullException.ThrowIfNull(loggerFactory);

        var logger = loggerFactory.CreateLogger("Setup");
        logger.LogInformation("Begin Setting Up WebApplication");

        // Lecture des secrets de configuration en premier
        StartupHelpers.AddConfigurationWithSecrets(builder.Configuration, builder.Environment, loggerFactory);

        logger.LogInformation("Adding FileSystem for running machine");
        StartupHelpers.AddFileSystem(builder.Services);

        logger.LogInformation("Adding HttpContextAccessor");
        builder.Services.AddHttpContextAccessor();

        logger.LogInformation("Finished Setting Up WebApplication");
        // The builder and the same logger factory are carried together so the chained steps log
        // through one factory.
        return new LoggedWebApplicationBuilder(builder, loggerFactory);
    }

    // -----------------------------------------------------------------------
    // WebServer
    // -----------------------------------------------------------------------
    public static LoggedWebApplicationBuilder SetupWebServer(this LoggedWebApplicationBuilder builder)
    {
        ArgumentNullException.ThrowIfNull(builder);

        var logger = builder.LoggerFactory.CreateLogger("SetupWebServer");

        var env = builder.ApplicationBuilder.Environment;
        var configuration = builder.ApplicationBuilder.Configuration;

        logger.LogInformation("Begin Setting Up Kestrel WebServer");

        // On utilise un objet settings pour adapter les ports à ceux définis dans
        // les settings de l'application
        //
        // Using a settings object to adapt the ports to the settings defined in
        // the application.
        logger.LogInformation("Register WebServer Settings");
        // This registers the settings for injection later. Kestrel needs the ports now, so the
        // same section is also bound by hand below.
        builder.MapSettings<WebServerSettings>("WebServer");

        logger.LogInformation("Setup Kestrel WebServer");
        var webServerSettings = new WebServerSettings();
        // The ports are read once here. Later configuration reloads do not change the listeners.
        configuration.GetSection("WebServer").Bind(webServerSettings);

        // Configuration du serveur web pour se mettre à l'écoute sur toutes les IPv4
        // de la machine, ou seulement localhost en développement.
        //
        // Configuring the web server to listen on all of the machine's IPv4 addresses,
        // or on localhost only in development.
        builder.ApplicationBuilder.WebHost.ConfigureKestrel((context, serverOptions) =>
        {
            // Seulement les IP V4
            var listenAddress = IPAddress.Any;

            // En dev uniquement localhost
            if (env.IsDevelopment())
            {
                // Loopback is the IPv4 loopback only, so development gets no IPv6 endpoint, just
                // like IPAddress.Any in other environments.
                listenAddress = IPAddress.Loopback;
            }

            // A port of zero or below, including an absent key, adds no endpoint of that kind. If
            // both are unset, no explicit Listen is made here.
            if (webServerSettings.HttpPort > 0)
            {
                serverOptions.Listen(listenAddress, webServerSettings.HttpPort);
            }

            if (webServerSettings.HttpsPort > 0)
            {
                serverOptions.Listen(listenAddress, webServerSettings.HttpsPort, listenOptions =>
                {
                    // No certificate is given, so Kestrel's default server certificate is used.
                    // Startup fails if none is available.
                    listenOptions.UseHttps();
                });
            }
        });

        logger.LogInformation("Finished Setting Up Kestrel WebServer");
        return builder;
    }

    /// <summary>
    /// Add Serilog with sinks defined in the appsettings.
    /// </summary>
    /// <param name="builder">The LoggedWebApplicationBuilder.</param>
    /// <param name="additionnalLoggerConfiguration">Allow to add additionnal serilog configuration before building the logger.</param>
    /// <returns>The builder, for chaining.</returns>
    public static LoggedWebApplicationBuilder AddSerilog(this LoggedWebApplicationBuilder builder, Action<LoggerConfiguration, SerilogSinks, LogEventLevel>? additionnalLoggerConfiguration)
    {
        ArgumentNullException.ThrowIfNull(builder);

        var applicationBuilder = builder.ApplicationBuilder;

        // The factory passed to Setup must be a SerilogFactory, otherwise this cast throws
        // InvalidCastException.
        SerilogStartupHelpers.SetupSerilog((SerilogFactory)builder.LoggerFactory, applicationBuilder.Services, applicationBuilder.Configuration, additionnalLoggerConfiguration);

        return builder;
    }

    // -----------------------------------------------------------------------
    // Settings
    // -----------------------------------------------------------------------
    public static LoggedWebApplicationBuilder MapSettings<TSettings>(this LoggedWebApplicationBuilder builder, string section)
        where TSettings : class, IApplicationSettings
    {
        ArgumentNullException.ThrowIfNull(builder);
        ArgumentNullException.ThrowIfNull(section);

        var applicationBuilder = builder.ApplicationBuilder;

        StartupHelpers.MapSectionToSettings<TSettings>(applicationBuilder.Services, applicationBuilder.Configuration, section, builder.LoggerFactory);

        return builder;
    }

    // -----------------------------------------------------------------------
    // Services
    // -----------------------------------------------------------------------

    /// <summary>
    /// Execute code to register services in the container.
    /// using builder.Services.AddXXXX().
    /// </summary>
    public static LoggedWebApplicationBuilder RegisterServices(this LoggedWebApplicationBuilder builder, Action<LoggedWebApplicationBuilder> registerServices)
    {
        ArgumentNullException.ThrowIfNull(builder);
        ArgumentNullException.ThrowIfNull(registerServices);

        var logger = builder.LoggerFactory.CreateLogger("RegisterServices");
        // Counting before and after measures the net number of descriptors the callback added.
        // Removals or replacements make the logged figure smaller, possibly zero or negative.
        var servicesBeforeCount = builder.ApplicationBuilder.Services.Count;

        logger.LogInformation("Begin Setting Up Services");

        // Permet de configurer les services / Allow to setup services
        registerServices(builder);

        var servicesAfterCount = builder.ApplicationBuilder.Services.Count;

        logger.LogInformation("Finished Setting Up Services : {nb} services were added.", servicesAfterCount - servicesBeforeCount);

        return builder;
    }

    // -----------------------------------------------------------------------
    // Construction
    // -----------------------------------------------------------------------
    public static WebApplication Build(this LoggedWebApplicationBuilder builder)
    {
        ArgumentNullException.ThrowIfNull(builder);

        var logger = builder.LoggerFactory.CreateLogger("Build");
        logger.LogInformation("Building WebApplication");

        // A WebApplicationBuilder can be built only once. A second call on the same builder
        // throws.
        return builder.ApplicationBuilder.Build();
    }
}
