/*
 * Wraps the App Center SDK for the app. Init starts Analytics and Crashes, records the user id,
 * sends a launch event and installs crash-report hooks; after that the Track* methods send named
 * analytics events. Every event's properties go through ToPropsWithUser, which adds the stored
 * user id (unless IsAnonymous is set) and a UTC timestamp, so SetUserId has to run before any
 * event that should carry the user. Every Track* event method except TrackError returns early when
 * IsTrackingDisabled is set. Feedback and log uploads go through Crashes.TrackError with text from
 * Services.Logger.GetLogs attached, and the static state is shared by all callers for the life of
 * the process.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Xamarin.Forms;
using MilaDor.Services;
using Xamarin.Essentials;
using System.Runtime.CompilerServices;
using System.Diagnostics;

namespace MilaDor
{
    /// <summary>
    /// Holds only static members, so it works as a global facade; it is never instantiated.
    /// </summary>
    public abstract class AC
    {
        static List<string> _choosenCategories = new List<string>();
        static string _searchTerm;
        static Stopwatch _readReviewClock = new Stopwatch();
        static string _downloadReviewTitle;
        static Stopwatch _audioClock = new Stopwatch();
        static string _downloadAudioTitle;
        static string _favoriteReview;
        static string _currentReadReviewTitle;
        static string _currentAudioTitle;
        static string _markAsReadReview;

        [HandleExceptions]
        public static void TrackLaunch()
        {
            if (IsTrackingDisabled)
            {
                return;
            }

            // The display info is read once so that every size property below comes from the same
            // snapshot.
            var d = Xamarin.Essentials.DeviceDisplay.MainDisplayInfo;
            var density = d.Density;
            var props = ToPropsWithUser(("Version", AppInfo.VersionString),
                                        ("Device Model", DeviceInfo.Model),
                                        ("Device Idiom", DeviceInfo.Idiom.ToString()),
                                        ("Device Name", DeviceInfo.Name),
                                        ("OS", $"{DeviceInfo.Platform} v{DeviceInfo.Version}"),
                                        ("Screen size", $"{d.Width}x{d.Height}"),
                                        ("Viewport", $"{d.Width / density}x{d.Height / density}"));
            // Runs from Init right after SetUserId, so the "User" property added by
            // ToPropsWithUser already holds the new id.
            Analytics.TrackEvent("Launch", props);
        }

        [HandleExceptions]
        internal static void TrackLogin(string email)
        {
            if (IsTrackingDisabled)
            {
                return;
            }

            Analytics.TrackEvent(
                "Login",
                ToPropsWithUser(("Email", email)));
        }

        [HandleExceptions]
        internal static void TrackRegister(string email, string fullName)
        {
            if (IsTrackingDisabled)
            {
                return;
            }

            Analytics.TrackEvent(
                "Register",
                ToPropsWithUser(("Email", email), ("Name", fullName)));
        }

        [HandleExceptions]
        internal static void TrackForgotPassword(string email, bool isSent)
        {
            if (IsTrackingDisabled)
            {
                return;
            }

            Analytics.TrackEvent(
                "Forgot Password",
                ToPropsWithUser(("Email", email), ("Sent", isSent.ToYesNo())));
        }

        [HandleExceptions]
        public static void TrackFeedback(string text)
        {
            if (IsTrackingDisabled)
            {
                return;
            }

            Analytics.TrackEvent(
                "Feedback",
                ToPropsWithUser(("Text", text)));
        }

        [HandleExceptions]
        public static void TrackChooseExam(string exam)
        {
            if (IsTrackingDisabled)
            {
                return;
            }

            Analytics.TrackEvent(
                "Choose Exam",
                ToPropsWithUser(("Exam", exam)));
        }

        [HandleExceptions]
        public static void TrackClickCategory(string category, string exam)
        {
            if (IsTrackingDisabled)
            {
                return;
            }

            Analytics.TrackEvent(
                "Open Category",
                ToPropsWithUser(("Category", category), ("Exam", exam)));
        }

        [HandleExceptions]
        public static void TrackStartQuiz(string category, string exam)
        {
            if (IsTrackingDisabled)
            {
                return;
            }

            Analytics.TrackEvent(
                "Start Quiz",
                ToPropsWithUser(("Category", category), ("Exam", exam)));
        }

        [HandleExceptions]
        public static void TrackOpenTopicUrl(string url, string question, string category, string section, string exam)
        {
            if (IsTrackingDisabled)
            {
                return;
            }

            Analytics.TrackEvent(
                "Open Topic Url",
                ToPropsWithUser(("URL", url),
                                ("Question", question),
                                ("Category", category),
                                ("Section", section),
                                ("Exam", exam)));
        }

        [HandleExceptions]
        public static void TrackTestResult(bool passed,
                                           int questionsNumber,
                                           int correctAnswers,
                                           string category,
                                           string section,
                                           string exam)
        {
            if (IsTrackingDisabled)
            {
                return;
            }

            // Clears the once-per-session guard so the next TrackProgress call sends again. The
            // reset sits after the IsTrackingDisabled check, so a call made while tracking is
            // disabled does not clear it.
            _isProgressTracked = false;

            Analytics.TrackEvent(
                "Test Result",
                ToPropsWithUser(("Passed", passed.ToString()),
                                ("Questions Number", questionsNumber.ToString()),
                                ("Correct Answers", correctAnswers.ToString()),
                                ("Correct Answers Of", $"{correctAnswers.ToString()} of {questionsNumber.ToString()}"),
                                ("Category", category),
                                ("Section", section),
                                ("Exam", exam)));
        }

        /// <summary>
        /// Guard for TrackProgress. Once set, further progress events are dropped until
        /// TrackTestResult clears it or a caller passes forceTrack.
        /// </summary>
        static bool _isProgressTracked;
        [HandleExceptions]
        public static void TrackProgress(string overallProgress, string exam, bool forceTrack = false)
        {
            if (IsTrackingDisabled)
            {
                return;
            }

            // Worked sequence: the first call sends and sets the flag, and a second call is
            // skipped. After TrackTestResult the next call sends again, and forceTrack true sends
            // every time.
            if (forceTrack is false && _isProgressTracked)
            {
                return;
            }

            // The flag is set before the send, so an exception in TrackEvent still counts this
            // call as tracked.
            _isProgressTracked = true;

            Analytics.TrackEvent(
                "Progress",
                ToPropsWithUser(("Exam", exam),
                                ("Overall Progress", overallProgress)));
        }

        [HandleExceptions]
        internal static void TrackExitTest(string exam, string category)
        {
            if (IsTrackingDisabled)
            {
                return;
            }

            Analytics.TrackEvent(
                "Exit Test",
                ToPropsWithUser(("Exam", exam), ("Category", category)));
        }

        [HandleExceptions]
        internal static void TrackExitExam(string exam, string action)
        {
            if (IsTrackingDisabled)
            {
                return;
            }

            Analytics.TrackEvent(
                "Exit Exam",
                ToPropsWithUser(("Exam", exam),
                                ("Exit Action", action)));
        }


        [HandleExceptions]
        internal static void TrackExamResult(string examTitle,
                                             bool isExamPassed,
                                             int examScore,
                                             int examCorrectAnswers,
                                             int examTotalQuestions,
                                             decimal examPercentageOfCorrectAnswers,
                                             string timeSpent)
        {
            if (IsTrackingDisabled)
            {
                return;
            }

            Analytics.TrackEvent(
                "Exam Taken",
                ToPropsWithUser(("Exam Title", examTitle),
                                ("Exam Passed", isExamPassed.ToYesNo()),
                                ("Exam Score", examScore.ToString()),
                                ("Correct Answers", examCorrectAnswers.ToString()),
                                ("Total Questions", examTotalQuestions.ToString()),
                                ("Percent of Correct Answers", examPercentageOfCorrectAnswers.ToString("F")),
                                ("Time Spent", timeSpent)));
        }

        public static void TrackPayment(PaymentTrackingData data)
        {
            if (IsTrackingDisabled)
            {
                return;
            }

            // The payment list is passed through ToPropsWithUser, so the "User" and "UTC Time"
            // keys must not appear in it, or Add throws on the duplicate key.
            Analytics.TrackEvent("Payment", ToPropsWithUser(data.ToPropsList().ToArray()));
        }

        internal static void TrackDeleteAccount(string email)
        {
            if (IsTrackingDisabled)
            {
                return;
            }

            Analytics.TrackEvent(
                "Delete Account",
                ToPropsWithUser(
                ("Email", email)));
        }

        [HandleExceptions]
        internal static void TrackLocalNotificationTapped(string title, string description)
        {
            if (IsTrackingDisabled)
            {
                return;
            }

            Analytics.TrackEvent(
                "Local Notification Tapped",
                ToPropsWithUser(("Title", title), ("Description", description)));
        }

        [HandleExceptions]
        internal static void TrackDiscountNotificationTapped(string day, string desc)
        {
            if (IsTrackingDisabled)
            {
                return;
            }

            Analytics.TrackEvent(
                "Discount Notification Tapped",
                ToPropsWithUser(("Day", day), ("Description", desc)));
        }

        [HandleExceptions]
        internal static void TrackDiscountNotificationsScheduled(int version, int count)
        {
            if (IsTrackingDisabled)
            {
                return;
            }

            Analytics.TrackEvent(
                "Discount Notifications Scheduled",
                ToPropsWithUser(("Count", count.ToString()), ("Version", version.ToString())));
        }

        [HandleExceptions]
        internal static void TrackContiueWithProvider(string email, string provider)
        {
            if (IsTrackingDisabled)
            {
                return;
            }

            Analytics.TrackEvent(
                "Continue With Provider",
                ToPropsWithUser(("Email", email), ("Provider", provider)));
        }

        [HandleExceptions]
        internal static void TrackLocalNotificationReceived(string title, string description)
        {
            if (IsTrackingDisabled)
            {
                return;
            }

            Analytics.TrackEvent(
                "Local Notification Received",
                ToPropsWithUser(("Title", title), ("Description", description)));
        }

        [HandleExceptions]
        public static void TrackPushNotificationTapped(string json)
        {
            if (IsTrackingDisabled)
            {
                return;
            }

            Analytics.TrackEvent(
                "Push Notification Tapped",
                ToPropsWithUser(("JSON", json)));
        }

        [HandleExceptions]
        public static void TrackSupportWebsiteVisit(string sourcePage)
        {
            if (IsTrackingDisabled)
            {
                return;
            }

            Analytics.TrackEvent(
                "Support Website Visit",
                ToPropsWithUser(("Source Page", sourcePage)));
        }

        [HandleExceptions]
        public static void TrackShareAppPopupShown(bool yes)
        {
            if (IsTrackingDisabled)
            {
                return;
            }

            Analytics.TrackEvent(
                "Popup: Share",
                ToPropsWithUser(("Choice", yes.ToYesNo())));
        }

        [HandleExceptions]
        public static void TrackFeedbackPopupShown(bool yes)
        {
            if (IsTrackingDisabled)
            {
                return;
            }

            Analytics.TrackEvent(
                "Popup: Feedback",
                ToPropsWithUser(("Choice", yes.ToYesNo())));
        }

        [HandleExceptions]
        internal static void TrackPushNotificationUserSegment(string realPushSegment, bool isSet, string email)
        {
            if (IsTrackingDisabled)
            {
                return;
            }

            Analytics.TrackEvent(
                "Push Notification User Segment",
                ToPropsWithUser(("Email", email), ("Push Segment", realPushSegment), ("Is Set", isSet.ToString())));
        }


        /// <summary>
        /// When true, ToPropsWithUser leaves out the "User" property and GetUserIdProp returns
        /// null, so events and crash reports carry no user id.
        /// </summary>
        public static bool IsAnonymous { get; set; }

        /// <summary>
        /// Checked at the start of each Track* event method except TrackError. The crash reports,
        /// feedback, log uploads and SendQuestionFeedback do not consult it.
        /// </summary>
        public static bool IsTrackingDisabled { get; set; }

        [HandleExceptionsAlert]
        public static void Init(string userId)
        {
            Services.Logger.Log($"Initializing AppCenter for {userId}");

            // App.IsAWS picks which pair of per-platform configuration strings AppCenter.Start
            // receives. Both branches enable the same two services.
            if (App.IsAWS)
            {
                AppCenter.Start("android=ANDROID_APP_SECRET_AWS;ios=IOS_APP_SECRET_AWS", typeof(Analytics), typeof(Crashes));
            }
            else
            {
                AppCenter.Start("ios=IOS_APP_SECRET;android=ANDROID_APP_SECRET;", typeof(Analytics), typeof(Crashes));
            }
            // The order matters. SetUserId stores the id before TrackLaunch builds its properties,
            // and crash hooks are installed last, after the services have started.
            SetUserId(userId);
            TrackLaunch();

            InitCrashes(userId);
        }

        [HandleExceptions]
        private static void InitCrashes(string userId)
        {
            // The file name is built once, here, so every attachment produced by the hook in this
            // process shares it. For user "u1" it reads "u1_" followed by the local date and a
            // time with underscores in place of colons, plus ".log".
            var fileName = $"{userId}_{DateTime.Now:yyyy-MM-dd HH_mm_ss}.log";
            // The callback runs when Crashes asks for attachments for a report. It reads the logs
            // at that moment, not at init, so the attachment holds the latest log text.
            Crashes.GetErrorAttachments = (_) =>
            {
                return new[]
                {
                    ErrorAttachmentLog.AttachmentWithText(Services.Logger.GetLogs(1048576), fileName)
                };
            };

            Crashes.SendingErrorReport += (_,__) => Services.Logger.Log("Sending Crashes Report");
            Crashes.SentErrorReport += (_, __) => Services.Logger.Log("Crash Report Sent");
            // The second lambda argument is the event args object, concatenated through its
            // ToString.
            Crashes.FailedToSendErrorReport += (_, __) => Services.Logger.Log("Failed to send crash report - " + __);

            // The checks for the previous session run asynchronously on the main thread, so Init
            // returns before they finish. Any exception inside is swallowed and nothing is
            // reported.
            Device.BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    // A crash in the previous session is re-sent as a marker error with only the
                    // user property and no attachments.
                    if (await Crashes.HasCrashedInLastSessionAsync())
                    {
                        Crashes.TrackError(new HasCrashedInLastSessionException(),
                                           GetUserIdProp(),
                                           Array.Empty<ErrorAttachmentLog>());
                    }

                    if (await Crashes.HasReceivedMemoryWarningInLastSessionAsync())
                    {
                        Crashes.TrackError(new HasReceivedMemoryWarningInLastSessionException(),
                                           GetUserIdProp(),
                                           Array.Empty<ErrorAttachmentLog>());
                    }
                }
                catch { }
            });
        }

        /// <summary>
        /// The default marker holds until SetUserId gets a non-blank id, so events sent before
        /// login carry this value as "User".
        /// </summary>
        static string _userId = "_not_logged_in_";
        [HandleExceptions]
        public static void SetUserId(string userId)
        {
            // Null, empty or whitespace ids are ignored, which keeps the previous id (or the
            // default marker) instead of clearing it.
            if (string.IsNullOrWhiteSpace(userId))
            {
                return;
            }

            _userId = userId;
            AppCenter.SetUserId(userId);
        }


        /// <summary>
        /// Plain conversion with no extra keys. ToDictionary throws ArgumentException if two tuples
        /// share a name.
        /// </summary>
        static Dictionary<string, string> ToProps(params (string Item1, string Item2)[] props)
            => props.ToDictionary(x => x.Item1, y => y.Item2);

        /// <summary>
        /// Builds the property map for every event. The caller's pairs come first, then "User" and
        /// "UTC Time" are appended; a caller key equal to either of those makes Add throw.
        /// </summary>
        static Dictionary<string, string> ToPropsWithUser(params (string Item1, string Item2)[] props)
        {
            var cleanProps = props.ToDictionary(x => x.Item1, y => y.Item2);

            // Uses IsNullOrEmpty, while GetUserIdProp uses IsNullOrWhiteSpace. SetUserId never
            // stores a blank id, so in practice both tests agree.
            if(IsAnonymous is false && !string.IsNullOrEmpty(_userId))
            {
                cleanProps.Add("User", _userId);
            }

            // Stamped with the UTC clock in a year-month-day, hyphen, 24-hour time layout,
            // independent of the device time zone.
            cleanProps.Add("UTC Time", DateTime.UtcNow.ToString("yyyyMMdd-HH:mm:ss"));

            return cleanProps;
        }

        /// <summary>
        /// Property map for crash reports. It returns null, meaning no properties, when the user is
        /// anonymous or no id is stored; otherwise it returns a single "User" entry.
        /// </summary>
        static Dictionary<string, string> GetUserIdProp()
        {
            if (IsAnonymous)
            {
                return null;
            }

            if (string.IsNullOrWhiteSpace(_userId))
            {
                return null;
            }

            return ToProps(("User", _userId));
        }

        /// <summary>
        /// Sends a handled exception with the caller's properties plus user and time. It does not
        /// check IsTrackingDisabled and attaches no log file.
        /// </summary>
        [HandleExceptions]
        public static void TrackError(Exception ex, params (string Item1, string Item2)[] props)
        {
            Crashes.TrackError(ex, ToPropsWithUser(props), Array.Empty<ErrorAttachmentLog>());
        }

        /// <summary>
        /// Feedback is sent twice: once as a crash report whose exception message is the text, with
        /// the current log attached, and once as the "Feedback" event. The event is skipped when
        /// tracking is disabled, but the report is not.
        /// </summary>
        [HandleExceptions]
        public static void SendFeedaback(string text)
        {
            // Unlike InitCrashes, the name is built at call time from the stored _userId, so it
            // reflects the latest SetUserId.
            var fileName = $"{_userId}_{DateTime.Now:yyyy-MM-dd HH_mm_ss}.log";
            var attachments = new[] { ErrorAttachmentLog.AttachmentWithText(Services.Logger.GetLogs(1048576), fileName) };
            Crashes.TrackError(new FEEDBACKException(text), GetUserIdProp(), attachments);
            TrackFeedback(text);
        }

        /// <summary>
        /// Uploads the current log as an attachment to a marker error. The isReportProblem argument
        /// does not change what is sent.
        /// </summary>
        [HandleExceptions]
        public static void SendErrorLogs(bool isReportProblem = false)
        {
            var fileName = $"{_userId}_{DateTime.Now:yyyy-MM-dd HH_mm_ss}.log";
            var attachments = new[] { ErrorAttachmentLog.AttachmentWithText(Services.Logger.GetLogs(1048576), fileName) };
            Crashes.TrackError(new SendLogsFromAppException(), GetUserIdProp(), attachments);
        }

        /// <summary>
        /// Sends the event without checking IsTrackingDisabled. Integer answers are sent as their
        /// decimal strings.
        /// </summary>
        [HandleExceptions]
        internal static void SendQuestionFeedback(int id, string fullNumber, string activeExamStr, string questionText, int correctAnswer, int userAnswer, string feedback)
        {
            Analytics.TrackEvent(
                "Question Feedback",
                ToPropsWithUser(
                ("Id", id.ToString()),
                ("Full Number", fullNumber),
                ("Exam", activeExamStr),
                ("Text", questionText),
                ("Correct Answer", correctAnswer.ToString()),
                ("User Answer", userAnswer.ToString()),
                ("Feedback", feedback)));
        }

        /// <summary>
        /// Mutable record filled in by the payment flow and flattened by ToPropsList for
        /// TrackPayment. Properties left unset are sent as null values, except the four with
        /// defaults below.
        /// </summary>
        public class PaymentTrackingData
        {
            public string CheckoutResultMessage { get; set; }
            public string Currency { get; set; }
            public string Country { get; set; }
            public string LocalizedPrice { get; set; }
            public string ProductId { get; set; }
            public string PaymentState { get; set; }
            public string Time { get; set; }

            /// <summary>
            /// The pairs are listed in a fixed order. Viewing Time is computed at call time, so
            /// calling this later gives a larger number.
            /// </summary>
            public List<(string Item1, string Item2)> ToPropsList()
            {
                return new List<(string Item1, string Item2)>
                {
                    ("Source Page", SourcePage),
                    ("Close Action", CloseAction),
                    ("Checkout Result", CheckoutResult),
                    ("Checkout Result Message", CheckoutResultMessage),
                    ("Currency", Currency),
                    ("Country", Country),
                    ("Localized Price", LocalizedPrice),
                    ("Product Id", ProductId),
                    ("Payment State", PaymentState),
                    ("Time", Time),
                    ("Viewing Time", ((int)(DateTime.Now - AppearingTime).TotalSeconds).ToString())
                };
            }

            public string SourcePage { get; set; } = "Main Page";
            public string CloseAction { get; set; } = "Unknown";
            public string CheckoutResult { get; set; } = "Unknown";
            /// <summary>
            /// Defaults to when the object was constructed, so an object created before the page
            /// appears should reset it.
            /// </summary>
            public DateTime AppearingTime { get; set; } = DateTime.Now;
        }

        /// <summary>
        /// These marker exception types carry no data of their own. They let reports of logs,
        /// feedback, previous crashes and memory warnings be told apart by exception type in
        /// Crashes.
        /// </summary>
        private class SendLogsFromAppException : Exception { }
        class FEEDBACKException : Exception
        {
            /// <summary>
            /// The feedback text becomes the exception message, which is how it reaches the crash
            /// report.
            /// </summary>
            public FEEDBACKException(string msg) : base(msg)
            {

            }
        }
        class HasCrashedInLastSessionException : Exception { }
        class HasReceivedMemoryWarningInLastSessionException : Exception { }

        public class SubscriptionExpiredException : Exception { }
    }
}
