// Replacement for Xamarin.Essentials on this machine: the served 1.8.1 netstandard build throws
// NotImplementedInReferenceAssemblyException for every platform API, so the members the app calls
// are written here against the stand-in phone (data folder from MILADOR_DATA_DIR).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class FileSystem
    {
        public static string AppDataDirectory
        {
            get
            {
                var dir = Environment.GetEnvironmentVariable("MILADOR_DATA_DIR");
                if (string.IsNullOrEmpty(dir))
                    dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "MilaDor");
                Directory.CreateDirectory(dir);
                return dir;
            }
        }

        public static string CacheDirectory => Directory.CreateDirectory(Path.Combine(AppDataDirectory, "cache")).FullName;
    }

    /// <summary>Key/value pairs kept in preferences.txt in the app-data folder, one escaped pair a line.</summary>
    public static class Preferences
    {
        static string FilePath => Path.Combine(FileSystem.AppDataDirectory, "preferences.txt");

        static Dictionary<string, string> Read() =>
            File.Exists(FilePath)
                ? File.ReadAllLines(FilePath).Select(l => l.Split('=')).Where(p => p.Length == 2)
                    .ToDictionary(p => Uri.UnescapeDataString(p[0]), p => Uri.UnescapeDataString(p[1]))
                : new Dictionary<string, string>();

        public static string Get(string key, string defaultValue) =>
            Read().TryGetValue(key, out var value) ? value : defaultValue;

        public static void Set(string key, string value)
        {
            var all = Read();
            // A null value is stored as an empty string, so a later Get returns "" and not its
            // default. Xamarin.Essentials removes the key instead.
            all[key] = value ?? "";
            File.WriteAllLines(FilePath, all.Select(p => Uri.EscapeDataString(p.Key) + "=" + Uri.EscapeDataString(p.Value)));
        }
    }

    public enum NetworkAccess { Unknown, None, Local, ConstrainedInternet, Internet }

    public class ConnectivityChangedEventArgs : EventArgs
    {
        public ConnectivityChangedEventArgs(NetworkAccess access) => NetworkAccess = access;
        public NetworkAccess NetworkAccess { get; }
        public override string ToString() => $"{nameof(NetworkAccess)}: {NetworkAccess}";
    }

    /// <summary>The stand-in phone's network: Internet until whoever drives the phone sets another state.</summary>
    public static class Connectivity
    {
        static NetworkAccess _access = NetworkAccess.Internet;

        public static event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged;

        public static NetworkAccess NetworkAccess
        {
            get => _access;
            // Xamarin.Essentials has no setter here. This one lets whoever drives the phone change
            // the state. Setting the current value again raises no ConnectivityChanged, and a
            // change raises it at once on the setting thread.
            set
            {
                if (_access == value) return;
                _access = value;
                ConnectivityChanged?.Invoke(null, new ConnectivityChangedEventArgs(value));
            }
        }
    }

    public readonly struct DevicePlatform
    {
        readonly string _name;
        DevicePlatform(string name) => _name = name;
        public static DevicePlatform Android { get; } = new DevicePlatform("Android");
        public override string ToString() => _name ?? "";
    }

    public readonly struct DeviceIdiom
    {
        readonly string _name;
        DeviceIdiom(string name) => _name = name;
        public static DeviceIdiom Phone { get; } = new DeviceIdiom("Phone");
        public override string ToString() => _name ?? "";
    }

    public enum DeviceType { Unknown, Physical, Virtual }

    /// <summary>The stand-in phone's own values.</summary>
    public static class DeviceInfo
    {
        public static string Model => "Phone";
        public static string Manufacturer => "Stand-in";
        public static string Name => "stand-in";
        public static string VersionString => "13";
        public static Version Version => new Version(13, 0);
        public static DevicePlatform Platform => DevicePlatform.Android;
        public static DeviceIdiom Idiom => DeviceIdiom.Phone;
        public static DeviceType DeviceType => DeviceType.Virtual;
    }

    public readonly struct DisplayInfo
    {
        public DisplayInfo(double width, double height, double density)
        {
            Width = width;
            Height = height;
            Density = density;
        }

        public double Width { get; }
        public double Height { get; }
        public double Density { get; }
    }

    public static class DeviceDisplay
    {
        /// <summary>
        /// A fixed 1080 by 2340 screen at density 3. The real value comes from the device.
        /// </summary>
        public static DisplayInfo MainDisplayInfo => new DisplayInfo(1080, 2340, 3);
    }

    /// <summary>Version name and build number of the app assembly (Major.Minor and Build of its version).</summary>
    public static class AppInfo
    {
        /// <summary>
        /// The real AppInfo reads the installed package's version name and code. Here they come
        /// from the app assembly's version. With no Application.Current the fallback 1.0.0 gives
        /// VersionString "1.0" and BuildString "0".
        /// </summary>
        static Version AppVersion => Xamarin.Forms.Application.Current?.GetType().Assembly.GetName().Version ?? new Version(1, 0, 0);
        public static string VersionString => $"{AppVersion.Major}.{AppVersion.Minor}";
        public static string BuildString => AppVersion.Build.ToString();
    }

    public static class VersionTracking
    {
        public static string CurrentBuild => AppInfo.BuildString;
    }

    /// <summary>The stand-in phone has no browser or other apps: what would be opened is printed.</summary>
    public static class Launcher
    {
        public static Task OpenAsync(string uri)
        {
            Console.WriteLine($"[phone] open {uri}");
            return Task.CompletedTask;
        }

        public static Task<bool> TryOpenAsync(string uri)
        {
            Console.WriteLine($"[phone] open {uri}");
            return Task.FromResult(true);
        }
    }

    public class ShareFile
    {
        public ShareFile(string fullPath) => FullPath = fullPath;
        public string FullPath { get; }
    }

    public class ShareFileRequest
    {
        public string Title { get; set; }
        public ShareFile File { get; set; }
    }

    public class ShareTextRequest
    {
        public string Title { get; set; }
        public string Text { get; set; }
        public string Uri { get; set; }
    }

    /// <summary>The share sheet of the stand-in phone: the shared item is printed.</summary>
    public static class Share
    {
        public static Task RequestAsync(ShareFileRequest request)
        {
            Console.WriteLine($"[phone] share file {request.File?.FullPath}");
            return Task.CompletedTask;
        }

        public static Task RequestAsync(ShareTextRequest request)
        {
            Console.WriteLine($"[phone] share text {request.Text} {request.Uri}");
            return Task.CompletedTask;
        }
    }

    public static class Clipboard
    {
        static string _text;

        public static Task SetTextAsync(string text)
        {
            _text = text;
            return Task.CompletedTask;
        }

        public static Task<string> GetTextAsync() => Task.FromResult(_text);
    }

    public class WebAuthenticatorResult
    {
        public Dictionary<string, string> Properties { get; } = new Dictionary<string, string>();
    }

    /// <summary>Sign in with Apple exists only on iOS; the stand-in phone is Android and has none.</summary>
    public static class AppleSignInAuthenticator
    {
        public class Options
        {
            public bool IncludeEmailScope { get; set; }
            public bool IncludeFullNameScope { get; set; }
        }

        public static Task<WebAuthenticatorResult> AuthenticateAsync(Options options) =>
            throw new NotSupportedException("Sign in with Apple is not available on this phone.");
    }
}
