using System;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MilaDor.Services;

namespace MilaDor.Views.Startup
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Register1Page : ContentPage, IBackButtonHandler
    {
        /// <summary>
        /// Static, so every Register1Page instance binds to the same object, and values typed into
        /// the form are kept when the page is created again.
        /// </summary>
        public static RegisterPageViewModel ViewModel { get; } = new RegisterPageViewModel();

        public Register1Page()
        {
            InitializeComponent();
            BindingContext = ViewModel;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }
        
        /// <summary>
        /// Gathers every problem before reporting, so one alert lists all messages; returns true
        /// only when none were added. For example, a blank email and password "a b" give two lines:
        /// email required and password contains white-spaces.
        /// </summary>
        bool ValidateInput()
        {
            var results = new StringBuilder();
            if (string.IsNullOrWhiteSpace(ViewModel.Email))
            {
                results.AppendLine("Email is a required field");
            }
            else if (!new EmailAddressAttribute().IsValid(ViewModel.Email))
            {
                results.AppendLine("Email has incorrect format");
            }

            if (string.IsNullOrWhiteSpace(ViewModel.Password))
            {
                results.AppendLine("Password is a required field");
            }

            // Comparing with true skips a null password; a whitespace-only password gets both the
            // required and the white-space message.
            if (ViewModel.Password?.Any(x => char.IsWhiteSpace(x)) == true)
            {
                results.AppendLine("Password contains white-spaces");
            }

            if (results.Length == 0)
                return true;

            App.Error(results.ToString(), "Oops!", "OK");
            return false;
        }

        void RegisterButton_Clicked(object sender, EventArgs e)
        {
            try
            {
                // Navigation to the second step happens only after validation passes.
                if (!ValidateInput())
                    return;
                
                AppShell.Goto<Register2Page>();
            }
            catch (Exception ex)
            {
                // Failures here are only logged, with no alert to the user.
                Logger.Error("Unable to registaer on the first page", ex);
            }
        }

        [HandleExceptionsAlert]
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        void SignIn_Tapped(object sender, EventArgs e) => AppShell.Goto<LoginPage>();

        [HandleExceptionsAlert]
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        void BackButton_Clicked(object sender, EventArgs e) => AppShell.Goto<WelcomePage>();
        
        [HandleExceptions]
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        void IBackButtonHandler.Back() => BackButton_Clicked(null, null);
    }
}
