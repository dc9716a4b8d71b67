namespace GallaTor.Serilog;

using global::Serilog;
using global::Serilog.Events;

using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

public static class SerilogStartupHelpers
{
    /// <summary>
    /// Construit le logger décrit par la section "Serilog" (Sinks, MinimumLevel, FilePath), le donne
    /// à la fabrique et enregistre celle-ci comme ILoggerFactory de l'application.
    /// Builds the logger the "Serilog" section describes, hands it to the factory and registers
    /// the factory as the application's ILoggerFactory.
    /// </summary>
    public static void SetupSerilog(SerilogFactory factory, IServiceCollection services, IConfiguration configuration, Action<LoggerConfiguration, SerilogSinks, LogEventLevel>? additionnalLoggerConfiguration)
    {
        ArgumentNullException.ThrowIfNull(factory);
        ArgumentNullException.ThrowIfNull(services);
        ArgumentNullException.ThrowIfNull(configuration);

        var section = configuration.GetSection("Serilog");
        // If a key is absent, Sinks falls back to Console and MinimumLevel to Information.
        var sinks = section.GetValue("Sinks", SerilogSinks.Console);
        var minLevel = section.GetValue("MinimumLevel", LogEventLevel.Information);

        var loggerConfiguration = new LoggerConfiguration().MinimumLevel.Is(minLevel);
        // With None, nothing is written unless the callback adds a sink.
        if (sinks.HasFlag(SerilogSinks.Console))
        {
            loggerConfiguration.WriteTo.Console();
        }

        if (sinks.HasFlag(SerilogSinks.File))
        {
            loggerConfiguration.WriteTo.File(section.GetValue("FilePath", "logs/log.txt")!);
        }

        // The callback runs after the built-in sinks and before CreateLogger, so anything it adds
        // ends up in the final logger.
        additionnalLoggerConfiguration?.Invoke(loggerConfiguration, sinks, minLevel);

        factory.UseLogger(loggerConfiguration.CreateLogger());
        // The caller's own instance is registered, so the container does not dispose it. The
        // caller owns its disposal.
        services.AddSingleton<ILoggerFactory>(factory);
    }
}
