namespace GallaTor.Hosting;

using System.IO.Abstractions;

using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

/// <summary>
/// Every helper here throws ArgumentNullException when given a null argument.
/// </summary>
public static class StartupHelpers
{
    /// <summary>
    /// Ajoute les fichiers optionnels appsettings.secrets.json et appsettings.{Environment}.secrets.json
    /// de la racine du contenu, après les sources existantes.
    /// Adds the optional secrets files of the content root, after the existing sources.
    /// </summary>
    public static void AddConfigurationWithSecrets(IConfigurationBuilder configuration, IHostEnvironment environment, ILoggerFactory loggerFactory)
    {
        ArgumentNullException.ThrowIfNull(configuration);
        ArgumentNullException.ThrowIfNull(environment);
        ArgumentNullException.ThrowIfNull(loggerFactory);

        loggerFactory.CreateLogger("Setup").LogInformation("Reading secrets for environment {environment}", environment.EnvironmentName);

        // The file is optional, so a missing file is skipped. It is added after the existing
        // sources, so its keys override those of appsettings.json.
        configuration.AddJsonFile(environment.ContentRootFileProvider, "appsettings.secrets.json", true, false);
        // This file comes last and wins over the general secrets file. For example, the
        // environment "Development" reads appsettings.Development.secrets.json.
        configuration.AddJsonFile(environment.ContentRootFileProvider, $"appsettings.{environment.EnvironmentName}.secrets.json", true, false);
    }

    /// <summary>
    /// Enregistre le système de fichiers de la machine / Registers the machine's file system.
    /// </summary>
    public static void AddFileSystem(IServiceCollection services)
    {
        ArgumentNullException.ThrowIfNull(services);

        // A singleton, so every consumer shares one FileSystem instance.
        services.AddSingleton<IFileSystem, FileSystem>();
    }

    /// <summary>
    /// Lie une section de configuration à IOptions&lt;TSettings&gt; / Binds a section to IOptions&lt;TSettings&gt;.
    /// </summary>
    public static void MapSectionToSettings<TSettings>(IServiceCollection services, IConfiguration configuration, string section, ILoggerFactory loggerFactory)
        where TSettings : class, IApplicationSettings
    {
        ArgumentNullException.ThrowIfNull(services);
        ArgumentNullException.ThrowIfNull(configuration);
        ArgumentNullException.ThrowIfNull(section);
        ArgumentNullException.ThrowIfNull(loggerFactory);

        loggerFactory.CreateLogger("MapSettings").LogInformation("Mapping section {section} to {settings}", section, typeof(TSettings).Name);

        // If the section is absent, the settings keep their default values and no error is raised.
        services.Configure<TSettings>(configuration.GetSection(section));
    }
}
