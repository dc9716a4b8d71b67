namespace GallaTor.Web.Hosting;

using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Logging;

/// <summary>
/// Un WebApplicationBuilder et la fabrique de loggers qui journalise sa construction.
/// A WebApplicationBuilder and the logger factory that logs its setup.
/// </summary>
public class LoggedWebApplicationBuilder
{
    /// <summary>
    /// Pairs the builder with the factory that logs its setup, so both pass along as one value. A
    /// null for either throws.
    /// </summary>
    public LoggedWebApplicationBuilder(WebApplicationBuilder applicationBuilder, ILoggerFactory loggerFactory)
    {
        ArgumentNullException.ThrowIfNull(applicationBuilder);
        ArgumentNullException.ThrowIfNull(loggerFactory);

        ApplicationBuilder = applicationBuilder;
        LoggerFactory = loggerFactory;
    }

    public WebApplicationBuilder ApplicationBuilder { get; }

    public ILoggerFactory LoggerFactory { get; }
}
