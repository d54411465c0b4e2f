/*
 * Header bar handlers: tapping the header hides the notification list, the logo forwards to the
 * exam-change handler on ProgressRootPage, the profile button prepares ProfilePage and then
 * navigates to it, and the premium badge opens the purchase popup.
 */
using MilaDor.Services;
using MilaDor.Views;

using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace MilaDor.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RootHeader : ContentView
    {
        public RootHeader()
        {
            InitializeComponent();
        }

        void Header_Tapped(object sender, EventArgs e)
        {
            NotificationViewModel.Instance.IsNotificationsVisible = false;
        }

        [HandleExceptionsAlert]
        void Logo_Tapped(object sender, EventArgs e) => ProgressRootPage.ChangeExam_Clicked(sender, e);

        [HandleExceptionsAlert]
        void ProfileButton_Clicked(object sender, EventArgs e)
        {
            ProfilePage.InitPage();
            AppShell.Goto<ProfilePage>();
        }

        async void Premium_Tapped(object sender, EventArgs e)
        {
            try
            {
                // Users who already have premium access get no popup.
                if (!PremiumAccess.HasPremiumAccess())
                    await BuyExamPopup.Show(PremiumFeature.Profile, false, true);
            }
            catch (Exception ex)
            {
                // Errors are logged here, because an exception leaving an async void handler would
                // not reach any caller.
                Logger.Error(ex, nameof(Premium_Tapped));
            }
        }
    }
}
