// Stand-in for the Android SDK bindings (Mono.Android: Android.App, Android.Content, Android.OS,
// Android.Views, Android.Widget, Android.Graphics, Android.Util, Android.Provider,
// Android.Runtime, Java.*) and AndroidX.Core, not runnable here: only the members the head
// calls, plus the host's entry points (attach, create, start, new intent) that Android itself
// would call. The phone's state lives in Android.Phone.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;
using Android.Views;

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Icon { get; set; }
        public string Theme { get; set; }
        public ConfigChanges ConfigurationChanges { get; set; }
        public ScreenOrientation ScreenOrientation { get; set; }
        public LaunchMode LaunchMode { get; set; }
        public bool MainLauncher { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServiceAttribute : Attribute
    {
        public bool Exported { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions) => Actions = actions;
        public string[] Actions { get; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BroadcastReceiverAttribute : Attribute
    {
        public bool Enabled { get; set; }
        public bool Exported { get; set; }
    }

    public enum Result { Canceled = 0, Ok = -1 }

    public class Application
    {
        public static Context Context { get; internal set; }
    }

    public class Service : Context
    {
    }

    public abstract class BroadcastReceiver : Context
    {
        public abstract void OnReceive(Context context, Intent intent);
    }

    public class Activity : Context
    {
        Context _base;

        public Window Window { get; } = new Window();
        public Intent Intent { get; internal set; } = new Intent();
        public ScreenOrientation RequestedOrientation { get; set; }
        public int Theme { get; private set; }
        public Configuration OverrideConfiguration { get; private set; }
        public override Resources Resources => _base?.Resources ?? base.Resources;

        public void SetTheme(int resId) => Theme = resId;
        public void ApplyOverrideConfiguration(Configuration configuration) => OverrideConfiguration = configuration;

        // The host's part: Android calls these in this order when it launches the activity.
        public void Attach(Context baseContext) => AttachBaseContext(baseContext);
        public void PerformCreate(Bundle savedInstanceState)
        {
            Phone.Activity = this;
            OnCreate(savedInstanceState);
        }
        public void PerformStart() => OnStart();
        public void PerformNewIntent(Intent intent) => OnNewIntent(intent);

        protected virtual void AttachBaseContext(Context newBase) => _base = newBase;
        protected virtual void OnCreate(Bundle savedInstanceState) { }
        protected virtual void OnStart() { }
        protected virtual void OnNewIntent(Intent intent) { }
        protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data) { }
        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults) { }

        /// <summary>The started screen (e.g. Google sign-in) answers through its intent, later, on the main loop.</summary>
        public void StartActivityForResult(Intent intent, int requestCode)
        {
            Phone.Post(() =>
            {
                var data = intent.Answer?.Invoke();
                Phone.Print($"activity for result {requestCode}: {(data != null ? "ok" : "canceled")}");
                OnActivityResult(requestCode, data != null ? Result.Ok : Result.Canceled, data);
            });
        }
    }

    public enum NotificationImportance { Default = 3 }

    public class NotificationChannel
    {
        /// <summary>
        /// The importance is ignored here, while the Android channel keeps it as its Importance.
        /// </summary>
        public NotificationChannel(string id, string name, NotificationImportance importance)
        {
            Id = id;
            Name = name;
        }

        public string Id { get; }
        public string Name { get; }
        public string Description { get; set; }
    }

    public class Notification
    {
        public string Title { get; internal set; }
        public string Text { get; internal set; }
        public string ChannelId { get; internal set; }
        public PendingIntent ContentIntent { get; internal set; }
    }

    public class NotificationManager
    {
        internal static readonly NotificationManager Instance = new NotificationManager();

        public static NotificationManager FromContext(Context context) => Instance;

        public void CreateNotificationChannel(NotificationChannel channel) =>
            Phone.Print($"notification channel {channel.Id ?? "(null)"}");

        public bool AreNotificationsEnabled() => Phone.NotificationsEnabled;

        public void Notify(int id, Notification notification)
        {
            Phone.Notifications.Add(notification);
            Phone.Print($"notification {id}: {notification.Title}: {notification.Text}");
        }
    }

    [Flags]
    public enum PendingIntentFlags { Mutable = 33554432 }

    public class PendingIntent
    {
        public Intent Intent { get; private set; }
        /// <summary>Android matches pending intents by request code and target, not by extras.</summary>
        internal (int, Type) Key { get; private set; }

        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags) =>
            new PendingIntent { Intent = intent, Key = (requestCode, intent.Type) };

        public static PendingIntent GetBroadcast(Context context, int requestCode, Intent intent, PendingIntentFlags flags) =>
            new PendingIntent { Intent = intent, Key = (requestCode, intent.Type) };
    }

    public enum AlarmType { RtcWakeup = 0 }

    /// <summary>Alarms on the phone's wall clock (Phone.Now): when one goes off, its broadcast
    /// reaches a new instance of the receiver the intent names, on the main loop.</summary>
    public class AlarmManager
    {
        internal static readonly AlarmManager Instance = new AlarmManager();

        readonly Dictionary<(int, Type), object> _alarms = new Dictionary<(int, Type), object>();

        public void Set(AlarmType type, long triggerAtMillis, PendingIntent operation) => SetRepeating(type, triggerAtMillis, 0, operation);

        public void SetRepeating(AlarmType type, long triggerAtMillis, long intervalMillis, PendingIntent operation)
        {
            var alarm = _alarms[operation.Key] = new object();
            var at = DateTimeOffset.FromUnixTimeMilliseconds(triggerAtMillis);
            var due = at - Phone.Now;
            Phone.Print($"alarm {operation.Key.Item1} set for {at.ToLocalTime():g}" + (intervalMillis > 0 ? $", every {TimeSpan.FromMilliseconds(intervalMillis)}" : ""));
            Phone.StartTimer(TimeSpan.FromMilliseconds(intervalMillis), () =>
            {
                if (!_alarms.TryGetValue(operation.Key, out var current) || current != alarm)
                    return false;
                if (intervalMillis == 0)
                    _alarms.Remove(operation.Key);
                ((BroadcastReceiver)Activator.CreateInstance(operation.Intent.Type)).OnReceive(Application.Context, operation.Intent);
                return intervalMillis > 0;
            }, due > TimeSpan.Zero ? due : TimeSpan.Zero);
        }

        public void Cancel(PendingIntent operation) => _alarms.Remove(operation.Key);
    }
}

namespace Android.Content
{
    public class Context
    {
        public const string NotificationService = "notification";
        public const string AlarmService = "alarm";

        public virtual Resources Resources { get; } = new Resources();
        public ContentResolver ContentResolver { get; } = new ContentResolver();
        public Context ApplicationContext => App.Application.Context;

        public object GetSystemService(string name) =>
            name == NotificationService ? App.NotificationManager.Instance : name == AlarmService ? App.AlarmManager.Instance : null;
    }

    public class ContentResolver
    {
    }

    [Flags]
    public enum ActivityFlags { ClearTop = 67108864 }

    public class Intent
    {
        Bundle _extras;

        public Intent() { }
        public Intent(Context context, Type type) => Type = type;

        public Type Type { get; }
        public Bundle Extras => _extras;
        /// <summary>How the started screen answers: the result data, or null when cancelled.</summary>
        internal Func<Intent> Answer { get; set; }
        internal object Payload { get; set; }

        /// <summary>
        /// The flags are dropped in this stub; Android adds them to the intent.
        /// </summary>
        public Intent AddFlags(ActivityFlags flags) => this;

        public Intent PutExtra(string name, string value)
        {
            (_extras ??= new Bundle()).Values[name] = value;
            return this;
        }

        public Intent PutExtra(string name, int value) => PutExtra(name, value.ToString());

        public int GetIntExtra(string name, int defaultValue) => int.TryParse(GetStringExtra(name), out var v) ? v : defaultValue;

        public string GetStringExtra(string name) => _extras != null && _extras.Values.TryGetValue(name, out var v) ? v : null;
    }
}

namespace Android.Content.PM
{
    [Flags]
    public enum ConfigChanges { Orientation = 128, ScreenSize = 1024 }

    public enum ScreenOrientation { FullUser = 13 }

    public enum LaunchMode { SingleTop = 1 }

    public enum Permission { Granted = 0, Denied = -1 }
}

namespace Android.Content.Res
{
    public class Configuration
    {
        public Configuration() { }
        /// <summary>
        /// Only FontScale is copied, whereas the Android copy constructor copies every field.
        /// </summary>
        public Configuration(Configuration other) => FontScale = other.FontScale;

        public float FontScale { get; set; } = 1f;
    }

    public class Resources
    {
        public Configuration Configuration { get; } = new Configuration();
    }
}

namespace Android.OS
{
    public class Bundle
    {
        internal Dictionary<string, string> Values { get; } = new Dictionary<string, string>();
    }

    public enum BuildVersionCodes { O = 26, Tiramisu = 33 }

    public static class Build
    {
        public static class VERSION
        {
            /// <summary>
            /// Always Tiramisu here, while Android reports the device's own API level.
            /// </summary>
            public static BuildVersionCodes SdkInt => BuildVersionCodes.Tiramisu;
        }
    }
}

namespace Android.Provider
{
    public static class Settings
    {
        public static class Secure
        {
            public const string AndroidId = "android_id";

            public static string GetString(ContentResolver resolver, string name) => name == AndroidId ? Phone.AndroidId : null;
        }
    }
}

namespace Android.Runtime
{
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public sealed class GeneratedEnumAttribute : Attribute
    {
    }

    public static class ResourceIdManager
    {
        public static void UpdateIdValues() { }
    }
}

namespace Android.Views
{
    public enum WindowFeatures { ActionBar = 8 }

    public class Window
    {
        public Graphics.Color StatusBarColor { get; private set; }

        public bool RequestFeature(WindowFeatures feature) => true;

        public void SetStatusBarColor(Graphics.Color color)
        {
            StatusBarColor = color;
            Phone.Print($"status bar colour {color}");
        }
    }

    public enum MeasureSpecMode { Unspecified = 0, AtMost = int.MinValue }

    public class View
    {
        public View(Context context) => Context = context;

        public Context Context { get; }
        public Graphics.Drawables.Drawable Background { get; set; }
        public int MeasuredHeight { get; protected set; }

        public static class MeasureSpec
        {
            public static int MakeMeasureSpec(int size, MeasureSpecMode mode) => (size & 0x3fffffff) | (int)mode;
        }
    }
}

namespace Android.Widget
{
    using Android.Util;

    /// <summary>Measures text as the phone's font would: half an em per character, lines of 1.2 em.</summary>
    public class TextView : View
    {
        string _text = "";
        float _size = 14;

        public TextView(Context context) : base(context) { }

        public Graphics.Typeface Typeface { get; set; }

        public enum BufferType { Normal }

        public void SetText(string text, BufferType type) => _text = text ?? "";
        public void SetTextSize(ComplexUnitType unit, float size) => _size = size;

        public void Measure(int widthMeasureSpec, int heightMeasureSpec)
        {
            var width = Math.Max(1, widthMeasureSpec & 0x3fffffff);
            var perLine = Math.Max(1, (int)(width / (_size * 0.5f)));
            var lines = Math.Max(1, (_text.Length + perLine - 1) / perLine);
            MeasuredHeight = (int)Math.Ceiling(lines * _size * 1.2);
        }
    }
}

namespace Android.Util
{
    public enum ComplexUnitType { Px = 0 }
}

namespace Android.Graphics
{
    public struct Color
    {
        public Color(byte r, byte g, byte b, byte a)
        {
            R = r; G = g; B = b; A = a;
        }

        public byte R, G, B, A;

        public override string ToString() => $"#{A:X2}{R:X2}{G:X2}{B:X2}";
    }

    public enum TypefaceStyle { Normal = 0 }

    public class Typeface
    {
        public string Family { get; private set; }

        public static Typeface Default { get; } = new Typeface { Family = "sans-serif" };

        public static Typeface Create(string familyName, TypefaceStyle style) => new Typeface { Family = familyName };
    }
}

namespace Android.Graphics.Drawables
{
    public class Drawable
    {
    }

    public class GradientDrawable : Drawable
    {
        public float[] CornerRadii { get; private set; }

        public void SetCornerRadii(float[] radii) => CornerRadii = radii;
    }
}

namespace Java.Lang
{
    public class Object
    {
    }

    public static class JavaSystem
    {
        public static long CurrentTimeMillis() => Android.Phone.Now.ToUnixTimeMilliseconds();
    }
}

namespace Java.Util
{
    /// <summary>The stand-in phone's locale: US English unless the driver sets another (a script
    /// as in "sr_RS_#Latn").</summary>
    public class Locale
    {
        readonly string _language, _country, _script;

        public Locale(string language, string country, string script = "")
        {
            _language = language;
            _country = country;
            _script = script;
        }

        public static Locale Default { get; set; } = new Locale("en", "US");

        /// <summary>
        /// Always "English" whatever the locale, while Java gives the display name of the locale's
        /// own language.
        /// </summary>
        public string DisplayLanguage => "English";

        /// <summary>Java's form: language_COUNTRY, then _#Script when there is one.</summary>
        public override string ToString() => _language + "_" + _country + (_script != "" ? "_#" + _script : "");

        /// <summary>The BCP 47 form: language-Script-COUNTRY.</summary>
        public string ToLanguageTag() => _language + (_script != "" ? "-" + _script : "") + "-" + _country;
    }
}

namespace AndroidX.Core.App
{
    using Android.App;

    public static class NotificationCompat
    {
        public class Builder
        {
            readonly Notification _notification = new Notification();

            public Builder(Context context, string channelId) => _notification.ChannelId = channelId;

            public Builder SetContentTitle(string title) { _notification.Title = title; return this; }
            public Builder SetContentText(string text) { _notification.Text = text; return this; }
            /// <summary>
            /// Icon, auto-cancel and show-when are ignored in this stub, while the AndroidX builder
            /// records them on the notification.
            /// </summary>
            public Builder SetSmallIcon(int icon) => this;
            public Builder SetAutoCancel(bool autoCancel) => this;
            public Builder SetShowWhen(bool show) => this;
            public Builder SetContentIntent(PendingIntent intent) { _notification.ContentIntent = intent; return this; }
            public Builder SetChannelId(string channelId) { _notification.ChannelId = channelId; return this; }
            public Notification Build() => _notification;
        }
    }
}

namespace AndroidX.Core.Content
{
    /// <summary>MainActivity names this namespace in a using and calls nothing from it.</summary>
    public static class ContextCompat
    {
    }
}
