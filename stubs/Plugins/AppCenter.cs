// Stand-in for the Microsoft.AppCenter analytics and crash-report service (not served here):
// nothing is sent anywhere; each event and error is printed.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Microsoft.AppCenter
{
    public static class AppCenter
    {
        public static void Start(string appSecret, params Type[] services) =>
            Console.WriteLine($"[appcenter] start {string.Join(", ", services.Select(s => s.Name))}");

        public static void SetUserId(string userId) => Console.WriteLine($"[appcenter] user {userId}");
    }
}

namespace Microsoft.AppCenter.Analytics
{
    public static class Analytics
    {
        public static void TrackEvent(string name, IDictionary<string, string> properties = null) =>
            Console.WriteLine($"[analytics] {name} {string.Join("; ", properties?.Select(p => p.Key + "=" + p.Value) ?? new string[0])}");
    }
}

namespace Microsoft.AppCenter.Crashes
{
    public class ErrorReport
    {
    }

    public class ErrorAttachmentLog
    {
        public string FileName { get; set; }
        public string Text { get; set; }

        public static ErrorAttachmentLog AttachmentWithText(string text, string fileName) =>
            new ErrorAttachmentLog { Text = text, FileName = fileName };
    }

    public static class Crashes
    {
        /// <summary>
        /// Nothing in this stub calls this callback or raises the three events below. The real
        /// Crashes service does so while it sends a crash report.
        /// </summary>
        public static Func<ErrorReport, IEnumerable<ErrorAttachmentLog>> GetErrorAttachments { get; set; }

        public static event EventHandler<EventArgs> SendingErrorReport;
        public static event EventHandler<EventArgs> SentErrorReport;
        public static event EventHandler<EventArgs> FailedToSendErrorReport;

        /// <summary>
        /// Always false here, so code that reacts to a crash in the previous session never runs.
        /// The real call reports whether that session crashed.
        /// </summary>
        public static Task<bool> HasCrashedInLastSessionAsync() => Task.FromResult(false);

        public static Task<bool> HasReceivedMemoryWarningInLastSessionAsync() => Task.FromResult(false);

        public static void TrackError(Exception exception, IDictionary<string, string> properties = null, params ErrorAttachmentLog[] attachments) =>
            Console.WriteLine($"[crashes] {exception.GetType().Name}: {exception.Message} ({attachments?.Length ?? 0} attachments)");
    }
}
