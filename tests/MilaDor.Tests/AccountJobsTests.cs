// J1, J3-J17: start, account and profile jobs, run as their user runs them: the app started through
// MainActivity on the stand-in phone, the backend replacement running, entries typed, buttons and
// rows tapped, alerts and prompts answered.
using System;
using System.IO;
using System.Linq;
using LearnAzureBackend.Requests;
using Android;
using Android.Gms.Auth.Api.SignIn;
using MilaDor.APIClient;
using MilaDor.DAL;
using MilaDor.Models;
using MilaDor.Services;
using MilaDor.Views;
using MilaDor.Views.Startup;
using Rg.Plugins.Popup.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;

namespace MilaDor.Tests
{
    public class AccountJobsTests
    {
        /// <summary>
        /// A new random address on each call, so no two tests register the same account on the
        /// backend store they share.
        /// </summary>
        static string NewEmail() => $"u{Guid.NewGuid():N}@mail.test";

        /// <summary>
        /// The backend replacement's own store. Tests read it directly to check what the app sent
        /// or changed.
        /// </summary>
        static Backend.BackendStore Server => AppHarness.Backend.Store;

        /// <summary>Welcome "Sign Up with Email" → Register1 → Register2 → Register.</summary>
        static void SignUp(AppHarness app, string email, string name = "Test User")
        {
            app.Tap("Sign Up with Email");
            // "pw-1" is also the default password of AccountOnServer, LogIn and SignedInApi, so
            // accounts made here can be signed into again by those helpers.
            app.Type("Enter your email address", email);
            app.Type("Password", "pw-1");
            app.Tap("Continue");
            app.Type("Your name", name);
            app.Tap("Register");
        }

        /// <summary>
        /// The app's API client aimed straight at the backend replacement. Tests use it to act as
        /// another device, apart from the app under test.
        /// </summary>
        static Api ServerApi()
        {
            var api = new Api();
            api.Init(AppHarness.Backend.ApiUrl);
            return api;
        }

        /// <summary>An account made on the backend from another device, as the person's earlier sign-up.</summary>
        static string AccountOnServer(string password = "pw-1", string name = "Server User")
        {
            var email = NewEmail();
            // A null result or token fails the test here, not later at the app's login.
            Assert.NotNull(ServerApi().Register(email, password, name, new DeviceInfoModel { DeviceId = "other-phone" }, null)?.Token);
            return email;
        }

        /// <summary>Signs in through Welcome "Sign In" → Login with an account on the server.</summary>
        static void LogIn(AppHarness app, string email, string password = "pw-1")
        {
            app.Tap("Sign In");
            app.Type("_email", email);
            app.Type("_password", password);
            app.Tap("Log In");
        }

        /// <summary>
        /// Logs in with the fixed password "pw-1". It works only for accounts made with the default
        /// password, and it serves the calls that need a signed-in user (payments, library
        /// versions, required app version).
        /// </summary>
        static Api SignedInApi(string email)
        {
            var api = ServerApi();
            Assert.NotNull(api.Login(email, "pw-1", new DeviceInfoModel { DeviceId = "other-phone" }, null));
            return api;
        }

        static void DebugAction(AppHarness app, string action, params string[] answers)
        {
            // The answers are queued before the tap. The first picks the action in the Debug
            // Actions sheet, and the rest answer what that action asks next, such as the Yes or No
            // of removing the user.
            app.Answer(new[] { action }.Concat(answers).ToArray());
            app.Tap("Debug Actions");
        }

        static void ToLogs(AppHarness app)
        {
            // "123" is the password the Logs prompt accepts. J14 shows that "124" leaves the user
            // on Profile.
            app.Answer("123");
            app.Tap("My Profile");
            Assert.IsType<LogsPage>(app.Page);
        }

        /// <summary>Taps the exam tile with this code, then Next.</summary>
        static void ChooseExam(AppHarness app, string code = "AZ-900")
        {
            // The tap only selects the tile. J16 shows that Next with no selected tile stays on
            // Choose Exam.
            app.Tap(code);
            app.Tap("Next →");
        }

        /// <summary>The button with this text on the page under a popup that lets taps through (the offline banner).</summary>
        static Button UnderTheBanner(string text)
        {
            // The top popup must let taps through. Otherwise a tap on the button beneath would not
            // be what a user could do.
            Assert.True(PopupNavigation.Instance.PopupStack.Last().BackgroundInputTransparent);
            // Shell.Current.CurrentPage is searched rather than app.Page, which is the banner
            // popup while offline.
            return Shell.Current.CurrentPage.Descendants().OfType<Button>().Single(b => b.Text == text);
        }

        /// <summary>Taps a tab of the main tab bar, as the tab bar renderer does.</summary>
        static void OpenTab(AppHarness app, string title)
        {
            var shell = (Shell)Application.Current.MainPage;
            // Switching the section's current item is what a tab tap does. The Pump after it lets
            // the new tab's appearing work run before the caller checks the page.
            shell.CurrentItem.CurrentItem = shell.CurrentItem.Items.Single(t => t.Title == title);
            app.Pump();
        }

        /// <summary>A signed-up user on the main tabs, then on the Profile page.</summary>
        static void ToProfile(AppHarness app, string email)
        {
            SignUp(app, email);
            ChooseExam(app);
            // Choosing an exam raises "Unable to load exam." alerts (see J16). Clearing them lets
            // each Profile test count only its own dialogs.
            app.Dialogs.Clear();
            app.Tap("Profile");
            Assert.IsType<ProfilePage>(app.Page);
        }

        // J1 (its other starts are in StartTests), J3 and J4 with a user stored on the device.
        [Fact]
        public void J1_a_signed_out_user_starts_on_login_with_their_email_and_may_use_no_other_account()
        {
            // Both runs share this data folder, so the second run is a later launch that finds
            // what the first one stored.
            var dataDir = AppHarness.NewDataDir();
            AppHarness.Run(app =>
            {
                SignUp(app, NewEmail());
                // Marks the stored user signed out, so the next launch opens Login and not the
                // main tabs.
                StorageUsers.UpdateProfile(isLoggedIn: false);
            }, dataDir);
            AppHarness.Run(app =>
            {
                var mine = StorageUsers.Me.email;
                Assert.IsType<LoginPage>(app.Page);
                Assert.True(OfflinePopup._isInitialized);
                // The Login entries come prefilled with the stored user's email and password.
                Assert.Equal((mine, "pw-1"), (app.Find<Entry>("_email").Text, app.Find<Entry>("_password").Text));

                // A different account that exists on the server. The app refuses it because this
                // device already holds a registered user.
                app.Type("_email", AccountOnServer());
                app.Tap("Log In");
                Assert.StartsWith($"You already registered with '{mine}'", app.Dialogs.Last().Message);
                Assert.IsType<LoginPage>(app.Page);
                // The page's first ImageButton leads back to Welcome, where Sign Up is refused as
                // well.
                app.Tap(app.Page.Descendants().OfType<ImageButton>().First());
                app.Tap("Sign Up with Email");
                Assert.Contains("Please sign-in with it on Login page", app.Dialogs.Last().Message);
                Assert.IsType<WelcomePage>(app.Page);
                // Exactly the two refusal alerts were shown, and the stored email is unchanged.
                Assert.Equal((2, mine), (app.Dialogs.Count, StorageUsers.Me.email));
            }, dataDir);
        }

        [Fact]
        public void J3_sign_up_with_email_stores_the_account_syncs_and_opens_choose_exam() => AppHarness.Run(app =>
        {
            var email = NewEmail();
            // Typed in upper case. The stored and server email must be the lower-case form.
            SignUp(app, email.ToUpper(), name: "New User");

            Assert.IsType<ChooseExamPage>(app.Page);
            var me = StorageUsers.Me;
            Assert.Equal((email, "New User", true), (me.email, me.full_name, me.is_logged_in));
            Assert.False(string.IsNullOrEmpty(me.token));
            var profile = Server.Find(email);
            Assert.Equal(profile.ProfileId.ToString(), me.profile_id);
            Assert.True(ApiService.SyncedWithBackend);
            // The sign-up counts as the account's first launch on the server.
            Assert.Equal(1, profile.TotalLaunches);
            Assert.Empty(app.Dialogs);
        });

        [Fact]
        public void J3_sign_up_mistakes_are_refused_with_their_message() => AppHarness.Run(app =>
        {
            app.Tap("Sign Up with Email");
            // With both fields empty, one alert lists both mistakes.
            app.Tap("Continue");
            Assert.Contains("Email is a required field", app.Dialogs.Last().Message);
            Assert.Contains("Password is a required field", app.Dialogs.Last().Message);
            app.Type("Enter your email address", "not-an-email");
            // The space inside "pw 1" is what triggers the white-space refusal.
            app.Type("Password", "pw 1");
            app.Tap("Continue");
            Assert.Contains("Email has incorrect format", app.Dialogs.Last().Message);
            Assert.Contains("Password contains white-spaces", app.Dialogs.Last().Message);
            Assert.IsType<Register1Page>(app.Page);

            app.Type("Enter your email address", NewEmail());
            app.Type("Password", "pw-1");
            app.Tap("Continue");
            // Register with an empty name is refused, and nothing is stored until a registration
            // succeeds.
            app.Tap("Register");
            Assert.Contains("Full Name is a required field", app.Dialogs.Last().Message);
            Assert.IsType<Register2Page>(app.Page);
            Assert.Null(StorageUsers.Me.email);
        });

        [Fact]
        public void J4_log_in_stores_the_profile_syncs_and_opens_choose_exam() => AppHarness.Run(app =>
        {
            var email = AccountOnServer("secret-1", "Server User");
            // Surrounding spaces and upper case must be trimmed and lowered before logging in.
            LogIn(app, " " + email.ToUpper() + " ", "secret-1");

            Assert.IsType<ChooseExamPage>(app.Page);
            var me = StorageUsers.Me;
            Assert.Equal((email, "Server User", true), (me.email, me.full_name, me.is_logged_in));
            Assert.Equal(Server.Find(email).Token, me.token);
            Assert.Equal(Server.Find(email).ProfileId.ToString(), me.profile_id);
            Assert.Empty(app.Dialogs);
        });

        [Fact]
        public void J4_log_in_mistakes_are_refused_with_their_message() => AppHarness.Run(app =>
        {
            var email = AccountOnServer("secret-1");
            app.Tap("Sign In");
            app.Tap("Log In");
            Assert.Equal("Email is required", app.Dialogs.Last().Message);
            app.Type("_email", "no-at-sign");
            app.Tap("Log In");
            Assert.Equal("Email has incorrect format", app.Dialogs.Last().Message);
            app.Type("_email", email);
            app.Tap("Log In");
            Assert.Equal("Password is required", app.Dialogs.Last().Message);
            app.Type("_password", "wrong");
            app.Tap("Log In");
            // The server's own refusal text is shown under the title "Backend Response".
            Assert.Equal(("Backend Response", "Wrong password."), (app.Dialogs.Last().Title, app.Dialogs.Last().Message));
            Assert.IsType<LoginPage>(app.Page);
            Assert.Null(StorageUsers.Me.email);
        });

        [Fact]
        public void J5_forgot_password_sends_it_by_mail() => AppHarness.Run(app =>
        {
            var email = AccountOnServer("secret-5");
            app.Tap("Sign In");
            // The count before the request, so that the single mail sent can be checked at the
            // end.
            var mails = Server.Mails.Count;
            app.Answer(email);
            app.Tap("Forgot Password?");
            Assert.Equal(("prompt", "Restore password"), (app.Dialogs[0].Kind, app.Dialogs[0].Title));
            Assert.StartsWith("Password successfully sent to your email.", app.Dialogs[1].Message);
            Assert.Contains($"To: {email}", Server.Mails.Last());
            Assert.Contains("secret-5", Server.Mails.Last());

            // A blank, a malformed and a cancelled (null) answer each show only the prompt. That
            // gives 2 dialogs from the first request plus 3 prompts = 5, and one mail in all.
            app.Answer("   ");
            app.Tap("Forgot Password?");
            app.Answer("no-at-sign");
            app.Tap("Forgot Password?");
            app.Answer((string)null);
            app.Tap("Forgot Password?");
            Assert.Equal(mails + 1, Server.Mails.Count);
            Assert.Equal(5, app.Dialogs.Count);
        });

        [Fact]
        public void J6_continue_with_google_signs_in_with_the_account() => AppHarness.Run(app =>
        {
            var email = NewEmail();
            Phone.GoogleAccount = new GoogleSignInAccount { Email = email, DisplayName = "Google User", PhotoUrl = "https://photos.example/me.png" };
            app.Tap("Continue with Google");

            Assert.IsType<ChooseExamPage>(app.Page);
            var me = StorageUsers.Me;
            Assert.Equal((email, "Google User", "google", true), (me.email, me.full_name, me.login_provider, me.is_logged_in));
            Assert.Equal(("google", "Google User"), (Server.Find(email).LoginProvider, Server.Find(email).FullName));
            Assert.Empty(app.Dialogs);
        });

        [Fact]
        public void J6_a_cancelled_google_sign_in_does_nothing() => AppHarness.Run(app =>
        {
            var profiles = Server.Profiles.Count;
            // With no Google account set on the phone, the sign-in ends as cancelled: no page
            // change, profile or alert.
            app.Tap("Continue with Google");
            Assert.IsType<WelcomePage>(app.Page);
            Assert.Null(StorageUsers.Me.email);
            Assert.Equal(profiles, Server.Profiles.Count);
            Assert.Empty(app.Dialogs);
        });

        [Fact]
        public void J6_logging_out_in_a_later_process_signs_out_of_google()
        {
            var dataDir = AppHarness.NewDataDir();
            AppHarness.Run(app =>
            {
                Phone.GoogleAccount = new GoogleSignInAccount { Email = NewEmail(), DisplayName = "Google User" };
                app.Tap("Continue with Google");
                Assert.IsType<ChooseExamPage>(app.Page);
            }, dataDir);

            AppHarness.Run(app =>
            {
                var printed = new StringWriter();
                Phone.Out = printed;
                // Off the main thread, as the Profile page's (debug) Logout calls it.
                var logout = new System.Threading.Thread(() => DependencyService.Get<IGoogleManager>().LogoutFromGoogle());
                logout.Start();
                logout.Join();
                Assert.Contains("[phone] google sign-out", printed.ToString());
            }, dataDir);
        }

        [Fact]
        public void J7_sync_on_launch_brings_the_server_profile_payments_and_exam_versions() => AppHarness.Run(app =>
        {
            var email = AccountOnServer(name: "Synced User");
            var api = SignedInApi(email);
            // A purchase recorded on the server from the other device. The app must pull it on
            // login and mark it as saved on the server.
            Assert.True(api.NewPayment(new NewPaymentModel { Email = email, ExamName = "AZ-104", Price = "9.99", DeviceId = "other-phone",
                ProductId = "az104.exam", PurchaseId = "GPA.1", PurchaseState = "Purchased" })?.IsSuccess);
            // A library version for exam EX-J7. The sync must bring it into the app's exam
            // versions.
            Assert.True(api.UpdateLibrary("EX-J7", "2031-01-01", "sealed"));

            LogIn(app, email);

            Assert.IsType<ChooseExamPage>(app.Page);
            Assert.Equal(("Synced User", Server.Find(email).ProfileId.ToString()), (StorageUsers.Me.full_name, StorageUsers.Me.profile_id));
            var purchase = Assert.Single(MainRepository.LocalPurchases);
            Assert.Equal(("AZ-104", "az104.exam", "GPA.1", true), (purchase.exam, purchase.product_id, purchase.purchase_id, purchase.is_saved_on_server));
            // Reads LearnStorage's private static _examVersions list by reflection, so renaming
            // that field breaks this test.
            var versions = (System.Collections.Generic.List<LearnAzureBackend.Responses.ExamVersion>)typeof(LearnStorage)
                .GetField("_examVersions", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null);
            Assert.Contains(versions, v => v.ExamName == "EX-J7" && v.Version == "2031-01-01");
        });

        [Fact]
        public void J8_a_required_version_above_the_build_shows_the_update_popup_on_the_learning_tab()
        {
            var email = AccountOnServer();
            var api = SignedInApi(email);
            try
            {
                // The second value becomes the Android required version, "2", which is above the
                // build number 1 of "1.0 (1)", so the update popup must appear.
                Assert.True(api.SetRequiredAppVersion("7", "2", "security fix"));
                AppHarness.Run(app =>
                {
                    Assert.Equal("1.0 (1)", Utils.GetVersionString());
                    SignUp(app, NewEmail());
                    Assert.Equal("2", StorageUsers.Me.critical_version_android);
                    ChooseExam(app);
                    Assert.IsType<ExamsRootPage>(app.Page);
                    OpenTab(app, "Learning Content");
                    Assert.IsType<ForceUpdatePopup>(app.Page);
                    // The popup's button closes it and leaves the Learning Content page.
                    app.Tap("Open Google Play");
                    Assert.IsType<LearnRootPage>(app.Page);
                });
                // Required version "1" equals the build 1 and is not above it, so no popup may
                // appear.
                Assert.True(api.SetRequiredAppVersion("1", "1", "the build itself"));
                AppHarness.Run(app =>
                {
                    SignUp(app, NewEmail());
                    Assert.Equal("1", StorageUsers.Me.critical_version_android);
                    ChooseExam(app);
                    OpenTab(app, "Learning Content");
                    Assert.IsType<LearnRootPage>(app.Page);
                });
            }
            finally
            {
                // Cleared in finally, so later tests on the shared backend never see a required
                // version, even when this one fails.
                api.SetRequiredAppVersion(null, null, null);
            }
        }

        [Fact]
        public void J16_choose_exam_stores_it_switches_the_theme_and_opens_the_main_tabs() => AppHarness.Run(app =>
        {
            SignUp(app, NewEmail());
            app.Tap("AI-102");
            // Selecting a tile is what enables Next.
            Assert.True(ChooseExamPage.ViewModel.IsContinueEnabled);
            app.Tap("Next →");

            // AI-102 is stored as exam 1902 and switches the theme to the AI-900 colour and badge.
            Assert.Equal((1902, "AI-102"), (StorageUsers.ActiveExam, StorageUsers.ActiveExamStr));
            Assert.Equal(Theme.AI900Color, Theme.MainColor);
            Assert.Equal("choose_ai900", ((FileImageSource)StartExamPage.ViewModel.BadgeImage).File);
            // The hidden library fails at once, inside the page's first appearing, and Forms sends it
            // appearing a second time after it has left: the alert shows twice.
            Assert.NotEmpty(app.Dialogs);
            Assert.All(app.Dialogs, d => Assert.StartsWith("Unable to load exam.", d.Message));
            Assert.IsType<ExamsRootPage>(app.Page);
            Assert.Empty(PopupNavigation.Instance.PopupStack);
        });

        [Fact]
        public void J16_next_with_no_tile_or_offline_and_free_stays_on_choose_exam() => AppHarness.Run(app =>
        {
            SignUp(app, NewEmail());
            // No selected tile: Next stays put and shows no alert.
            app.Tap("Next →");
            Assert.IsType<ChooseExamPage>(app.Page);
            Assert.Empty(app.Dialogs);
            app.Tap("AZ-104");
            // A second tap on the same tile deselects it, so the Next that follows stays too.
            app.Tap("AZ-104");
            app.Tap("Next →");
            Assert.IsType<ChooseExamPage>(app.Page);

            app.Tap("AZ-104");
            // Going offline shows the banner popup, which is why the tap goes through
            // UnderTheBanner.
            Connectivity.NetworkAccess = NetworkAccess.None;
            app.Pump();
            app.Tap(UnderTheBanner("Next →"));
            Assert.StartsWith("Try again when internet connection appeared.", app.Dialogs.Last().Message);
            Assert.IsType<ChooseExamPage>(Shell.Current.CurrentPage);
            // The refused Next stored no exam: ActiveExam is still 0.
            Assert.Equal(0, StorageUsers.ActiveExam);
        });

        [Fact]
        public void J17_the_header_logo_and_free_plan_badge_lead_back_to_choose_exam() => AppHarness.Run(app =>
        {
            SignUp(app, NewEmail());
            ChooseExam(app);
            // The logo is the first Image inside the page's RootHeader.
            var logo = app.Page.Descendants().OfType<Controls.RootHeader>().Single().Descendants().OfType<Image>().First();
            app.Tap(logo);
            Assert.IsType<ChooseExamPage>(app.Page);
            ChooseExam(app, "AZ-104");
            Assert.IsType<ExamsRootPage>(app.Page);
            app.Tap("FREE PLAN");
            Assert.IsType<ChooseExamPage>(app.Page);
        });

        [Fact]
        public void J9_edit_name_stores_it_and_puts_it_on_the_server() => AppHarness.Run(app =>
        {
            var email = NewEmail();
            ToProfile(app, email);
            // Queued before the tap so the name prompt is answered with it.
            app.Answer("Renamed User");
            app.Tap("Name");
            Assert.Equal(("prompt", "Update profile"), (app.Dialogs.Last().Kind, app.Dialogs.Last().Title));
            Assert.Equal("Renamed User", StorageUsers.Me.full_name);
            Assert.Equal("Renamed User", Server.Find(email).FullName);
            Assert.Contains("Label: Renamed User", app.Screen);

            // Counting dialogs: the first edit shows its prompt (1), a blank answer shows only its
            // prompt (2), "Al" shows a prompt and "too short" (4), and 31 characters show a prompt
            // and "too long" (6).
            app.Answer("  ");
            app.Tap("Name");
            app.Answer("Al");
            app.Tap("Name");
            Assert.Equal("Name too short", app.Dialogs.Last().Message);
            app.Answer(new string('x', 31));
            app.Tap("Name");
            Assert.Equal("Name too long", app.Dialogs.Last().Message);
            Assert.Equal(6, app.Dialogs.Count);
            // No refused answer reached the server.
            Assert.Equal("Renamed User", Server.Find(email).FullName);

            // The plan row opens no name editor.
            Assert.Throws<Xunit.Sdk.XunitException>(() => app.Tap("Plan For This Exam"));
            Assert.Equal(6, app.Dialogs.Count);
        });

        [Fact]
        public void J10_delete_account_deletes_it_on_the_server_wipes_the_device_and_opens_welcome() => AppHarness.Run(app =>
        {
            var email = NewEmail();
            ToProfile(app, email);
            // The deletion is confirmed by typing the account's email. Another address is refused
            // and the server account stays.
            app.Answer("someone@else.test");
            app.Tap("Delete Account");
            Assert.Equal("Incorrect email", app.Dialogs.Last().Message);
            Assert.NotNull(Server.Find(email));

            app.Answer(email);
            app.Tap("Delete Account");
            Assert.IsType<WelcomePage>(app.Page);
            Assert.Null(Server.Find(email));
            // One local profile row remains, with its email cleared.
            Assert.Null(Assert.Single(MainRepository.LocalUserProfiles).email);
            Assert.Empty(PopupNavigation.Instance.PopupStack);
        });

        [Fact]
        public void J11_contact_us_sends_the_message_and_returns_to_profile() => AppHarness.Run(app =>
        {
            var email = NewEmail();
            ToProfile(app, email);
            app.Tap("Contact Us");
            Assert.IsType<FeedbackPage>(app.Page);
            // Sending an empty message does nothing, not even an alert.
            app.Tap("Send");
            Assert.Empty(app.Dialogs);
            app.Type("_editor", "  too short ");
            app.Tap("Send");
            Assert.StartsWith("Too short to send.", app.Dialogs.Last().Message);
            app.Type("_editor", "The app helps me a lot.");
            app.Type("example@gmail.com", "no-at-sign");
            app.Tap("Send");
            Assert.Equal("Please set your email for reply.", app.Dialogs.Last().Message);
            Assert.DoesNotContain(Server.ContactMessages, m => m.Email == email);

            app.Type("example@gmail.com", email);
            app.Tap("Send");
            Assert.Equal("Thank you!", app.Dialogs.Last().Title);
            var sent = Server.ContactMessages.Single(m => m.Email == email);
            // The server gets the message and the app version string "Learn Azure 1.0 (1)".
            Assert.Equal(("The app helps me a lot.", "Learn Azure 1.0 (1)"), (sent.Message, sent.AppVersion));
            // Back on Profile, which asks for a reminder on its second visit.
            Assert.IsType<ProfilePage>(Shell.Current.CurrentPage);
            Assert.IsType<ReminderSetupPopup>(app.Page);
        });

        /// <summary>
        /// Sorted ids of the phone's pending local notifications. .Result blocks until the list is
        /// ready.
        /// </summary>
        static int[] PendingIds() => LocalNotificationCenter.Current.GetPendingNotificationList().Result.Select(n => n.NotificationId).OrderBy(id => id).ToArray();

        [Fact]
        public void J12_reminders_are_stored_shown_on_the_phone_at_their_time_and_repeat()
        {
            var dataDir = AppHarness.NewDataDir();
            AppHarness.Run(app =>
            {
                SignUp(app, NewEmail());
                ChooseExam(app);
                OpenTab(app, "Learning Content");
                // Opening Learning Content schedules five motivational notifications, 1501 to
                // 1505.
                Assert.Equal(new[] { 1501, 1502, 1503, 1504, 1505 }, PendingIds());
                app.Tap("Profile");
                // Reminders need a time of day still ahead today: just before midnight, wait for the new day.
                while (DateTime.Now.AddMinutes(3).Date != DateTime.Today)
                    System.Threading.Thread.Sleep(1000);
                // Two minutes ahead, cut to the minute, since the picker holds hours and minutes:
                // 14:37:45 plus 2 minutes gives 14:39:00.
                var first = DateTime.Now.AddMinutes(2);
                first = first.Date + new TimeSpan(first.Hour, first.Minute, 0);
                app.Tap("Set Reminder");
                var popup = Assert.IsType<ReminderSetupPopup>(app.Page);
                // Index 0 is "Every Day", stored as a days interval of 0.
                popup.Descendants().OfType<Picker>().Single().SelectedIndex = 0;
                popup.Descendants().OfType<TimePicker>().Single().Time = first.TimeOfDay;
                app.Tap("Save");
                Assert.IsType<ProfilePage>(app.Page);
                Assert.Equal((first.TimeOfDay, 0), (StorageUsers.Me.reminder_time, StorageUsers.Me.reminder_days_interval));

                // Shown again on reopening; saving another time replaces the reminders.
                app.Tap("Set Reminder");
                popup = Assert.IsType<ReminderSetupPopup>(app.Page);
                Assert.Equal("Every Day", popup.Descendants().OfType<Picker>().Single().SelectedItem);
                Assert.Equal(first.TimeOfDay, popup.Descendants().OfType<TimePicker>().Single().Time);
                var at = first.AddMinutes(1);
                popup.Descendants().OfType<TimePicker>().Single().Time = at.TimeOfDay;
                app.Tap("Save");
                // Saving adds reminder 100, which repeats, and 101, which fires once. The
                // motivational ids stay.
                Assert.Equal(new[] { 100, 101, 1501, 1502, 1503, 1504, 1505 }, PendingIds());
                Assert.Empty(Phone.Notifications);

                // Moves the phone's clock to one second past the new reminder time, so both
                // reminders are shown.
                app.Advance(new DateTimeOffset(at) - Phone.Now + TimeSpan.FromSeconds(1));
                Assert.Equal(2, Phone.Notifications.Count(n => n.Title == "🎓 Learning Reminder"));
                Assert.Equal($"Tap to pass a quizz and learn something new about {App.TechnologyName}", Phone.Notifications.Last().Text);
                // The one-shot 101 leaves the pending list once shown.
                Assert.DoesNotContain(101, PendingIds());

                // One period later: the repeating 100 shows again, the one-shot 101 does not; the
                // first motivational notification has had its day.
                app.Advance(TimeSpan.FromDays(1));
                Assert.Equal(3, Phone.Notifications.Count(n => n.Title == "🎓 Learning Reminder"));
                Assert.Contains(Phone.Notifications, n => n.Title == "Keep Learning!");
                // 1501 has been shown and is no longer pending, while 100 still is.
                Assert.Equal(new[] { 100, 1502, 1503, 1504, 1505 }, PendingIds());
            }, dataDir);
            // A later start keeps what is pending and schedules the motivational days once.
            AppHarness.Run(app =>
            {
                ChooseExam(app);
                OpenTab(app, "Learning Content");
                Assert.Equal(new[] { 100, 1501, 1502, 1503, 1504, 1505 }, PendingIds());
            }, dataDir);
        }

        [Fact]
        public void J12_a_reminder_time_already_past_today_first_shows_tomorrow() => AppHarness.Run(app =>
        {
            ToProfile(app, NewEmail());
            // Just after midnight no time of today is past yet: wait a moment.
            while (DateTime.Now.AddMinutes(-2).Date != DateTime.Today)
                System.Threading.Thread.Sleep(1000);
            // One minute ago, so today's occurrence has passed. At 10:20 the reminder is set for
            // 10:19 and first shows tomorrow at 10:19, within 24 hours but not within 23.
            var past = DateTime.Now.AddMinutes(-1);
            app.Tap("Set Reminder");
            var popup = Assert.IsType<ReminderSetupPopup>(app.Page);
            popup.Descendants().OfType<Picker>().Single().SelectedIndex = 0;
            popup.Descendants().OfType<TimePicker>().Single().Time = new TimeSpan(past.Hour, past.Minute, 0);
            app.Tap("Save");
            Assert.Equal(new[] { 100 }, PendingIds());
            app.Advance(TimeSpan.FromHours(23));
            Assert.Empty(Phone.Notifications);
            app.Advance(TimeSpan.FromHours(1));
            Assert.Equal("🎓 Learning Reminder", Assert.Single(Phone.Notifications).Title);
        });

        [Fact]
        public void J13_share_other_edition_and_terms_reach_the_phone() => AppHarness.Run(app =>
        {
            ToProfile(app, NewEmail());
            var printed = new StringWriter();
            var console = Console.Out;
            Console.SetOut(printed);
            try
            {
                app.Tap("Recommend the app");
                app.Tap("Try Learn AWS");
            }
            finally { Console.SetOut(console); }
            // The shared text must carry both store links of this edition.
            Assert.Contains("[phone] share text Improve skills.", printed.ToString());
            Assert.Contains(App.AppStoreAzure, printed.ToString());
            Assert.Contains(App.GooglePlayAzure, printed.ToString());
            Assert.Contains("[phone] open " + App.GooglePlayAWS, printed.ToString());

            app.Tap("Terms & Conditions");
            Assert.IsType<WebPage>(app.Page);
            Assert.Equal(App.TocUrl, WebPage.ViewModel.UrlAsString);
            Assert.Empty(app.Dialogs);
        });

        [Fact]
        public void J14_logs_page_behind_the_password_and_its_debug_menu() => AppHarness.Run(app =>
        {
            var email = NewEmail();
            ToProfile(app, email);
            // A wrong password: the prompt shows, and the user stays on Profile.
            app.Answer("124");
            app.Tap("My Profile");
            Assert.Equal(("prompt", "Logs"), (app.Dialogs.Last().Kind, app.Dialogs.Last().Title));
            Assert.IsType<ProfilePage>(app.Page);

            ToLogs(app);
            // The log starts from the app's start, and the build label shows build 1.
            Assert.Contains("Application started", app.Find<Editor>("_editor").Text);
            Assert.Equal("Build #1", app.Find<Label>("_buildText").Text);

            DebugAction(app, "Clear Logs");
            Assert.Equal("", app.Find<Editor>("_editor").Text);
            Assert.Equal("", Logger.GetLogs());
            DebugAction(app, "Send Logs To AppCenter");
            Assert.Equal("Logs successfully sent and available in AppCenter", app.Dialogs.Last().Message);
            DebugAction(app, "Enable Test Push-notifications");
            // No push-notification token was stored in this run, so the action is refused.
            Assert.Equal("Unable to set. Seems notification token was not saved.", app.Dialogs.Last().Message);
            DebugAction(app, "Reduce num of exam questions");
            Assert.True(MainRepository.LocalUserProfiles.Single().is_reduce_exam_questions_number);
            DebugAction(app, "Test time expiration in exam");
            // The test expiration time is set to 30 seconds.
            Assert.Equal(30, ExamQuestionsPage.ViewModel.TestSecondsValue);
            DebugAction(app, "Back to Welcome Page");
            Assert.IsType<WelcomePage>(app.Page);

            // Back through the login (its entries filled from the stored user) to the menu's last action.
            app.Tap("Sign In");
            app.Tap("Log In");
            ChooseExam(app);
            app.Tap("Profile");
            // "Later" dismisses the reminder popup that Profile asks for on its second visit.
            app.Tap("Later");
            ToLogs(app);
            // Answering "No" keeps the user. "Yes" removes it and returns to Welcome.
            DebugAction(app, "Remove active user from local db", "No");
            Assert.Equal(email, MainRepository.LocalUserProfiles.Single().email);
            DebugAction(app, "Remove active user from local db", "Yes");
            Assert.Empty(MainRepository.LocalUserProfiles);
            Assert.IsType<WelcomePage>(app.Page);
        });

        [Fact]
        public void J15_offline_banner_follows_the_network_and_login_and_contact_refuse_offline() => AppHarness.Run(app =>
        {
            var email = AccountOnServer();
            // Kept to show at the end that the offline tap left the server account as it was.
            var token = Server.Find(email).Token;
            app.Tap("Sign In");
            Connectivity.NetworkAccess = NetworkAccess.None;
            app.Pump();
            // The banner's text is on screen while the network is off.
            Assert.Contains("You're offline now", app.Screen);
            Connectivity.NetworkAccess = NetworkAccess.Internet;
            app.Pump();
            // Back online the banner is gone, and Login is on top again.
            Assert.IsType<LoginPage>(app.Page);

            app.Type("_email", email);
            app.Type("_password", "pw-1");
            Connectivity.NetworkAccess = NetworkAccess.None;
            app.Pump();
            app.Tap(UnderTheBanner("Log In"));
            // The offline Log In leaves the user on Login and stores nothing.
            Assert.IsType<LoginPage>(Shell.Current.CurrentPage);
            Assert.Null(StorageUsers.Me.email);
            Assert.Equal(token, Server.Find(email).Token);

            Connectivity.NetworkAccess = NetworkAccess.Internet;
            app.Tap("Log In");
            ChooseExam(app);
            app.Tap("Profile");
            app.Tap("Contact Us");
            app.Type("_editor", "Written on the train, sent offline.");
            Connectivity.NetworkAccess = NetworkAccess.None;
            app.Pump();
            app.Tap(UnderTheBanner("Send"));
            // The offline Send stays on the feedback page, delivers nothing and shows no thank-you
            // alert.
            Assert.IsType<FeedbackPage>(Shell.Current.CurrentPage);
            Assert.DoesNotContain(Server.ContactMessages, m => m.Email == email);
            Assert.DoesNotContain(app.Dialogs, d => d.Title == "Thank you!");
        });
    }
}
