// Stand-in for Xamarin.Forms' Android platform (Xamarin.Forms.Platform.Android, not served and
// not runnable here): Forms.Init installs a headless platform on the stand-in phone
// (RuntimePlatform "Android", the phone's main loop and timers, its screen and named sizes,
// system resources, animations that end at once, dialogs answered by the person driving the
// phone), plus the activity base, the frame renderer base and the extensions the head calls.
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android;
using Android.Content;
using Android.OS;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;

namespace Xamarin.Forms
{
    public static class Forms
    {
        static readonly object Dialogs = new object();

        public static void SetFlags(params string[] flags) => Device.SetFlags(flags);

        public static void Init(Context activity, Bundle bundle)
        {
            Phone.BecomeMainThread();
            Device.PlatformServices = new HeadlessPlatform();
            Device.Info = new HeadlessDeviceInfo();
            Device.SetIdiom(TargetIdiom.Phone);
            DependencyService.Register<ISystemResourcesProvider, SystemResources>();
            Registrar.RegisterAll(new[] { typeof(ExportRendererAttribute) });

            MessagingCenter.Unsubscribe<Page, AlertArguments>(Dialogs, Page.AlertSignalName);
            MessagingCenter.Unsubscribe<Page, ActionSheetArguments>(Dialogs, Page.ActionSheetSignalName);
            MessagingCenter.Unsubscribe<Page, PromptArguments>(Dialogs, Page.PromptSignalName);
            MessagingCenter.Subscribe<Page, AlertArguments>(Dialogs, Page.AlertSignalName, (p, a) =>
            {
                var answer = Phone.Show("alert", a.Title, a.Message, new[] { a.Accept, a.Cancel }, a.Cancel ?? a.Accept);
                Phone.Post(() => a.SetResult(answer != null && answer == a.Accept));
            });
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(Dialogs, Page.ActionSheetSignalName, (p, a) =>
            {
                var buttons = new[] { a.Destruction }.Concat(a.Buttons ?? new string[0]).Append(a.Cancel).ToArray();
                var answer = Phone.Show("action sheet", a.Title, null, buttons, a.Cancel);
                Phone.Post(() => a.SetResult(answer));
            });
            MessagingCenter.Subscribe<Page, PromptArguments>(Dialogs, Page.PromptSignalName, (p, a) =>
            {
                var answer = Phone.Show("prompt", a.Title, a.Message, new[] { a.Accept, a.Cancel }, null);
                Phone.Post(() => a.SetResult(answer));
            });
        }
    }

    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportRendererAttribute : HandlerAttribute
    {
        public ExportRendererAttribute(Type handler, Type target) : base(handler, target) { }
    }

    class HeadlessPlatform : IPlatformServices
    {
        public bool IsInvokeRequired => Thread.CurrentThread != Phone.MainThread;
        public OSAppTheme RequestedTheme => OSAppTheme.Light;
        public string RuntimePlatform => Device.Android;
        public void BeginInvokeOnMainThread(Action action) => Phone.Post(action);
        public Ticker CreateTicker() => new InstantTicker();
        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();
        public string GetHash(string input) => GetMD5Hash(input);
        public string GetMD5Hash(string input) =>
            string.Concat(MD5.HashData(Encoding.UTF8.GetBytes(input)).Select(b => b.ToString("x2")));
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => size switch
        {
            NamedSize.Micro => 10, NamedSize.Small => 14, NamedSize.Medium => 17, NamedSize.Large => 22,
            NamedSize.Title => 24, NamedSize.Subtitle => 16, NamedSize.Caption => 12, _ => 14,
        };
        public Color GetNamedColor(string name) => Color.Default;
        /// <summary>
        /// Unlike the Android platform, which fetches the URI over HTTP, this stub gives an empty
        /// stream for any URI.
        /// </summary>
        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => Task.FromResult<Stream>(new MemoryStream());
        /// <summary>
        /// Gives null, where the real platform returns an isolated storage store for the app.
        /// </summary>
        public IIsolatedStorageFile GetUserStoreForApplication() => null;
        /// <summary>
        /// Only prints the URI; the real platform starts an activity to view it.
        /// </summary>
        public void OpenUriAction(Uri uri) => Phone.Print($"open {uri}");
        public void StartTimer(TimeSpan interval, Func<bool> callback) => Phone.StartTimer(interval, callback);
        public void QuitApplication() => Phone.Print("app quit");
        /// <summary>
        /// Gives a fixed height of 40 and a width capped at 100, instead of measuring a native
        /// view.
        /// </summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) =>
            new SizeRequest(new Size(Math.Min(widthConstraint, 100), 40));
    }

    /// <summary>Animations end at once: the phone has no frames to draw.</summary>
    class InstantTicker : Ticker
    {
        public override bool SystemEnabled => false;
        protected override void EnableTimer() { }
        protected override void DisableTimer() { }
    }

    class HeadlessDeviceInfo : DeviceInfo
    {
        /// <summary>
        /// Fixed sizes for a 3x phone; the real values come from the display's metrics.
        /// </summary>
        public override Size PixelScreenSize => new Size(1080, 2340);
        public override Size ScaledScreenSize => new Size(360, 780);
        public override double ScalingFactor => 3;
    }

    class SystemResources : ISystemResourcesProvider
    {
        /// <summary>
        /// An empty dictionary, without the system text styles the real provider supplies.
        /// </summary>
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }
}

namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : global::Android.App.Activity
    {
        Application _application;

        public static int TabLayoutResource { get; set; }
        public static int ToolbarResource { get; set; }

        /// <summary>
        /// Only stores the application; the real activity also builds the platform and renderers
        /// and sets the content view.
        /// </summary>
        protected void LoadApplication(Application application)
        {
            _application = application;
            Application.Current = application;
        }

        protected override void OnStart()
        {
            base.OnStart();
            _application?.SendStart();
        }
    }

    public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
    {
        public ElementChangedEventArgs(TElement oldElement, TElement newElement)
        {
            OldElement = oldElement;
            NewElement = newElement;
        }

        public TElement OldElement { get; }
        public TElement NewElement { get; }
    }

    /// <summary>A renderer the headless platform hands its element to.</summary>
    public interface IVisualElementRenderer
    {
        void SetElement(VisualElement element);
    }

    public static class ContextExtensions
    {
        public static float ToPixels(this Context self, double dp) => (float)(dp * Device.Info.ScalingFactor);
    }

    public static class ColorExtensions
    {
        public static global::Android.Graphics.Color ToAndroid(this Color self) => new global::Android.Graphics.Color(
            (byte)(self.R * 255), (byte)(self.G * 255), (byte)(self.B * 255), (byte)(self.A * 255));
    }
}

namespace Xamarin.Forms.Platform.Android.AppCompat
{
    using global::Android.Graphics.Drawables;

    public class FrameRenderer : global::Android.Views.View, IVisualElementRenderer
    {
        public FrameRenderer(Context context) : base(context)
        {
            Background = new GradientDrawable();
        }

        protected Frame Element { get; private set; }
        protected global::Android.Views.View Control => this;

        public void SetElement(VisualElement element)
        {
            var old = Element;
            Element = (Frame)element;
            OnElementChanged(new ElementChangedEventArgs<Frame>(old, Element));
            // The previous element keeps this handler; the real renderer detaches it from the old
            // element.
            Element.PropertyChanged += OnElementPropertyChanged;
        }

        protected virtual void OnElementChanged(ElementChangedEventArgs<Frame> e) { }

        protected virtual void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e) { }
    }
}
