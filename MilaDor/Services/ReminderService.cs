/*
 * Schedules local notifications through LocalNotificationCenter: a periodic learning reminder, a
 * fixed series of five motivational pushes, and text lookup for discount notifications. Scheduling
 * paths build a NotificationRequest and pass it to ScheduleNotificationRequest, which picks the
 * repeat type and platform sound and logs whether Show succeeded. Reminder ids 100 and 101 are
 * cancelled and recreated on every reminder call, while motivational ids 1501 to 1505 are added
 * only when not already pending. Discount titles and bodies sit in two parallel lists whose
 * positions map to Discounts.Days values by an offset of 501 in both directions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace MilaDor.Services
{
    public abstract class ReminderService
    {
        /// <summary>
        /// Repeat mode stored on a schedule: TimeInterval is 0 and No is 1.
        /// </summary>
        public enum NotificationRepeat
        {
            TimeInterval = 0,
            No
        }

        /// <summary>
        ///     Initialize the reminder service. Anything that needs one-time initialization should be added to this method
        /// </summary>
        [HandleExceptions]
        public static void Init()
        {
            if (Device.RuntimePlatform == Device.iOS)
            {
            }
            else if (Device.RuntimePlatform == Device.Android)
            {
            }
        }

        public enum Period
        {
            Day1,
            Day2,
            Day3,
            Day4,
            OnceAWeek
        }

        /// <summary>
        /// Labels listed in the same order as Period, so position 0 to 4 lines up with Day1 through
        /// OnceAWeek.
        /// </summary>
        public static readonly List<string> PeriodOptions = new List<string>
        {
            "Every Day",
            "Every 2 days",
            "Every 3 days",
            "Every 4 days",
            "Once a Week"
        };

        /// <summary>
        /// Holds an entry for every Period value, so lookups with a declared Period find a key; a
        /// value cast from outside the enum would throw KeyNotFoundException.
        /// </summary>
        public static readonly Dictionary<Period, TimeSpan> Inervals = new Dictionary<Period, TimeSpan>
        {
            {Period.Day1, TimeSpan.FromDays(1)},
            {Period.Day2, TimeSpan.FromDays(2)},
            {Period.Day3, TimeSpan.FromDays(3)},
            {Period.Day4, TimeSpan.FromDays(4)},
            {Period.OnceAWeek, TimeSpan.FromDays(7)}
        };

        /// <summary>
        ///     Schedules a local notification to run at the specified time, repeated with the given period
        /// </summary>
        /// <param name="period">The period</param>
        /// <param name="time">The time of day for the local notification to run</param>
        /// <returns>A task to execute</returns>
        public static async Task ScheduleReminders(Period period, TimeSpan time)
        {
            try
            {
                // The reminder time is built on today's date with seconds set to zero; for
                // example, time 09:30:45 gives today at 09:30:00.
                DateTime now = DateTime.Now;
                DateTime notifyTime = new DateTime(now.Year, now.Month, now.Day, time.Hours, time.Minutes, 0);

                // Removes both reminder ids first so a new period or time replaces the previous
                // pair instead of adding to it.
                LocalNotificationCenter.Current.Cancel(new[] { 100, 101 });

                TimeSpan interval = Inervals[period];

                string title = $"🎓 Learning Reminder";
                string description = $"Tap to pass a quizz and learn something new about {App.TechnologyName}";

                // Id 100 repeats with the chosen interval, starting from today's time even when
                // that moment has already passed.
                await ScheduleNotificationRequest(100, title, description, notifyTime, interval, "Learning Reminder");

                // Id 101 is a one-shot added only when today's time is still ahead: at 18:00 a
                // 20:00 reminder gets both ids, while a 09:30 reminder gets only id 100.
                if (notifyTime > now)
                    await ScheduleNotificationRequest(101, title, description, notifyTime, null, "Learning Reminder");

            }
            catch (Exception ex)
            {
                // Any failure, including the dictionary lookup, is reported to the user rather
                // than rethrown.
                App.Error("Unable to schedule reminders - " + ex.Message, "Oops!", "OK", ex);
            }
        }

        public static async Task ScheduleNotificationRequest(int id, string title, string description, DateTime scheduleTime, TimeSpan? interval, string returningData = "Learning Reminder")
        {
            // A null interval makes a single notification with RepeatType No; a value makes it
            // repeat with TimeInterval.
            NotificationRequest request = new NotificationRequest
            {
                NotificationId = id,
                Title = title,
                Description = description,
                ReturningData = returningData,
                Schedule =
                {
                    NotifyTime = scheduleTime,
                    NotifyRepeatInterval = interval,
                    RepeatType = interval.HasValue ? NotificationRepeat.TimeInterval : NotificationRepeat.No
                }
            };

            try
            {
                // The sound is named with its .aiff extension on iOS and without an extension on
                // Android; other platforms keep the empty default.
                if (Device.RuntimePlatform == Device.iOS)
                    request.Sound = "good_things_happen.aiff";
                else if (Device.RuntimePlatform == Device.Android)
                    request.Sound = "good_things_happen";
            }
            catch { }

            bool res = await LocalNotificationCenter.Current.Show(request);

            // A false result from Show is logged and ends the method without throwing, so callers
            // cannot tell scheduling failed.
            if(!res)
            {
                Logger.Error($"Unable to schedule local push notification: {title}");
                return;
            }
            
            Logger.Log($"Local Push Notification #{id} scheduled: {scheduleTime}");
        }

        [HandleExceptions]
        private static async Task LogPendingNotifications()
        {
            // Writes every pending notification to the log with its id, returning data, text and
            // schedule, one indented block per entry.
            List<LocalNotificationCenter.NotificationItem> reminders = await LocalNotificationCenter.Current.GetPendingNotificationList();

            System.Text.StringBuilder sb = new System.Text.StringBuilder("LOCAL PENDING REMINDERS:").AppendLine("\t");

            foreach (LocalNotificationCenter.NotificationItem reminder in reminders)
            {
                // A missing schedule is replaced by an empty one so the formatting below still
                // runs.
                NotificationRequestSchedule s = reminder.Schedule ?? new NotificationRequestSchedule();
                string schedule = $"Repeat: {s.RepeatType} | Time: {s.NotifyTime ?? null} | " + 
                    $"Interval: {Utils.GetReadbleTimeSpan(s.NotifyRepeatInterval)}";

                sb.AppendLine($"\tNotification #{reminder.NotificationId} ({reminder.ReturningData}):")
                    .AppendLine($"\t\t{reminder.Title}")
                    .AppendLine($"\t\t{reminder.Description}")
                    .AppendLine($"\t\t{schedule}")
                    .AppendLine();
            }

            Logger.Log(sb.ToString());
        }

        public static async Task RunTest()
        {
            // Uses id 100, the same id as the repeating learning reminder, firing five seconds
            // from now and then every ten seconds.
            NotificationRequest request = new NotificationRequest
            {
                NotificationId = 100,
                Title = "Test",
                Description = "Test Description",
                ReturningData = "Dummy data",
                Schedule =
                {
                    NotifyTime = DateTime.Now.AddSeconds(5),
                    NotifyRepeatInterval = TimeSpan.FromSeconds(10),
                    RepeatType = NotificationRepeat.TimeInterval
                }
            };

            await LocalNotificationCenter.Current.Show(request);
        }

        /// <summary>
        /// Motivational notification ids are this base plus the day number 1 to 5, giving 1501 to
        /// 1505.
        /// </summary>
        public const int _MotivationNotificationBaseId = 1500;

        private static readonly List<string> DiscountText = new List<string>
        {
            "Get All Exams bundle and save 70%",
            "Discount for All Exams bundle",
            $"Up to 50% OFF for All Exams bundle",
            "💎 Last chance to get full access with huge discount",
            $"Biggest discount ever for All Exams bundle 🎁",
            $"🔥 Buy All Exams bundle and crash any {App.TechnologyName} exam",
        };

        private static readonly List<string> DiscountTitle = new List<string>
        {
            "💎 Limited Offer",
            "🔮 Today Only",
            "⚫ Super Deal",
            "⚡ Flash Sale",
            "⏰ Few hours left",
            "☝️ Personal Offer",
        };

        /// <summary>
        /// Only the first five entries are reached by the scheduling loop, through index day minus
        /// one; later entries are reachable only by calling GetMotivationNotificationText directly.
        /// </summary>
        private static List<(string title, string body)> PushTexts = new List<(string title, string body)>
        {
            //day 1 = tomorrow
            (title: $"Keep Learning!",                        body: $"🔮 Transform Your Future with {App.TechnologyName}"),                                                                        //1                motivational 
            (title: $"Become an {App.TechnologyName} Champion 🏆",           body: $"🚀 Master {App.TechnologyName} and earn your champion status by learning the content inside the app and passing the quizzes!"),    //2                motivational 
            (title: $"Level Up Your {App.TechnologyName} Skills 🆙",         body: $"💪 Take your {App.TechnologyName} skills to the next level by completing the content inside the app and passing the quizzes with flying colors!"), //3                motivational 
            (title: $"Empower Your Career with {App.TechnologyName}",       body: $"🔑 Unlock your full potential and empower your career with {App.TechnologyName} by learning the content inside the app and acing the quizzes!"),          //4                motivational 
            (title: $"{App.TechnologyName} Mastery is Within Reach",         body: $"🚀 Achieve {App.TechnologyName} mastery and make your mark in the industry by studying the content inside the app and nailing the quizzes!"),              //5                motivational 
            (title: $"Great work! 👍",                        body: $"Keep up the good work in {App.TechnologyName} and keep making a difference"),
            (title: $"Don't give up! 💪",                     body: $"With {App.TechnologyName}, you have the power to achieve great things"),
            (title: $"Keep pushing forward with {App.TechnologyName}",    body: $"🚀 You are making a positive impact in the {App.TechnologyName} world"),
            (title: $"🌟 Believe in yourself with {App.TechnologyName}",                    body: $"You have what it takes to excel in this field"),
        };

        public static (string title, string body) GetMotivationNotificationText( int index )
        {
            // Any out-of-range index, negative or past the end, falls back to the first message
            // instead of throwing.
            if (index >= PushTexts.Count || index < 0)
                index = 0;
            return (PushTexts[index].title, PushTexts[index].body);
        }

        public static async Task ScheduleMotivationalNotifications()
        {
            try
            {
                // Older notifications are cancelled before the series is scheduled; an exception
                // anywhere stops the remaining days and is only logged.
                await Discounts.CancelPreviousVersionNotifications();
                for (int day = 1; day <= 5; day++)
                {
                    await ScheduleOneMotivationalNotification(day);
                }
            }
            catch(Exception e)
            {
                Logger.Error("ReminderService.ScheduleMotivationalNotifications", e);
            }
        }

        private static DateTime LocalPushDateByNumber(int day)
        {
            DateTime result;

            // Maps the series position to a delay of 1, 5, 10, 15 or 21 days from now, keeping the
            // current time of day; any other number gets 30 days.
            switch (day)
            {
                case 1:
                        result = DateTime.Now.AddDays(1);
                        break;
                case 2:
                        result = DateTime.Now.AddDays(5);
                        break;
                case 3:
                        result = DateTime.Now.AddDays(10);
                        break;
                case 4:
                        result = DateTime.Now.AddDays(15);
                        break;
                case 5:
                        result = DateTime.Now.AddDays(21);
                        break;
                default:
                        result = DateTime.Now.AddDays(30);
                        break;
            }

            return result;
        }

        private static async Task ScheduleOneMotivationalNotification(int day)
        {
            DateTime date = LocalPushDateByNumber(day);
          
            // Day 3, for example, takes PushTexts index 2 and is scheduled ten days ahead with id
            // 1503.
            var ( title, body ) = GetMotivationNotificationText(day - 1);

            int notId = _MotivationNotificationBaseId + day;

            // Skips an id that is already pending, so calling the series again does not push its
            // dates further out.
            var ps = await LocalNotificationCenter.Current.GetPendingNotificationList();
            if (ps.Any(nr => nr.NotificationId == notId))
                return;

            // Passes a null interval, so each motivational notification fires once.
            await ReminderService.ScheduleNotificationRequest(
                notId, 
                title, 
                body, 
                date, 
                null, 
                "Motivational"
                );
            
            // The pending list is logged after each notification, once per scheduled day.
            await LogPendingNotifications();
        }

        public static Discounts.Days? GetDayByBody(string body)
        {
            if (string.IsNullOrEmpty(body))
                return null;

            // Requires an exact match with a discount body; index n maps to Discounts.Days value
            // 501 plus n, so the first body gives 501.
            int n = DiscountText.IndexOf(body);

            if (n < 0)
                return null;

            return (Discounts.Days)(501 + n);
        }

        public static (string title, string body) GetDiscountNotificationText(Discounts.Days day)
        {
            try
            {
                // Reverses the offset used by GetDayByBody: value 503 gives index 2 in both lists.
                int n = (int)day - 501;
                string title = DiscountTitle[n];
                string body = DiscountText[n];
                return (title, body);
            }
            catch(Exception e)
            {
                // Values outside the list range throw ArgumentOutOfRangeException, which is caught
                // here and answered with fixed fallback text.
                Logger.Error("GetOfferNotificationText: unable to get text for notification", e);
                return ("Limited Offer", "💎 Get All Exams bundle and save 70%");
            }
        }
    }

    class NotificationRequest
    {
        public int NotificationId { get; set; }
        public string Title { get; set; } = "";
        public string Description { get; set; } = "";
        public string ReturningData { get; set; } = "";
        /// <summary>
        /// Object initializers that write Schedule = { ... } set properties on this existing
        /// instance, so without this default they would throw NullReferenceException.
        /// </summary>
        public NotificationRequestSchedule Schedule { get; set; } = new NotificationRequestSchedule();
        public string Sound { get; internal set; } = "";
    }

    public class NotificationRequestSchedule
    {
        /// <summary>
        /// Holds a NotificationRepeat value typed as object; setters are internal, so only code in
        /// the same assembly can set them.
        /// </summary>
        public object RepeatType { get; internal set; }
        public object NotifyTime { get; internal set; }
        public TimeSpan? NotifyRepeatInterval { get; internal set; }
    }
}
