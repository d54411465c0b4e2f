/*
 * A feedback screen binds a view model for message text and reply email, checks both, and submits
 * them through ApiService.SendFeedback. Each time the page appears, the message is cleared and the
 * reply email is reset to the current user's address. The on-screen back button and the
 * IBackButtonHandler route share GoBack, which reinitializes ProfilePage before navigating there,
 * as does any send attempt that passes validation.
 */
using System;
using MilaDor.Models;
using MilaDor.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MilaDor.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FeedbackPage : ContentPage, IBackButtonHandler
    {
        FeedbackViewModel ViewModel = new FeedbackViewModel();

        public FeedbackPage()
        {
            InitializeComponent();

            Appearing += FeedbackPage_Appearing;
            BindingContext = ViewModel;

            // When Utils.IsIPhoneXorLater returns false, the header gets a 40-unit top margin;
            // otherwise it keeps its XAML margin.
            if (!Utils.IsIPhoneXorLater())
            {
                _header.Margin = new Thickness(0, 40, 0, 0);
            }
        }

        void FeedbackPage_Appearing(object sender, EventArgs e)
        {
            // Runs on every appearance, so a draft left from an earlier visit is discarded.
            ViewModel.Text = "";
            ViewModel.ReplyToEmail = StorageUsers.Me.email;
        }

        void GoBack()
        {
            ProfilePage.InitPage();
            AppShell.Goto<ProfilePage>();
        }

        void BackButton_Clicked(System.Object sender, System.EventArgs e)
        {
            GoBack();
        }

        async void SendFeedback_Clicked(System.Object sender, System.EventArgs e)
        {
            try
            {
                // Set before the early returns; the finally block clears it on every exit path,
                // including those returns and caught exceptions.
                ViewModel.IsBusy = true;
                if (String.IsNullOrWhiteSpace(ViewModel.Text))
                    return;
                if (!OfflinePopup.CheckInternet())
                    return;

                var messageText = ViewModel.Text.Trim();
                // Checked after trimming, so "   hello   " counts as 5 characters and is rejected.
                if (messageText.Length < 10)
                {
                    await App.AlertAsync("Too short to send. Please type at least one sentence.", "Information");
                    return;
                }

                var email = ViewModel.ReplyToEmail?.Trim();
                // The only format check is the presence of '@'.
                if (String.IsNullOrWhiteSpace(email) || !email.Contains("@"))
                {
                    await App.AlertAsync("Please set your email for reply.", "Information");
                    return;
                }

                if (await ApiService.SendFeedback(messageText, email))
                {
                    await App.AlertAsync($"Your message has been successfully sent. We'll respond to your email - {email}.", "Thank you!");
                }
                else
                {
                    await App.ErrorAsync($"Error on sending email. Try to contact us directly at " + (App.IsAWS ? "support-one@mail.example" : "support-two@mail.example"), "Oops!");
                }

                // Reached after both the success and the failure alert.
                AC.SendFeedaback(messageText);

                GoBack();
            }
            catch (Exception ex)
            {
                // Exceptions are logged and not shown; since the handler is async void, nothing
                // above it could catch them.
                Logger.Error(ex, nameof(SendFeedback_Clicked));
            }
            finally
            {
                ViewModel.IsBusy = false;
            }
        }

        void IBackButtonHandler.Back()
        {
            BackButton_Clicked(null, null);
        }
    }
}
