/*
 * Lets ASP.NET Core Identity manage roles by storing each role as a UserType record in the Peach
 * database context. Lookups read a UserType and build a fresh IdentityRole from it in
 * MapToIdentityRole. Create, update and delete turn the IdentityRole back into UserType changes.
 * Role IDs travel as the decimal text of the integer UserType ID. The getters and setters only
 * read or write the IdentityRole object.
 */
using Microsoft.AspNetCore.Identity;
using Peach.Core.DatabaseContext;

using PeachEntityFramework.Core;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;


/// <summary>
/// Custom role store.
/// Adapts UserType (from Peach.Core) to ASP.NET Core Identity role management.
/// </summary>
public class CustomRoleStore : IRoleStore<IdentityRole>
{
    /// <summary>
    /// Context whose UserTypes set holds the roles this store reads and writes; it is supplied by
    /// the caller and kept for the store's lifetime.
    /// </summary>
    private readonly IPeachCoreDBContext _context;

    /// <summary>
    /// Initializes a new instance of the CustomRoleStore.
    /// </summary>
    /// <param name="context">Database context for user role operations.</param>
    public CustomRoleStore(IPeachCoreDBContext context)
    {
        _context = context;
    }

    /// <inheritdoc/>
    public Task<IdentityRole> FindByIdAsync(string roleId, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        // Identity passes IDs as strings, and text that is not an integer, such as "abc", cannot
        // name a UserType, so the lookup returns null instead of throwing.
        if (!int.TryParse(roleId, out int id))
        {
            return Task.FromResult<IdentityRole?>(null);
        }

        var userType = _context.UserTypes.Get(id);
        if (userType == null)
        {
            return Task.FromResult<IdentityRole?>(null);
        }

        return Task.FromResult<IdentityRole?>(MapToIdentityRole(userType));
    }

    /// <inheritdoc/>
    public Task<IdentityRole> FindByNameAsync(string normalizedRoleName, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        // Upper-cases each stored name and compares it with the already normalized input, so a
        // UserType named "Admin" is found with "ADMIN".
        var userType = _context.UserTypes.FirstOrDefault(u => u.Name.ToUpper() == normalizedRoleName);
        if (userType == null)
        {
            return Task.FromResult<IdentityRole?>(null);
        }

        return Task.FromResult<IdentityRole?>(MapToIdentityRole(userType));
    }

    /// <inheritdoc/>
    public async Task<IdentityResult> CreateAsync(IdentityRole role, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        // A new UserType gets the text "[]" for its access rights and an empty default dashboard
        // template; only the name comes from the role.
        var userType = new UserType
        {
            Name = role.Name,
            AccessRight = "[]",
            DefaultDashboardTemplate = ""
        };

        _context.UserTypes.Add(userType);
        // Copies the UserType's integer ID into role.Id as text, the same form that FindByIdAsync
        // and UpdateAsync parse back.
        role.Id = userType.ID.ToString();

        return IdentityResult.Success;
    }

    /// <inheritdoc/>
    public async Task<IdentityResult> UpdateAsync(IdentityRole role, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        if (!int.TryParse(role.Id, out int id))
        {
            return IdentityResult.Failed(new IdentityError { Description = "Invalid Role ID" });
        }

        var userType = _context.UserTypes.Get(id);
        if (userType == null)
        {
            return IdentityResult.Failed(new IdentityError { Description = "Role not found" });
        }

        // Only the name is written back, because NormalizedName is not stored and lookups derive
        // it from Name with ToUpper.
        userType.Name = role.Name;
        _context.UserTypes.Update(userType);

        return IdentityResult.Success;
    }

    /// <inheritdoc/>
    public async Task<IdentityResult> DeleteAsync(IdentityRole role, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        // The method returns Success both when the ID does not parse and when no record matches
        // it.
        if (int.TryParse(role.Id, out int id))
        {
            var userType = _context.UserTypes.Get(id);
            if (userType != null)
            {
                _context.UserTypes.Remove(userType);
            }
        }

        return IdentityResult.Success;
    }

    /// <inheritdoc/>
    public Task<string> GetRoleIdAsync(IdentityRole role, CancellationToken cancellationToken)
    {
        return Task.FromResult(role.Id);
    }

    /// <inheritdoc/>
    public Task<string> GetRoleNameAsync(IdentityRole role, CancellationToken cancellationToken)
    {
        return Task.FromResult(role.Name);
    }

    /// <inheritdoc/>
    public Task SetRoleNameAsync(IdentityRole role, string roleName, CancellationToken cancellationToken)
    {
        // Changes only the in-memory IdentityRole, and the name is stored only by a later
        // CreateAsync or UpdateAsync call.
        role.Name = roleName;
        return Task.CompletedTask;
    }

    /// <inheritdoc/>
    public Task<string> GetNormalizedRoleNameAsync(IdentityRole role, CancellationToken cancellationToken)
    {
        return Task.FromResult(role.NormalizedName);
    }

    /// <inheritdoc/>
    public Task SetNormalizedRoleNameAsync(IdentityRole role, string? normalizedName, CancellationToken cancellationToken)
    {
        role.NormalizedName = normalizedName;
        return Task.CompletedTask;
    }

    /// <summary>
    /// Maps UserType to IdentityRole.
    /// </summary>
    private IdentityRole MapToIdentityRole(UserType userType)
    {
        // Rebuilds the normalized name from Name each time, so "Editor" gives "EDITOR", the same
        // comparison that FindByNameAsync uses.
        return new IdentityRole
        {
            Id = userType.ID.ToString(),
            Name = userType.Name,
            NormalizedName = userType.Name.ToUpper()
        };
    }

    /// <inheritdoc/>
    public void Dispose()
    {
        // No cleanup needed for database context
    }
}
