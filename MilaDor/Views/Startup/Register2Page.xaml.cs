/*
 * Second registration step: it collects the full name and submits the whole registration, then
 * opens the terms or privacy pages on request. Email and password come from the view model shared
 * with Register1Page. On a returned token the profile is stored, the app-launch call runs and the
 * user goes to exam selection. Otherwise the user is sent back to the first page.
 */
using MilaDor.Models;
using MilaDor.Services;
using System;
using System.Diagnostics; using System.Runtime.CompilerServices;
using System.Text;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MilaDor.ViewModels;

namespace MilaDor.Views.Startup
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Register2Page : ContentPage
    {
        /// <summary>
        /// This is the same instance Register1Page exposes, so values entered on the first page are
        /// read here alongside the full name.
        /// </summary>
        public static RegisterPageViewModel ViewModel => Register1Page.ViewModel;

        public Register2Page()
        {
            InitializeComponent();
            BindingContext = ViewModel;
        }

        bool ValidateInput()
        {
            StringBuilder sb = new StringBuilder();

            // A name made only of whitespace counts as missing, so "   " fails.
            if (string.IsNullOrWhiteSpace(ViewModel.FullName))
            {
                sb.AppendLine("Full Name is a required field");
            }

            if (sb.Length == 0)
            {
                return true;
            }

            App.Error(sb.ToString(), "Oops!", "OK");
            return false;
        }

        async void RegisterButton_Clicked(System.Object sender, System.EventArgs e)
        {
            try
            {
                // The finally block clears the busy flag even when validation fails and the method
                // returns early.
                await Device.InvokeOnMainThreadAsync(() => ViewModel.IsBusy = true);
                if (!ValidateInput())
                    return;
                var email = ViewModel.Email.ToLower().Trim();
                var password = ViewModel.Password;
                var fullName = ViewModel.FullName.Trim();
                var token = await ApiService.Register(email, password, fullName);
                // A null or empty token counts as failure and returns the user to the first page
                // with no message shown.
                if (!string.IsNullOrEmpty(token))
                {
                    StorageUsers.UpdateProfile(email, password, token, fullName, true);
                    AC.TrackRegister(email, fullName);
                    AC.SetUserId(email);
                    await MilaDor.Services.ApiService.OnAppLaunch(true);
                    AppShell.Goto<ChooseExamPage>();
                }
                else
                {
                    AppShell.Goto<Register1Page>();
                }
            }
            catch (Exception ex)
            {
                // Any exception thrown during the request, storage or launch steps is reported
                // here.
                App.Error($"Unable to register user - {ex.Message}", "Oops!", "OK", ex);
            }
            finally
            {
                await Device.InvokeOnMainThreadAsync(() => ViewModel.IsBusy = false);
            }
        }

        [HandleExceptionsAlert]
        void TermsAndConditions_Tapped(System.Object sender, System.EventArgs e) => WebPage.Show(MilaDor.App.TocUrl, "Terms & Conditions", false);

        [HandleExceptionsAlert]
        void PrivacyPolicy_Tapped(System.Object sender, System.EventArgs e) => WebPage.Show(MilaDor.App.PrivacyUrl, "Privacy Policy", false);
    }
}
