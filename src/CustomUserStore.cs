/*
 * Backs ASP.NET Core Identity with the core database. Each store method maps between the Identity
 * ApplicationUser and the User row, or reads and writes the related login, security key and
 * passkey tables. The user's string Id is the row's integer ID as text, so table lookups parse it
 * back, and several methods throw on a non-numeric Id. Property setters only change the in-memory
 * ApplicationUser; nothing reaches the Users table until CreateAsync or UpdateAsync copy the
 * fields through CopyToRow.
 */
using Microsoft.AspNetCore.Identity;
using Peach.Core.DatabaseContext;
using Peach.Core.Models.Auth;

using PeachEntityFramework.Core;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;


/// <summary>
/// Custom user store.
/// Adapts User (from Peach.Core) to ASP.NET Core Identity user management.
/// </summary>
public class CustomUserStore :
    IUserPasswordStore<ApplicationUser>,
    IUserEmailStore<ApplicationUser>,
    IUserSecurityStampStore<ApplicationUser>,
    // Two-factor sign-in asks every token provider, the phone's among them, whether it can serve.
    IUserPhoneNumberStore<ApplicationUser>,
    IUserTwoFactorStore<ApplicationUser>,
    IUserLoginStore<ApplicationUser>,
    IUserAuthenticatorKeyStore<ApplicationUser>,
    IUserTwoFactorRecoveryCodeStore<ApplicationUser>,
    IUserPasskeyStore<ApplicationUser>
{
    /// <summary>
    /// A user's UserSecurityKey rows: the authenticator key, and one row of this prefix holding the
    /// unused recovery codes joined by ';'.
    /// </summary>
    private const string RecoveryCodesPrefix = "RecoveryCodes:";

    /// <summary>
    /// The store reads and writes tables only through this context and keeps no cache of users.
    /// </summary>
    private readonly IPeachCoreDBContext _context;

    /// <summary>
    /// Initializes a new instance of the CustomUserStore.
    /// </summary>
    /// <param name="context">Database context for user operations.</param>
    public CustomUserStore(IPeachCoreDBContext context)
    {
        _context = context;
    }

    /// <inheritdoc/>
    public Task<IdentityResult> CreateAsync(ApplicationUser user, CancellationToken cancellationToken)
    {
        // Cancellation is checked once before any work; the table calls themselves get no token.
        cancellationToken.ThrowIfCancellationRequested();

        var row = new User();
        // ID is not copied, so the new row's key is the one the table assigns.
        CopyToRow(user, row);
        _context.Users.Add(row);
        // The Id comes from the new row so FindByIdAsync, UpdateAsync and DeleteAsync can parse it
        // back to the integer key.
        user.Id = row.ID.ToString();
        // UserID holds the same key as an int.
        user.UserID = row.ID;

        return Task.FromResult(IdentityResult.Success);
    }

    /// <inheritdoc/>
    public Task<IdentityResult> UpdateAsync(ApplicationUser user, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        // A non-numeric Id or a missing row gives a failed result instead of an exception.
        var row = int.TryParse(user.Id, out int id) ? _context.Users.Get(id) : null;
        if (row == null)
        {
            return Task.FromResult(IdentityResult.Failed(new IdentityError { Description = "User not found" }));
        }

        // CopyToRow overwrites all the non-key mapped columns from the in-memory user, including
        // fields the caller did not change.
        CopyToRow(user, row);
        _context.Users.Update(row);

        return Task.FromResult(IdentityResult.Success);
    }

    /// <inheritdoc/>
    public Task<IdentityResult> DeleteAsync(ApplicationUser user, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        // Deleting an absent user is not an error, as in CustomRoleStore.
        var row = int.TryParse(user.Id, out int id) ? _context.Users.Get(id) : null;
        if (row != null)
        {
            _context.Users.Remove(row);
        }

        return Task.FromResult(IdentityResult.Success);
    }

    /// <inheritdoc/>
    public Task<ApplicationUser?> FindByIdAsync(string userId, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        // A non-numeric id means no user, not an error.
        var row = int.TryParse(userId, out int id) ? _context.Users.Get(id) : null;
        return Task.FromResult(row == null ? null : MapToApplicationUser(row));
    }

    /// <inheritdoc/>
    public Task<ApplicationUser?> FindByNameAsync(string normalizedUserName, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        // Matches the stored NormalizedName exactly, so the argument must be normalized the same
        // way as when the row was saved.
        var row = _context.Users.FirstOrDefault(u => u.NormalizedName == normalizedUserName);
        // Returns a fresh ApplicationUser built from the row, not a shared instance.
        return Task.FromResult(row == null ? null : MapToApplicationUser(row));
    }

    /// <inheritdoc/>
    public Task<ApplicationUser?> FindByEmailAsync(string normalizedEmail, CancellationToken cancellationToken)
    {
        // The lookup matches only when Identity's normalizer produces the upper-invariant form,
        // and a user with no e-mail never matches.
        cancellationToken.ThrowIfCancellationRequested();

        // The normalized e-mail is recomputed from the stored address on each lookup.
        var row = _context.Users.FirstOrDefault(u => u.EmailAddress?.ToUpperInvariant() == normalizedEmail);
        return Task.FromResult(row == null ? null : MapToApplicationUser(row));
    }

    /// <inheritdoc/>
    public Task<string> GetUserIdAsync(ApplicationUser user, CancellationToken cancellationToken) => Task.FromResult(user.Id);

    /// <inheritdoc/>
    public Task<string?> GetUserNameAsync(ApplicationUser user, CancellationToken cancellationToken) => Task.FromResult(user.UserName);

    /// <inheritdoc/>
    public Task SetUserNameAsync(ApplicationUser user, string? userName, CancellationToken cancellationToken)
    {
        user.UserName = userName;
        return Task.CompletedTask;
    }

    /// <inheritdoc/>
    public Task<string?> GetNormalizedUserNameAsync(ApplicationUser user, CancellationToken cancellationToken) => Task.FromResult(user.NormalizedUserName);

    /// <inheritdoc/>
    public Task SetNormalizedUserNameAsync(ApplicationUser user, string? normalizedName, CancellationToken cancellationToken)
    {
        // CopyToRow writes this value to the NormalizedName column that FindByNameAsync searches.
        user.NormalizedUserName = normalizedName;
        return Task.CompletedTask;
    }

    /// <inheritdoc/>
    public Task SetPasswordHashAsync(ApplicationUser user, string? passwordHash, CancellationToken cancellationToken)
    {
        // The hash arrives already computed by Identity's password hasher; the store only keeps
        // it.
        user.PasswordHash = passwordHash;
        return Task.CompletedTask;
    }

    /// <inheritdoc/>
    public Task<string?> GetPasswordHashAsync(ApplicationUser user, CancellationToken cancellationToken) => Task.FromResult(user.PasswordHash);

    /// <inheritdoc/>
    public Task<bool> HasPasswordAsync(ApplicationUser user, CancellationToken cancellationToken) => Task.FromResult(user.PasswordHash != null);

    /// <inheritdoc/>
    public Task SetEmailAsync(ApplicationUser user, string? email, CancellationToken cancellationToken)
    {
        user.Email = email;
        return Task.CompletedTask;
    }

    /// <inheritdoc/>
    public Task<string?> GetEmailAsync(ApplicationUser user, CancellationToken cancellationToken) => Task.FromResult(user.Email);

    /// <inheritdoc/>
    public Task<bool> GetEmailConfirmedAsync(ApplicationUser user, CancellationToken cancellationToken) => Task.FromResult(user.EmailConfirmed);

    /// <inheritdoc/>
    public Task SetEmailConfirmedAsync(ApplicationUser user, bool confirmed, CancellationToken cancellationToken)
    {
        user.EmailConfirmed = confirmed;
        return Task.CompletedTask;
    }

    /// <inheritdoc/>
    public Task<string?> GetNormalizedEmailAsync(ApplicationUser user, CancellationToken cancellationToken) => Task.FromResult(user.NormalizedEmail);

    /// <inheritdoc/>
    public Task SetNormalizedEmailAsync(ApplicationUser user, string? normalizedEmail, CancellationToken cancellationToken)
    {
        // Kept only on the in-memory user; lookups recompute it from the stored address.
        user.NormalizedEmail = normalizedEmail;
        return Task.CompletedTask;
    }

    /// <inheritdoc/>
    public Task SetSecurityStampAsync(ApplicationUser user, string stamp, CancellationToken cancellationToken)
    {
        // A new stamp stays in memory until UpdateAsync stores it in the SecurityStamp column.
        user.SecurityStamp = stamp;
        return Task.CompletedTask;
    }

    /// <inheritdoc/>
    public Task<string?> GetSecurityStampAsync(ApplicationUser user, CancellationToken cancellationToken) => Task.FromResult(user.SecurityStamp);

    /// <inheritdoc/>
    public Task SetPhoneNumberAsync(ApplicationUser user, string? phoneNumber, CancellationToken cancellationToken)
    {
        // The number is stored through CopyToRow; the confirmed flag set below has no User column
        // and is not saved.
        user.PhoneNumber = phoneNumber;
        return Task.CompletedTask;
    }

    /// <inheritdoc/>
    public Task<string?> GetPhoneNumberAsync(ApplicationUser user, CancellationToken cancellationToken) => Task.FromResult(user.PhoneNumber);

    /// <inheritdoc/>
    public Task<bool> GetPhoneNumberConfirmedAsync(ApplicationUser user, CancellationToken cancellationToken) => Task.FromResult(user.PhoneNumberConfirmed);

    /// <inheritdoc/>
    public Task SetPhoneNumberConfirmedAsync(ApplicationUser user, bool confirmed, CancellationToken cancellationToken)
    {
        user.PhoneNumberConfirmed = confirmed;
        return Task.CompletedTask;
    }

    /// <inheritdoc/>
    public Task SetTwoFactorEnabledAsync(ApplicationUser user, bool enabled, CancellationToken cancellationToken)
    {
        // TwoFactorEnabled maps to the User column of the same name when the user is saved.
        user.TwoFactorEnabled = enabled;
        return Task.CompletedTask;
    }

    /// <inheritdoc/>
    public Task<bool> GetTwoFactorEnabledAsync(ApplicationUser user, CancellationToken cancellationToken) => Task.FromResult(user.TwoFactorEnabled);

    /// <inheritdoc/>
    public Task AddLoginAsync(ApplicationUser user, UserLoginInfo login, CancellationToken cancellationToken)
    {
        // int.Parse throws on a non-numeric Id, so the user must already have its numeric Id.
        _context.UserLogins.Add(new UserLogin
        {
            LoginProvider = login.LoginProvider,
            ProviderKey = login.ProviderKey,
            ProviderDisplayName = login.ProviderDisplayName,
            UserId = int.Parse(user.Id),
        });
        return Task.CompletedTask;
    }

    /// <inheritdoc/>
    public Task RemoveLoginAsync(ApplicationUser user, string loginProvider, string providerKey, CancellationToken cancellationToken)
    {
        // Looks the login up by its provider and key pair, then removes it only when it belongs to
        // this user; otherwise nothing happens.
        var login = _context.UserLogins.Get(loginProvider, providerKey);
        if (login != null && login.UserId.ToString() == user.Id)
        {
            _context.UserLogins.Remove(login);
        }
        return Task.CompletedTask;
    }

    /// <inheritdoc/>
    public Task<IList<UserLoginInfo>> GetLoginsAsync(ApplicationUser user, CancellationToken cancellationToken) =>
        Task.FromResult<IList<UserLoginInfo>>(_context.GetUserLoginsByUserId(int.Parse(user.Id))
            .Select(l => new UserLoginInfo(l.LoginProvider, l.ProviderKey, l.ProviderDisplayName)).ToList());

    /// <inheritdoc/>
    public Task<ApplicationUser?> FindByLoginAsync(string loginProvider, string providerKey, CancellationToken cancellationToken)
    {
        // A login whose user row is gone yields null, the same as an unknown login.
        var login = _context.UserLogins.Get(loginProvider, providerKey);
        var row = login == null ? null : _context.Users.Get(login.UserId);
        return Task.FromResult(row == null ? null : MapToApplicationUser(row));
    }

    /// <summary>
    /// The flag picks the kind of row: true takes the first row whose secret starts with the
    /// prefix, false takes the first row that does not.
    /// </summary>
    private UserSecurityKey? SecurityKey(ApplicationUser user, bool recoveryCodes) =>
        _context.GetUserSecurityKeyByUserID(int.Parse(user.Id)).FirstOrDefault(k => k.SecretKey.StartsWith(RecoveryCodesPrefix) == recoveryCodes);

    private void SetSecurityKey(ApplicationUser user, bool recoveryCodes, string secret)
    {
        // Upsert: the first key of the requested kind is replaced, or a new row is added when the
        // user has none.
        var row = SecurityKey(user, recoveryCodes);
        if (row == null)
        {
            _context.UserSecurityKeys.Add(new UserSecurityKey { UserID = int.Parse(user.Id), SecretKey = secret });
        }
        else
        {
            // The row object from the lookup is changed and then passed to Update.
            row.SecretKey = secret;
            _context.UserSecurityKeys.Update(row);
        }
    }

    /// <inheritdoc/>
    public Task SetAuthenticatorKeyAsync(ApplicationUser user, string key, CancellationToken cancellationToken)
    {
        // false selects the row without the prefix, so a key that started with RecoveryCodes:
        // would be read back as recovery codes.
        SetSecurityKey(user, false, key);
        return Task.CompletedTask;
    }

    /// <inheritdoc/>
    public Task<string?> GetAuthenticatorKeyAsync(ApplicationUser user, CancellationToken cancellationToken) =>
        Task.FromResult(SecurityKey(user, false)?.SecretKey);

    /// <summary>
    /// Example: a stored secret of RecoveryCodes:aa;bb;cc yields aa, bb and cc. Empty pieces are
    /// dropped, and a user with no codes row gets an empty list.
    /// </summary>
    private List<string> RecoveryCodes(ApplicationUser user) =>
        SecurityKey(user, true)?.SecretKey.Substring(RecoveryCodesPrefix.Length).Split(';', StringSplitOptions.RemoveEmptyEntries).ToList() ?? new List<string>();

    /// <inheritdoc/>
    public Task ReplaceCodesAsync(ApplicationUser user, IEnumerable<string> recoveryCodes, CancellationToken cancellationToken)
    {
        // An empty list stores just the prefix, which RecoveryCodes reads back as zero codes.
        SetSecurityKey(user, true, RecoveryCodesPrefix + string.Join(";", recoveryCodes));
        return Task.CompletedTask;
    }

    /// <inheritdoc/>
    public async Task<bool> RedeemCodeAsync(ApplicationUser user, string code, CancellationToken cancellationToken)
    {
        var codes = RecoveryCodes(user);
        // List.Remove takes out only the first match and is case-sensitive; an unknown code leaves
        // the stored codes unchanged and returns false.
        if (!codes.Remove(code)) return false;
        // The remaining codes are written back, so each code works once: after redeeming bb from
        // aa;bb;cc the row holds aa;cc.
        await ReplaceCodesAsync(user, codes, cancellationToken);
        return true;
    }

    /// <inheritdoc/>
    public Task<int> CountCodesAsync(ApplicationUser user, CancellationToken cancellationToken) => Task.FromResult(RecoveryCodes(user).Count);

    /// <summary>
    /// Credential ids are stored as base64url text, so the raw bytes are encoded and compared as
    /// strings.
    /// </summary>
    private UserPasskey? PasskeyRow(byte[] credentialId) =>
        _context.UserPasskeys.FirstOrDefault(p => p.CredentialId == EncodeId(credentialId));

    private static string EncodeId(byte[] bytes) => System.Buffers.Text.Base64Url.EncodeToString(bytes);

    /// <inheritdoc/>
    public Task AddOrUpdatePasskeyAsync(ApplicationUser user, UserPasskeyInfo passkey, CancellationToken cancellationToken)
    {
        // Found by credential id alone, across all users.
        var row = PasskeyRow(passkey.CredentialId);
        var isNew = row == null;
        // Owner, stored credential id and CreatedAt are set only for a new row; an existing row
        // keeps its own.
        row ??= new UserPasskey { UserID = int.Parse(user.Id), CredentialId = EncodeId(passkey.CredentialId), CreatedAt = passkey.CreatedAt.UtcDateTime };
        row.PublicKey = passkey.PublicKey;
        row.Name = passkey.Name;
        row.SignCount = passkey.SignCount;
        // Transports are joined with commas here and split on commas in MapToPasskeyInfo; null
        // stays null.
        row.Transports = passkey.Transports == null ? null : string.Join(",", passkey.Transports);
        row.IsUserVerified = passkey.IsUserVerified;
        row.IsBackupEligible = passkey.IsBackupEligible;
        row.IsBackedUp = passkey.IsBackedUp;
        row.AttestationObject = passkey.AttestationObject;
        row.ClientDataJson = passkey.ClientDataJson;
        if (isNew)
        {
            // A new row is added with LastUsedAt left untouched.
            _context.UserPasskeys.Add(row);
        }
        else
        {
            // An existing passkey is stored again after each sign-in with its new counter.
            row.LastUsedAt = DateTime.UtcNow;
            _context.UserPasskeys.Update(row);
        }
        return Task.CompletedTask;
    }

    /// <inheritdoc/>
    public Task<IList<UserPasskeyInfo>> GetPasskeysAsync(ApplicationUser user, CancellationToken cancellationToken) =>
        Task.FromResult<IList<UserPasskeyInfo>>(_context.UserPasskeys.Where(p => p.UserID.ToString() == user.Id).Select(MapToPasskeyInfo).ToList());

    /// <inheritdoc/>
    public Task<ApplicationUser?> FindByPasskeyIdAsync(byte[] credentialId, CancellationToken cancellationToken)
    {
        // Found by credential id across all users, then mapped from its owner's row.
        var row = PasskeyRow(credentialId);
        // A passkey whose user row is gone yields null.
        var user = row == null ? null : _context.Users.Get(row.UserID);
        return Task.FromResult(user == null ? null : MapToApplicationUser(user));
    }

    /// <inheritdoc/>
    public Task<UserPasskeyInfo?> FindPasskeyAsync(ApplicationUser user, byte[] credentialId, CancellationToken cancellationToken)
    {
        var row = PasskeyRow(credentialId);
        // A passkey owned by another user is reported as not found.
        return Task.FromResult(row == null || row.UserID.ToString() != user.Id ? null : MapToPasskeyInfo(row));
    }

    /// <inheritdoc/>
    public Task RemovePasskeyAsync(ApplicationUser user, byte[] credentialId, CancellationToken cancellationToken)
    {
        var row = PasskeyRow(credentialId);
        // Removes only the user's own passkey; an unknown or foreign credential id does nothing.
        if (row != null && row.UserID.ToString() == user.Id)
        {
            _context.UserPasskeys.Remove(row);
        }
        return Task.CompletedTask;
    }

    /// <summary>
    /// CreatedAt is read back as UTC, matching the UtcDateTime written on insert, and SignCount is
    /// cast to uint for Identity.
    /// </summary>
    private static UserPasskeyInfo MapToPasskeyInfo(UserPasskey row) =>
        new(System.Buffers.Text.Base64Url.DecodeFromChars(row.CredentialId), row.PublicKey, new DateTimeOffset(DateTime.SpecifyKind(row.CreatedAt, DateTimeKind.Utc)),
            (uint)row.SignCount, row.Transports?.Split(','), row.IsUserVerified, row.IsBackupEligible, row.IsBackedUp, row.AttestationObject, row.ClientDataJson)
        {
            Name = row.Name,
        };

    /// <summary>
    /// Maps User to ApplicationUser.
    /// </summary>
    private static ApplicationUser MapToApplicationUser(User row)
    {
        // NormalizedEmail is derived from the stored address rather than stored, and a null
        // CompanyID becomes 0.
        return new ApplicationUser
        {
            Id = row.ID.ToString(),
            UserID = row.ID,
            UserName = row.UserName,
            NormalizedUserName = row.NormalizedName,
            Email = row.EmailAddress,
            NormalizedEmail = row.EmailAddress?.ToUpperInvariant(),
            EmailConfirmed = row.EmailConfirmed,
            PasswordHash = row.PasswordHash,
            SecurityStamp = row.SecurityStamp,
            PhoneNumber = row.PhoneNumber,
            TwoFactorEnabled = row.TwoFactorEnabled,
            UserTypeId = row.UserTypeID,
            CompanyID = row.CompanyID ?? 0,
            CurrentSiteID = row.DefaultSiteID,
            PreferredMethodOfContact = row.PreferredMethodOfContact,
            Language = row.Language,
            LastLoginDate = row.LastLoginDate,
        };
    }

    /// <summary>
    /// Copies the stored fields of an ApplicationUser onto its User row.
    /// </summary>
    private static void CopyToRow(ApplicationUser user, User row)
    {
        // ID is left alone; every other mapped column takes the in-memory user's value.
        row.UserName = user.UserName;
        row.NormalizedName = user.NormalizedUserName;
        row.EmailAddress = user.Email;
        row.EmailConfirmed = user.EmailConfirmed;
        row.PasswordHash = user.PasswordHash;
        row.SecurityStamp = user.SecurityStamp;
        row.PhoneNumber = user.PhoneNumber;
        row.TwoFactorEnabled = user.TwoFactorEnabled;
        row.UserTypeID = user.UserTypeId;
        // Writes ApplicationUser.CompanyID back, so a user read from a row with a null CompanyID
        // carries 0 here.
        row.CompanyID = user.CompanyID;
        // CurrentSiteID is saved as the row's DefaultSiteID.
        row.DefaultSiteID = user.CurrentSiteID;
        row.PreferredMethodOfContact = user.PreferredMethodOfContact;
        row.Language = user.Language;
        row.LastLoginDate = user.LastLoginDate;
    }

    /// <inheritdoc/>
    public void Dispose()
    {
        // No cleanup needed for database context
    }
}
