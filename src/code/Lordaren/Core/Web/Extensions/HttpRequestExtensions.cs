namespace GallaTor.Extensions;

using Microsoft.AspNetCore.Http;

/// <summary>
/// Classe d'extensions pour les méthodes relatives aux requêtes HTTP.
/// </summary>
public static class HttpRequestExtensions
{
    /// <summary>
    /// Récupère le chemin complet d'une requête web.
    /// </summary>
    /// <param name="httpRequest">Requête web en entrée</param>
    /// <returns>Retourne le chemin complet de la requête web en entrée</returns>
    public static string GetFullPath(this HttpRequest httpRequest)
    {
        ArgumentNullException.ThrowIfNull(httpRequest);

        // Path excludes PathBase and the query string, so neither appears in the result. An empty
        // path gives scheme and host with no trailing slash.
        if (string.IsNullOrEmpty(httpRequest.Path))
        {
            return $"{httpRequest.Scheme}://{httpRequest.Host}";
        }

        return $"{httpRequest.Scheme}://{httpRequest.Host}{httpRequest.Path}";
    }
}
