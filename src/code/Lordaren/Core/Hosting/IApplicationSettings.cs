namespace GallaTor.Hosting;

/// <summary>
/// Marque une classe de settings liée à une section de configuration.
/// Marks a settings class bound to a configuration section.
/// </summary>
public interface IApplicationSettings
{
}
