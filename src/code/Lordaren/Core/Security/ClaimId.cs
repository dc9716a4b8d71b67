namespace GallaTor.Security;

/// <summary>
/// Type de claim à lire / Claim type to read.
/// </summary>
public record ClaimId(string CId);
