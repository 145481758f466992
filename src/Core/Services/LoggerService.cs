/*
 * Writes to two stores: audit trail rows through Log, and system log rows through InsertLog and
 * the level helpers. When user and company ids are not given, they come from the current request's
 * claims, and every request-derived value is null outside a request. Reads page through the audit
 * trail newest first.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using Peach.Core.DatabaseContext;

namespace Peach.Core.Services;

/// <summary>
/// Writes the audit trail (Log) and the system log (the level helpers and the inserts), each with
/// the signed-in user and, for the system log, the current request's address, page and referrer.
/// </summary>
public class LoggerService : ILoggerService
{
    private readonly IPeachCoreDBContext _context;
    private readonly IHttpContextAccessor _httpContextAccessor;
    private readonly ILogger<LoggerService> _logger;

    public LoggerService(IPeachCoreDBContext context, IHttpContextAccessor httpContextAccessor, ILogger<LoggerService> logger)
    {
        _context = context;
        _httpContextAccessor = httpContextAccessor;
        _logger = logger;
    }

    private HttpContext? Http => _httpContextAccessor.HttpContext;

    /// <summary>
    /// Returns null when there is no request, no such claim, or a value that is not an int, because
    /// TryParse fails on null or bad text.
    /// </summary>
    private int? ClaimId(string type) => int.TryParse(Http?.User.FindFirst(type)?.Value, out var id) ? id : null;

    public bool Log(string page, string message) => Write(page, message, ClaimId("UserID"), ClaimId("CompanyID"));

    /// <summary>
    /// Uses the given ids instead of the claims.
    /// </summary>
    public bool Log(string page, string message, int userid, int companyid) => Write(page, message, userid, companyid);

    private bool Write(string page, string message, int? userId, int? companyId)
    {
        _context.AuditTrails.Add(new AuditTrail { Page = page, Message = message, UserID = userId, CompanyID = companyId, CreatedDate = DateTime.Now });
        // Always true; no failure is reported from here.
        return true;
    }

    public bool IsEnabled(LogLevel level) => _logger.IsEnabled(level);

    public void ClearLog()
    {
        // ToList takes a snapshot first, so removing rows does not alter the sequence being
        // enumerated.
        foreach (var entry in _context.SystemLogs.ToList())
        {
            _context.SystemLogs.Remove(entry);
        }
    }

    /// <summary>
    /// Bounds are compared after converting CreatedDate to UTC. The skip count is multiplied in
    /// long and clamped, so pageIndex 2 with pageSize 50 skips 100, and the default pageSize with
    /// pageIndex 1 skips int.MaxValue instead of overflowing.
    /// </summary>
    public List<AuditTrail> GetAllLogs(DateTime? fromUtc = null, DateTime? toUtc = null, string message = "", LogLevel? logLevel = null, int pageIndex = 0, int pageSize = int.MaxValue)
        => _context.AuditTrails
            .Where(x => fromUtc == null || x.CreatedDate.ToUniversalTime() >= fromUtc)
            .Where(x => toUtc == null || x.CreatedDate.ToUniversalTime() <= toUtc)
            .Where(x => string.IsNullOrEmpty(message) || x.Message.Contains(message, StringComparison.OrdinalIgnoreCase))
            .OrderByDescending(x => x.CreatedDate)
            .Skip((int)Math.Min((long)pageIndex * pageSize, int.MaxValue))
            .Take(pageSize)
            .ToList();

    public bool InsertExceptionLog(LogLevel logLevel, string shortMessage, string stacktrace = "") => InsertLog(logLevel, shortMessage, stacktrace);

    public bool InsertLog(LogLevel logLevel, string shortMessage, string fullMessage = "")
    {
        // PageUrl is the path plus the query string, for example /Sites?id=3, without scheme or
        // host.
        _context.SystemLogs.Add(new SystemLog
        {
            LogLevelId = (int)logLevel,
            ShortMessage = shortMessage,
            FullMessage = fullMessage,
            IpAddress = Http?.Connection.RemoteIpAddress?.ToString(),
            UserId = ClaimId("UserID"),
            PageUrl = Http == null ? null : $"{Http.Request.Path}{Http.Request.QueryString}",
            ReferrerUrl = Http?.Request.Headers.Referer.ToString(),
            CreatedDate = DateTime.Now,
        });
        return true;
    }

    private void LevelLog(LogLevel level, string message, Exception exception)
    {
        // The gate is the ILogger level configuration, so a level that is disabled there writes no
        // system log row.
        if (IsEnabled(level))
        {
            // A null exception stores an empty full message.
            InsertLog(level, message, exception?.ToString() ?? "");
        }
    }

    public void Debug(string message, Exception exception = null) => LevelLog(LogLevel.Debug, message, exception);
    public void Information(string message, Exception exception = null) => LevelLog(LogLevel.Information, message, exception);
    public void Warning(string message, Exception exception = null) => LevelLog(LogLevel.Warning, message, exception);
    public void Error(string message, Exception exception = null) => LevelLog(LogLevel.Error, message, exception);
    public void Critical(string message, Exception exception = null) => LevelLog(LogLevel.Critical, message, exception);
}
