/*
 * Reads the user id from the request's principal, returning null when there is no principal or no
 * claim of the given type.
 */
namespace GallaTor.Extensions;

using GallaTor.Domain.Authorization.StrongIds;
using GallaTor.Security;

using Microsoft.AspNetCore.Http;

public static class HttpContextExtensions
{
    /// <summary>
    /// Get the current user id based on the HttpContext.User
    /// </summary>
    public static UserId? GetCurrentUserId(this HttpContext? httpContext, ClaimId claimId)
    {
        ArgumentNullException.ThrowIfNull(httpContext);
        ArgumentNullException.ThrowIfNull(claimId);

        var httpContextUser = httpContext.User;
        if (httpContextUser == null)
        {
            return null;
        }

        // With several claims of this type, only the first is used.
        var userIdClaim = httpContextUser.FindFirst(claimId.CId);
        if (userIdClaim == null)
        {
            return null;
        }

        // int.Parse throws on a non-integer value; "42" yields UserId 42.
        return new UserId(int.Parse(userIdClaim.Value));
    }
}
