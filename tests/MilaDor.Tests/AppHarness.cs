// Drives the app as a person would, started the launcher's way (MainActivity through the stand-in
// host) on the stand-in phone, against the backend replacement running in this process.
//
// The app keeps much of its state in statics (the user, the database, the log folder, the Shell,
// view models, popups) and so do Forms and the stand-ins. Each life of the app therefore runs in a
// fresh AssemblyLoadContext holding new copies of the app, the head, the stand-ins, Forms and this
// test assembly, as a new process would; the backend, the DTOs and xunit stay shared. A life's body
// must not capture locals (it runs in the fresh copy): it gets what it needs from the harness.
//
//   [Fact] public void Starts_on_welcome() => AppHarness.Run(app => Assert.IsType<WelcomePage>(app.Page));
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Runtime.Loader;
using System.Threading;
using Android;
using MilaDor.Backend;
using MilaDor.Droid;
using Xamarin.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MilaDor.Tests
{
    public sealed class AppHarness
    {
        static readonly Lazy<RunningBackend> _backend = new Lazy<RunningBackend>(() => BackendServer.Start().GetAwaiter().GetResult());

        /// <summary>The backend replacement, started once in this process (shared by every life).</summary>
        public static RunningBackend Backend => IsFreshCopy
            ? (RunningBackend)DefaultCopy.GetProperty(nameof(Backend)).GetValue(null)
            : _backend.Value;

        static bool IsFreshCopy => AssemblyLoadContext.GetLoadContext(typeof(AppHarness).Assembly) != AssemblyLoadContext.Default;
        static Type DefaultCopy => AssemblyLoadContext.Default.LoadFromAssemblyName(typeof(AppHarness).Assembly.GetName()).GetType(typeof(AppHarness).FullName);

        /// <summary>A data folder holding a user registered on the backend and stored as logged in with
        /// its token (the app starts there on Choose exam).</summary>
        public static string WithLoggedInUser()
        {
            var dataDir = NewDataDir();
            Run(StoreLoggedInUser, dataDir);
            return dataDir;
        }

        static void StoreLoggedInUser(AppHarness app)
        {
            var email = $"u{Guid.NewGuid():N}@mail.test";
            var api = new MilaDor.APIClient.Api();
            api.Init(Backend.ApiUrl);
            var me = MilaDor.Models.StorageUsers.Me;
            me.email = email;
            me.full_name = "Test User";
            me.token = api.Register(email, "pw-1", "Test User", new MilaDor.APIClient.DeviceInfoModel { DeviceId = Phone.AndroidId }, null).Token;
            me.is_logged_in = true;
            MilaDor.DAL.MainRepository._DB.Update(me);
        }

        public static string NewDataDir() => Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "milador-tests", Guid.NewGuid().ToString("N"))).FullName;

        /// <summary>
        /// One life of the app: a fresh copy of everything, the app started on the data folder
        /// (a new one unless given; give the same folder to start again on what a life stored).
        /// </summary>
        public static void Run(Action<AppHarness> life, string dataDir = null)
        {
            dataDir ??= NewDataDir();
            if (IsFreshCopy)
            {
                var before = SynchronizationContext.Current;
                try { life(Start(dataDir)); }
                finally { SynchronizationContext.SetSynchronizationContext(before); }
                return;
            }
            Environment.SetEnvironmentVariable("MILADOR_API_URL", Backend.ApiUrl);
            var copy = new Life().LoadFromAssemblyName(typeof(AppHarness).Assembly.GetName());
            var body = (MethodInfo)copy.ManifestModule.ResolveMethod(life.Method.MetadataToken);
            var target = body.IsStatic ? null
                : body.DeclaringType.GetField("<>9", BindingFlags.Static | BindingFlags.Public)?.GetValue(null) ?? Activator.CreateInstance(body.DeclaringType);
            var harness = copy.GetType(typeof(AppHarness).FullName);
            var action = Delegate.CreateDelegate(typeof(Action<>).MakeGenericType(harness), target, body);
            try { harness.GetMethod(nameof(Run)).Invoke(null, new object[] { action, dataDir }); }
            catch (TargetInvocationException e) { ExceptionDispatchInfo.Capture(e.InnerException).Throw(); }
        }

        /// <summary>Loads the app's world afresh; everything else comes from the default context.</summary>
        sealed class Life : AssemblyLoadContext
        {
            static readonly string[] Fresh = { "MilaDor", "MilaDor.Droid", "MilaDor.Tests", "Launcher", "Android", "Plugins", "SQLite-net" };

            public Life() : base("app life", isCollectible: true) { }

            protected override Assembly Load(AssemblyName name)
            {
                var path = Path.Combine(AppContext.BaseDirectory, name.Name + ".dll");
                return (Fresh.Contains(name.Name) || name.Name.StartsWith("Xamarin.") || name.Name.StartsWith("Rg.")) && File.Exists(path)
                    ? LoadFromAssemblyPath(path) : null;
            }
        }

        static AppHarness Start(string dataDir)
        {
            Environment.SetEnvironmentVariable("MILADOR_DATA_DIR", dataDir);
            return new AppHarness { DataDir = dataDir, Activity = Launcher.Program.Start() };
        }

        public string DataDir { get; private set; }
        public MainActivity Activity { get; private set; }

        /// <summary>What is on screen: the top popup, else the page Shell shows.</summary>
        public Page Page => Phone.Screen;
        /// <summary>The page on screen as text (its type and its visible labels, buttons and entries).</summary>
        public string Screen => Phone.Describe();
        public System.Collections.Generic.List<Phone.Dialog> Dialogs => Phone.Dialogs;

        public void Pump() => Phone.Pump();
        public void Advance(TimeSpan span) => Phone.Advance(span);
        /// <summary>Queues the answers to the next dialogs: a button's text, a prompt's text, null to cancel.</summary>
        public void Answer(params string[] answers) => Phone.Answer(answers);

        /// <summary>The element on screen with this x:Name, else the visible one showing this text.</summary>
        public T Find<T>(string nameOrText) where T : Element
        {
            var all = Page.Descendants().Prepend(Page).OfType<T>().ToList();
            return all.FirstOrDefault(e => e.StyleId == nameOrText)
                ?? all.FirstOrDefault(e => Shows(e, nameOrText) && Visible(e))
                ?? throw new Xunit.Sdk.XunitException($"No {typeof(T).Name} '{nameOrText}' on screen:\n{Screen}");
        }

        public Element Find(string nameOrText) => Find<Element>(nameOrText);

        static bool Shows(Element e, string text) => e switch
        {
            Label l => l.Text == text || l.FormattedText?.ToString() == text,
            Button b => b.Text?.Trim() == text,
            Entry en => en.Placeholder == text,
            _ => false,
        };

        static bool Visible(Element e)
        {
            for (; e != null; e = e.Parent)
                if (e is VisualElement v && !v.IsVisible)
                    return false;
            return true;
        }

        /// <summary>Types into the Entry (or Editor) with this x:Name or placeholder.</summary>
        public void Type(string entry, string text)
        {
            Find<InputView>(entry).Text = text;
            Pump();
        }

        public void Tap(string nameOrText) => Tap(Find(nameOrText));

        /// <summary>Taps as a finger would: the button, else the nearest tap gesture (handler or
        /// command) up the tree, else the collection item it sits in.</summary>
        public void Tap(Element element)
        {
            for (var e = element; e != null; e = e.Parent)
            {
                if (e is IButtonController button)
                {
                    button.SendClicked();
                    break;
                }
                if (e is CheckBox box)
                {
                    box.IsChecked = !box.IsChecked;
                    break;
                }
                var tap = (e as View)?.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault();
                if (tap != null)
                {
                    tap.SendTapped((View)e);
                    break;
                }
                if (e.Parent is SelectableItemsView items && items.SelectionMode != SelectionMode.None)
                {
                    items.SelectedItem = e.BindingContext;
                    break;
                }
                if (e is Page)
                    throw new Xunit.Sdk.XunitException($"Nothing to tap at '{element}':\n{Screen}");
            }
            Pump();
        }
    }
}
