using Peach.Core.DatabaseContext;
using Peach.Core.Interfaces;

namespace Peach.Core.Services;

/// <summary>The single sign-on providers a user may sign in with: the active rows.</summary>
public class AuthProviderService : IAuthProviderService
{
    private readonly IPeachCoreDBContext _context;

    public AuthProviderService(IPeachCoreDBContext context) => _context = context;

    public IEnumerable<OidcProviderConfig> GetActiveProviders() => _context.OidcProviderConfigs.Where(p => p.IsActive).ToList();
}
