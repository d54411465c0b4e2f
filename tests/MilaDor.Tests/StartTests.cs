// J1, the start: the app started the launcher's way (MainActivity through the stand-in host) opens
// on the page its stored user calls for.
using System;
using System.IO;
using LearnAzureBackend.Requests;
using Android;
using MilaDor.APIClient;
using MilaDor.DAL;
using MilaDor.Models;
using MilaDor.Services;
using MilaDor.Views;
using Xamarin.Forms;
using Xunit;

namespace MilaDor.Tests
{
    /// <summary>
    /// Each test runs one app life: the first two on a fresh data folder, the third on a folder
    /// holding a logged-in user.
    /// </summary>
    public class StartTests
    {
        [Fact]
        public void A_fresh_data_folder_starts_on_the_welcome_page() => AppHarness.Run(app =>
        {
            Assert.IsType<WelcomePage>(app.Page);
            Assert.Contains("[Sign Up with Email]", app.Screen);
            // Starting creates main.db in the data folder even when no user is stored.
            Assert.True(File.Exists(Path.Combine(app.DataDir, "main.db")));
            Assert.Null(StorageUsers.Me.email);
            Assert.Empty(app.Dialogs);
            // The device id is the phone's AndroidId.
            Assert.Equal(Phone.AndroidId, PlatformDelegates.GetDeviceId());
            Assert.NotNull(PlatformDelegates.GetCurrentCultureInfo());
            // All four platform services must be registered with DependencyService at start.
            Assert.All(new object[] { DependencyService.Get<IGoogleManager>(), DependencyService.Get<INotificationHelper>(),
                DependencyService.Get<IStatusBarSetter>(), DependencyService.Get<ITextMeter>() }, Assert.NotNull);
        });

        [Fact]
        public void A_phone_set_to_a_locale_with_a_script_gives_its_culture() => AppHarness.Run(app =>
        {
            Java.Util.Locale.Default = new Java.Util.Locale("sr", "RS", "Latn");
            // Language "sr", region "RS" and script "Latn" give the culture name in
            // language-script-region order, "sr-Latn-RS".
            Assert.Equal("sr-Latn-RS", PlatformDelegates.GetCurrentCultureInfo()?.Name);
        });

        [Fact]
        public void A_stored_logged_in_user_with_a_token_starts_on_the_choose_exam_page()
        {
            // WithLoggedInUser returns the data folder that holds the stored user and token, and
            // Run starts on it.
            var dataDir = AppHarness.WithLoggedInUser();

            AppHarness.Run(app =>
            {
                Assert.IsType<ChooseExamPage>(app.Page);
                Assert.NotNull(StorageUsers.Me.token);
                Assert.Empty(app.Dialogs);
            }, dataDir);
        }
    }
}
