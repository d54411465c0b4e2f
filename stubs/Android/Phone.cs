// Stand-in for the phone itself (no Android here): the main-thread loop with its timers and alarms
// on a clock that moves only when the driver says so, the answers a person gives to dialogs, the
// Google account the sign-in screen returns, push messages and tokens from Firebase, and what
// the system keeps (notifications, hub registrations). Whoever drives the app (the launcher, a
// test) uses this class; the app's code never sees it.
using System;
using System.Collections.Generic;

using System.IO;
using System.Linq;
using System.Threading;
using Android.App;
using Android.Content;
using Android.Gms.Auth.Api.SignIn;
using Firebase.Messaging;
using WindowsAzure.Messaging;
using Xamarin.Forms;

namespace Android
{
    public static class Phone
    {
        public record Dialog(string Kind, string Title, string Message, string[] Buttons, string Answer);

        class Timer { public TimeSpan Due, Interval; public Func<bool> Tick; }

        static readonly Queue<Action> _queue = new Queue<Action>();
        static readonly List<Timer> _timers = new List<Timer>();
        static readonly AutoResetEvent _posted = new AutoResetEvent(false);
        static readonly Queue<string> _answers = new Queue<string>();
        static int _running;

        public static TextWriter Out { get; set; } = Console.Out;
        public static Thread MainThread { get; private set; }
        /// <summary>The phone's clock for Forms timers: it moves only through Advance.</summary>
        public static TimeSpan Clock { get; private set; }
        /// <summary>The phone's wall clock: this machine's time moved on by Advance.</summary>
        public static DateTimeOffset Now => DateTimeOffset.Now + Clock;
        public static bool NotificationsEnabled { get; set; } = true;
        public static Activity Activity { get; internal set; }
        /// <summary>The account the Google sign-in screen returns; null means the person cancels.</summary>
        public static GoogleSignInAccount GoogleAccount { get; set; }
        public static string AndroidId { get; set; } = "5eed0000c0ffee01";
        public static List<Dialog> Dialogs { get; } = new List<Dialog>();
        public static List<Notification> Notifications { get; } = new List<Notification>();
        public static List<Registration> HubRegistrations { get; } = new List<Registration>();

        internal static void Print(string text) => Out.WriteLine("[phone] " + text);

        /// <summary>Switches the phone on afresh: a new app context, nothing queued or kept.</summary>
        public static void Boot()
        {
            lock (_queue) { _queue.Clear(); _timers.Clear(); }
            _running = 0;
            _answers.Clear();
            Dialogs.Clear();
            Notifications.Clear();
            HubRegistrations.Clear();
            GoogleAccount = null;
            NotificationsEnabled = true;
            Activity = null;
            Clock = TimeSpan.Zero;
            App.Application.Context = new Context();
            Android.Screen.Forget();
            BecomeMainThread();
        }

        /// <summary>The calling thread becomes the main thread; awaits in UI code resume on its loop.</summary>
        internal static void BecomeMainThread()
        {
            MainThread = Thread.CurrentThread;
            SynchronizationContext.SetSynchronizationContext(new LoopContext());
        }

        public static void Post(Action action)
        {
            lock (_queue) _queue.Enqueue(action);
            _posted.Set();
        }

        internal static void StartTimer(TimeSpan interval, Func<bool> tick, TimeSpan? first = null)
        {
            lock (_queue) _timers.Add(new Timer { Due = Clock + (first ?? interval), Interval = interval, Tick = tick });
            _posted.Set();
        }

        /// <summary>
        /// Runs queued work and due timers until idle: nothing queued, no due timer, no UI handler
        /// (async void) still running, and the thread pool quiet for a moment. A handler that has
        /// made no progress for 5 s counts as waiting for the person.
        /// </summary>
        public static void Pump(double maxSeconds = 30)
        {
            var watch = System.Diagnostics.Stopwatch.StartNew();
            var progress = watch.Elapsed;
            while (watch.Elapsed.TotalSeconds < maxSeconds)
            {
                if (RunOne())
                {
                    progress = watch.Elapsed;
                    continue;
                }
                Android.Screen.Realise();
                if (QueuedCount() > 0)
                    continue;
                long done = ThreadPool.CompletedWorkItemCount;
                if (_posted.WaitOne(60) || ThreadPool.CompletedWorkItemCount != done || ThreadPool.PendingWorkItemCount > 0)
                    progress = watch.Elapsed;
                else if (_running == 0 || (watch.Elapsed - progress).TotalSeconds > 5)
                    return;
            }
        }

        /// <summary>Moves the clock on, firing each timer when its time comes, and pumps.</summary>
        public static void Advance(TimeSpan span)
        {
            var end = Clock + span;
            Pump();
            while (true)
            {
                Timer next;
                lock (_queue) next = _timers.Where(t => t.Due <= end).OrderBy(t => t.Due).FirstOrDefault();
                if (next == null)
                    break;
                if (next.Due > Clock)
                    Clock = next.Due;
                Pump();
            }
            Clock = end;
            Pump();
        }

        static int QueuedCount() { lock (_queue) return _queue.Count; }

        static bool RunOne()
        {
            Action action = null;
            Timer timer = null;
            lock (_queue)
            {
                if (_queue.Count > 0)
                    action = _queue.Dequeue();
                else if ((timer = _timers.Where(t => t.Due <= Clock).OrderBy(t => t.Due).FirstOrDefault()) != null)
                    _timers.Remove(timer);
            }
            if (action != null)
                action();
            else if (timer != null && timer.Tick())
                lock (_queue) { timer.Due += timer.Interval; _timers.Add(timer); }
            return action != null || timer != null;
        }

        class LoopContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state) => Phone.Post(() => d(state));

            public override void Send(SendOrPostCallback d, object state)
            {
                if (Thread.CurrentThread == MainThread)
                    d(state);
                else
                {
                    using var done = new ManualResetEventSlim();
                    Phone.Post(() => { try { d(state); } finally { done.Set(); } });
                    done.Wait();
                }
            }

            public override SynchronizationContext CreateCopy() => this;
            public override void OperationStarted() => Interlocked.Increment(ref _running);
            public override void OperationCompleted() => Interlocked.Decrement(ref _running);
        }

        /// <summary>Queues what the person answers to the next dialogs, in order: a button's text,
        /// a prompt's typed text, or null to cancel.</summary>
        public static void Answer(params string[] answers)
        {
            foreach (var a in answers ?? new string[] { null })
                _answers.Enqueue(a);
        }

        /// <summary>Shows a dialog: takes the next queued answer, else the fallback button.</summary>
        internal static string Show(string kind, string title, string message, string[] buttons, string fallback)
        {
            var answer = _answers.Count > 0 ? _answers.Dequeue() : fallback;
            var shown = buttons.Where(b => b != null).ToArray();
            Dialogs.Add(new Dialog(kind, title, message, shown, answer));
            Print($"{kind} \"{title}\": {message} [{string.Join("|", shown)}] -> {answer ?? "(cancel)"}");
            return answer;
        }

        /// <summary>What is on screen: the top popup, else the page Shell shows, else the main page.</summary>
        public static Page Screen => Android.Screen.Current;

        /// <summary>The page on screen as text: its type and the texts of its visible labels,
        /// buttons and entries.</summary>
        public static string Describe(Page page = null) => Android.Screen.Describe(page ?? Screen);

        /// <summary>Firebase delivers a push message to the app's messaging service.</summary>
        public static void Push(IDictionary<string, string> data, string from = "firebase") =>
            ToMessagingService(s => s.OnMessageReceived(new RemoteMessage(from, data)));

        /// <summary>Firebase issues a new token to the app's messaging service.</summary>
        public static void NewToken(string token) => ToMessagingService(s => s.OnNewToken(token));

        static void ToMessagingService(Action<FirebaseMessagingService> deliver)
        {
            var type = Activity.GetType().Assembly.GetTypes()
                .First(t => typeof(FirebaseMessagingService).IsAssignableFrom(t) && !t.IsAbstract);
            var service = (FirebaseMessagingService)Activator.CreateInstance(type);
            Post(() => deliver(service));
            Pump();
        }

        /// <summary>The person taps a shown notification: its intent reaches the running activity.</summary>
        public static void Tap(Notification notification)
        {
            Print($"notification tapped: {notification.Title}");
            Post(() => Activity.PerformNewIntent(notification.ContentIntent?.Intent ?? new Intent()));
            Pump();
        }
    }
}
