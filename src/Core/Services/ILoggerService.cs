using System;
using System.Collections.Generic;
using Microsoft.Extensions.Logging;
using Peach.Core.DatabaseContext;

namespace Peach.Core.Services;

/// <summary>
/// The Log overloads and the insert methods return a bool for whether the entry was written; the
/// level helpers return nothing.
/// </summary>
public interface ILoggerService
{
    bool Log(string page, string message);
    /// <summary>
    /// This overload also records the user and company ids with the entry.
    /// </summary>
    bool Log(string page, string message, int userid, int companyid);
    /// <summary>
    /// Lets callers skip building a message when the level would not be logged.
    /// </summary>
    bool IsEnabled(LogLevel level);
    /// <summary>
    /// Clears the stored log entries.
    /// </summary>
    void ClearLog();

    /// <summary>
    /// Gets paginated log entries that can be filtered by:
    /// Timestamp, Message, Log Level
    /// </summary>
    /// <param name="fromUtc">Log creation start date in UTC format</param>
    /// <param name="toUtc">Log creation end date in UTC format</param>
    /// <param name="message">Search term in the log message</param>
    /// <param name="logLevel">Database log level Information</param>
    /// <param name="pageIndex">Page number. Zero based</param>
    /// <param name="pageSize">Number of records in a page</param>
    /// <returns>A paged list of log entries</returns>
    List<AuditTrail> GetAllLogs(
        DateTime? fromUtc = null,
        DateTime? toUtc = null,
        string message = "",
        LogLevel? logLevel = null,
        int pageIndex = 0,
        int pageSize = int.MaxValue);

    /// <summary>
    /// Inserts an exception log with a full message
    /// </summary>
    /// <param name="logLevel">Log level</param>
    /// <param name="shortMessage">Short Message</param>
    /// <param name="stacktrace">Stack Trace</param>
    /// <returns>True if log entry is inserted into database, false otherwise</returns>
    bool InsertExceptionLog(LogLevel logLevel, string shortMessage, string stacktrace = "");

    /// <summary>
    /// Inserts an application log with a full message
    /// </summary>
    /// <param name="logLevel">Log level</param>
    /// <param name="shortMessage">Short Message</param>
    /// <param name="fullMessage">Full Message</param>
    /// <returns>True if log entry is inserted into database, false otherwise</returns>
    bool InsertLog(LogLevel logLevel, string shortMessage, string fullMessage = "");

    /// <summary>
    /// The exception is optional and defaults to null, so a plain message is also valid.
    /// </summary>
    void Debug(string message, Exception exception = null);
    void Information(string message, Exception exception = null);
    void Warning(string message, Exception exception = null);
    void Error(string message, Exception exception = null);
    void Critical(string message, Exception exception = null);

}
