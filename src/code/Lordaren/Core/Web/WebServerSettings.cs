namespace GallaTor.Web;

using GallaTor.Hosting;

/// <summary>
/// Bound from the "WebServer" section. A port left at zero means that listener is not opened.
/// </summary>
public class WebServerSettings : IApplicationSettings
{
    /// <summary>
    /// Port pour HTTP par défaut
    /// Port for HTTP by default
    /// </summary> 
    public int HttpPort { get; set; }

    /// <summary>
    /// Port pour HTTPS par défaut
    /// Port for HTTPS by default
    /// </summary> 
    public int HttpsPort { get; set; }

    /// <summary>
    /// Indicates if the web site should be accessed in HTTPS only
    /// </summary>
    public bool RedirectToHttps { get; set; }
}
