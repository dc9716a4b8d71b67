namespace GallaTor.Serilog;

using global::Serilog;
using global::Serilog.Extensions.Logging;

using Microsoft.Extensions.Logging;

/// <summary>
/// ILoggerFactory sur Serilog : écrit sur la console jusqu'à ce que SetupSerilog lui donne son logger.
/// ILoggerFactory over Serilog: writes to the console until SetupSerilog hands it its logger.
/// </summary>
public sealed class SerilogFactory : ILoggerFactory
{
    /// <summary>
    /// Console-only logger, so setup messages show before configuration is read. The true flag
    /// makes this factory dispose that logger.
    /// </summary>
    private SerilogLoggerFactory factory = new(new LoggerConfiguration().WriteTo.Console().CreateLogger(), true);

    /// <summary>
    /// Les loggers créés ensuite écrivent dans ce logger / Loggers created from now on write to this logger.
    /// </summary>
    public void UseLogger(global::Serilog.ILogger logger)
    {
        ArgumentNullException.ThrowIfNull(logger);

        var previous = factory;
        // The factory is swapped before the old one is disposed. Providers added to the old
        // factory are not carried over.
        factory = new SerilogLoggerFactory(logger, true);
        previous.Dispose();
    }

    public void AddProvider(ILoggerProvider provider) => factory.AddProvider(provider);

    public Microsoft.Extensions.Logging.ILogger CreateLogger(string categoryName) => factory.CreateLogger(categoryName);

    public void Dispose() => factory.Dispose();
}
