/*
 * Shows a full-screen popup that asks the user to turn on notifications. The static Show and Hide
 * methods share the _activePopup field. Both buttons close every open popup and then go to
 * LoadLibraryPage. The okay button first asks the platform to allow notifications, and it saves
 * the setting only when permission comes back granted.
 */
using Rg.Plugins.Popup.Services;
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using MilaDor;
using MilaDor.Services;
using Xamarin.Forms.Xaml;
using System.Timers;
using MilaDor.Views;
using Rg.Plugins.Popup.Pages;
using LearnAzureApp.Views.Startup;
using static MilaDor.Utils;
using MilaDor.Models;
namespace LearnAzureApp.Views.Startup
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EnableNotificationsPopup : PopupPage
    {
        /// <summary>
        /// Holds the instance pushed by Show; Hide clears it but does not use it to choose what to
        /// pop.
        /// </summary>
        public static EnableNotificationsPopup _activePopup = null;

        public EnableNotificationsPopup()
        {
            InitializeComponent();
            // Turns off the iOS safe area so the page draws edge to edge.
            On<iOS>().SetUseSafeArea(false);
            if (IsIPhoneXorLater())
            {
                // When IsIPhoneXorLater returns true, the close button moves 60 down from the top
                // and 30 in from the right.
                _closeBtn.Margin = new Thickness(0, 60, 30, 0);
            }
        }

        public async static Task Show()
        {
            _activePopup = new EnableNotificationsPopup();
            await PopupNavigation.Instance.PushAsync(_activePopup);
        }

        public static void Hide()
        {
            try
            {
                _activePopup = null;
                // An empty stack has nothing to pop, so the method returns early.
                if (PopupNavigation.Instance.PopupStack.Count == 0) { return; }
                // Pops every popup on the stack, not only this one.
                PopupNavigation.Instance.PopAllAsync();
            }
            catch { }
        }

        private void CloseButton_Clicked(object sender, EventArgs e)
        {
            Hide();
            AppShell.Goto<LoadLibraryPage>();
        }

        public static void EnableNotifications(bool openSettings)
        {
            // The returned flag picks the log text and decides whether the enabled state is saved.
            var permissionGranted = PlatformDelegates.AllowNotifications(openSettings);
            Logger.Log("Notifications " + (permissionGranted ? "enabled" : "not enabled"), null, "INFO");
            if (permissionGranted) StorageUsers.SaveNotificationsEnabled();
        }

        [HandleExceptionsAlert]
        private void OkayButton_Clicked(object sender, EventArgs e)
        {
            // Passes true, so the platform call may open the settings.
            EnableNotifications(true);
            Hide();
            AppShell.Goto<LoadLibraryPage>();
        }
    }
}
