using Microsoft.AspNetCore.Authorization;

namespace POS.Persistence.Helpers.Filters;

/// <summary>
/// Met when the user holds a "Permission" claim whose value is this permission's name.
/// </summary>
public class PermissionRequirement : IAuthorizationRequirement
{
    public PermissionRequirement(string permission)
    {
        Permission = permission;
    }

    public string Permission { get; }
}
