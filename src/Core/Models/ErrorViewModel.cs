/*
 * Carries the request id to the error page, where it is shown only when non-empty.
 */
namespace Peach.Core.Models
{
    public class ErrorViewModel
    {
        public string? RequestId { get; set; }

        public bool ShowRequestId => !string.IsNullOrEmpty(RequestId);
    }
}
