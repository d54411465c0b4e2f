/*
 * Displays a URL in a modal page whose state lives in one static view model shared by every
 * instance. Show fills that view model, pushes a new page modally and starts a ten-second timer
 * that hides the progress bar whatever the navigation state. While visible, the page messages that
 * landscape is allowed and revokes it on disappearing. Navigation events toggle progress, and the
 * back handler closes the page like the close button.
 */
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

namespace MilaDor.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WebPage : ContentPage, IBackButtonHandler
    {
        /// <summary>
        /// Being static, a page created by Show reads the values set just before it; a later Show
        /// overwrites them for any page still open.
        /// </summary>
        public static WebPageViewModel ViewModel { get; } = new WebPageViewModel();

        public WebPage()
        {
            InitializeComponent();
            BindingContext = ViewModel;

            this.Appearing += WebPagePage_Appearing;
            On<iOS>().SetUseSafeArea(true);
        }

        async void WebPagePage_Appearing(object sender, System.EventArgs e)
        {
            base.OnAppearing();

            try
            {
                MessagingCenter.Send(this, "AllowLandscape");

                // Animates toward 0.9 over 900 ms; failures here are swallowed so appearing never
                // throws.
                await _progress.ProgressTo(0.9, 900, Easing.SpringIn);
            }
            catch { }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            try
            {
                MessagingCenter.Send(this, "PreventLandscape");
            }
            catch { }
        }

        [HandleExceptionsAlert]
        public static void Show(string url, string title, bool fullScreen = false)
        {
            ViewModel.UrlAsString = url;
            ViewModel.Url = url;
            ViewModel.Title = title;
            ViewModel.SetProgressVisible(true);
            ViewModel.IsTopPanelVisible = true;
            ViewModel.IsFullScreen = fullScreen;
            ViewModel.IsCloseButtonVisible = false;

            var page = new WebPage();
            App.Current.MainPage.Navigation.PushModalAsync(page);

            // HideProgressBar returns false, so this timer fires once.
            Device.StartTimer(System.TimeSpan.FromSeconds(10), HideProgressBar);
        }

        [HandleExceptions]
        static bool HideProgressBar()
        {
            // The progress change is dispatched to the main thread before touching bound state.
            Device.BeginInvokeOnMainThread(() =>
            {
                ViewModel.SetProgressVisible(false);
            });

            return false;
        }

        protected void OnNavigating(object sender, WebNavigatingEventArgs e)
        {
            ViewModel.SetProgressVisible(true);
        }

        protected void OnNavigated(object sender, WebNavigatedEventArgs e)
        {
            ViewModel.SetProgressVisible(false);
        }

        void CloseButton_Clicked(object sender, System.EventArgs e)
        {
            try
            {
                App.Current.MainPage.Navigation.PopModalAsync();
            }
            catch (System.Exception)
            {
            }
        }

        async void FullScreenBrowser_Clicked(object sender, System.EventArgs e)
        {
            try
            {
                // Opens the stored URL string outside the app; a failure becomes an alert showing
                // the exception message.
                await Launcher.OpenAsync(ViewModel.UrlAsString);
            }
            catch (System.Exception ex)
            {
                App.Alert("Unable to open url - " + ex.Message, "Information", "OK");
            }
        }

        public void Back()
        {
            // The null event args are never read by the handler.
            CloseButton_Clicked(this, null);
        }
    }
}
