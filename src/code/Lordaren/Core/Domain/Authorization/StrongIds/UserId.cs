namespace GallaTor.Domain.Authorization.StrongIds;

/// <summary>
/// Identifiant fort d'un utilisateur / Strong id of a user.
/// </summary>
public record UserId(int Value);
