// J28-J34: buying premium, the purchase sync, push messages (shown, listed, tapped) and push
// registration, and the head's status-bar and text-measure joins; each from the start
// (MainActivity on the stand-in host) with a stored logged-in user.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Android;
using LearnAzureBackend.Requests;
using MilaDor.APIClient;
using MilaDor.DAL;
using MilaDor.Models;
using MilaDor.Services;
using MilaDor.Views;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Plugin.InAppBilling;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace MilaDor.Tests
{
    /// <summary>
    /// Every test but the last runs one app life through AppHarness.Run on a data folder from
    /// WithLoggedInUser, so the app starts with a stored logged-in user; J32 runs two lives on the
    /// same folder.
    /// </summary>
    public class PremiumAndPlatformTests
    {
        /// <summary>Choose exam AZ-104 → Next: the library is hidden, so the main tabs open empty.</summary>
        static void ToMainTabs(AppHarness app)
        {
            // AZ-104 is the exam later asserts depend on: J32 expects "$9.99" and product
            // com.learnazure.app.az104, and J33 compares the status bar with Theme.AZ104Color.
            app.Tap(app.Find<Label>("AZ-104"));
            app.Tap("Next →");
            Assert.IsType<ExamsRootPage>(app.Page);
        }

        /// <summary>A small library put into LearnStorage as its Load does (DESIGN.md, Hidden content):
        /// one section of six one-question quizzes, each answer b) 300 characters long.</summary>
        static void PutLibrary()
        {
            // Six categories of four topics, each topic holding one question, give 24 questions;
            // ids are 10*c, 100*c+t and 1000*c+t, so c=6, t=4 gives 60, 604 and 6004, distinct
            // because t stays below 10.
            var section = new Section { Id = 1, FullNumber = "1", Title = "Section one" };
            for (int c = 1; c <= 6; c++)
            {
                var category = new Category { Id = 10 * c, FullNumber = $"1.{c}", Title = $"Category {c}" };
                // Every question's answer b) is 300 'x' characters, which J33 finds as the label
                // "b) " plus that text and measures.
                for (int t = 1; t <= 4; t++)
                    category.Topics.Add(new Topic
                    {
                        Id = 100 * c + t, FullNumber = $"1.{c}.{t}", Title = $"Topic {t}", URL = "https://docs.example/t", DocumentationTitle = "Doc",
                        Questions = { new Question { Id = 1000 * c + t, QuestionText = $"Question {c}.{t}?", Answer1 = "Short", Answer2 = new string('x', 300), CorrectAnswer = "1" } },
                    });
                section.Categories.Add(category);
            }
            // Put runs LearnStorage's post-steps, LockTestsForFreeUser among them, so the
            // categories' IsLocked values are fixed for the user stored when this runs.
            TestLibrary.Put(new LibraryExamContainer { Sections = { section } });
        }

        /// <summary>
        /// The cast reaches WillSell on the test store; it throws InvalidCastException if
        /// CrossInAppBilling.Current is another type.
        /// </summary>
        static InAppBillingImplementation Store => (InAppBillingImplementation)CrossInAppBilling.Current;

        /// <summary>
        /// Filtering by the stored user's email lets Assert.Single and Assert.Empty count only this
        /// user's payments on the backend.
        /// </summary>
        static List<LearnAzureBackend.Models.Payment> ServerPayments() =>
            AppHarness.Backend.Store.Payments.Where(p => p.Email == StorageUsers.Me.email).ToList();

        [Fact]
        public void J28_Buying_premium_at_a_locked_quiz_stores_the_purchase_on_the_backend_and_unlocks_quizzes() => AppHarness.Run(app =>
        {
            ToMainTabs(app);
            PutLibrary();
            app.Tap("Quizzes");
            // With the free plan only the sixth of the six categories is locked.
            Assert.Equal(new[] { false, false, false, false, false, true }, LearnStorage.Categories.Select(c => c.IsLocked));

            // A tap on a locked category opens BuyExamPopup instead of the quiz.
            app.Tap(app.Find<Label>("Category 6"));
            Assert.IsType<BuyExamPopup>(app.Page);
            Assert.Contains("Get knowledge validation quizzes", app.Screen);
            Assert.Contains("$19.99 / lifetime", app.Screen);
            // The second J28 test taps Buy without setting WillSell and gets the "Payment does not
            // seem to be enabled" dialog, so WillSell is set first to make the store sell.
            Store.WillSell = true;
            app.Tap("Buy");

            Assert.Contains(app.Dialogs, d => d.Message == "Thank you for purchase!");
            Assert.IsType<ExamsRootPage>(app.Page);
            // Exactly one local purchase row exists, and is_saved_on_server true shows the backend
            // save finished.
            var stored = Assert.Single(MainRepository.LocalPurchases.ToList());
            Assert.Equal(("com.learnazure.app.azany", "AWS-ANY", "$19.99", true), (stored.product_id, stored.exam, stored.price, stored.is_saved_on_server));
            var sent = Assert.Single(ServerPayments());
            Assert.Equal(("com.learnazure.app.azany", "AWS-ANY", "$19.99", "USD", "Purchased"), (sent.ProductId, sent.ExamName, sent.Price, sent.Currency, sent.PurchaseState));
            // ProductInfoJson is the product (GAPS §10 #2), not a second copy of the purchase.
            Assert.Equal("$19.99", (string)JObject.Parse(sent.ProductInfoJson)["LocalizedPrice"]);
            // The backend payment's PurchaseResultJson carries the same token as the local row,
            // tying the two records together.
            Assert.Equal(stored.token, (string)JObject.Parse(sent.PurchaseResultJson)["PurchaseToken"]);

            Assert.DoesNotContain("FREE PLAN", app.Screen);
            Assert.DoesNotContain("UPGRADE", app.Screen);
            // After the purchase every category is unlocked, so Category 6 now opens StartTestPage
            // instead of the popup.
            Assert.All(LearnStorage.Categories, c => Assert.False(c.IsLocked));
            app.Tap(app.Find<Label>("Category 6"));
            Assert.IsType<StartTestPage>(app.Page);
        }, AppHarness.WithLoggedInUser());

        [Fact]
        public void J28_An_unpaid_store_answer_stores_nothing_and_offline_shows_the_banner_instead_of_the_popup() => AppHarness.Run(app =>
        {
            ToMainTabs(app);
            app.Tap("UPGRADE");
            Assert.IsType<BuyExamPopup>(app.Page);
            Assert.Contains("$19.99 / lifetime", app.Screen);
            app.Tap("Buy");
            // The store declines the sale here, and neither the local table nor the backend gets a
            // row.
            Assert.Contains(app.Dialogs, d => d.Title == "Oops!" && d.Message == "Payment does not seem to be enabled/allowed, please try again.");
            Assert.Empty(MainRepository.LocalPurchases.ToList());
            Assert.Empty(ServerPayments());

            // The connection drops under the open popup: the banner covers it, and coming back
            // online closes both; the popup opens again on the next tap.
            Connectivity.NetworkAccess = NetworkAccess.None;
            // Pump lets the app handle the connectivity change; the OfflinePopup then sits on top
            // of the open BuyExamPopup.
            app.Pump();
            Assert.IsType<OfflinePopup>(app.Page);
            Connectivity.NetworkAccess = NetworkAccess.Internet;
            app.Pump();
            Assert.IsType<ExamsRootPage>(app.Page);
            app.Tap("UPGRADE");
            Assert.IsType<BuyExamPopup>(app.Page);
            // The first ImageButton inside the popup is taken as its close button.
            app.Tap(app.Page.Descendants().OfType<ImageButton>().First()); // close
            Assert.IsType<ExamsRootPage>(app.Page);

            Connectivity.NetworkAccess = NetworkAccess.None;
            app.Pump();
            // Tapping the banner text dismisses it while still offline; the next UPGRADE tap then
            // shows the OfflinePopup, and BuyExamPopup is never pushed.
            app.Tap("You're offline now");
            app.Tap("UPGRADE");
            Assert.IsType<OfflinePopup>(app.Page);
            Assert.DoesNotContain(Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack, p => p is BuyExamPopup);
            // The page under the popups still shows the free plan, because nothing was bought.
            Assert.Contains("FREE PLAN", Phone.Describe(Shell.Current.CurrentPage));
            Assert.Empty(MainRepository.LocalPurchases.ToList());
        }, AppHarness.WithLoggedInUser());

        [Fact]
        public void J29_Choosing_an_exam_sends_a_purchase_not_yet_on_the_server_and_marks_it_saved() => AppHarness.Run(app =>
        {
            // A purchase of an earlier life already on the server, and one whose save on the server failed.
            MainRepository._DB.Insert(new MainRepository.DbPurchase { purchase_id = "p-0", exam = "AZ-104", is_saved_on_server = true, was_consumed = true });
            // The purchase, its result and its product are serialised into the row in the same
            // shape the purchase flow stores, so the sync can rebuild the payment from JSON.
            var purchase = new InAppBillingPurchase { Id = "p-1", TransactionIdentifier = "p-1", ProductId = "com.learnazure.app.az104", PurchaseToken = "t-1", State = PurchaseState.Purchased };
            var result = IAPService.PurchaseResult.CreateOnSuccess(purchase, true);
            result.Price = "$9.99";
            var product = new IAPService.ProductInfo(new InAppBillingProduct { ProductId = purchase.ProductId, LocalizedPrice = "$9.99", CurrencyCode = "USD" });
            // Only this row has is_saved_on_server false, so it is the one the sync must send.
            MainRepository._DB.Insert(new MainRepository.DbPurchase
            {
                purchase_id = "p-1", token = "t-1", state = "Purchased", purchase_result_json = JsonConvert.SerializeObject(result),
                product_info_json = JsonConvert.SerializeObject(product), was_consumed = true, product_id = purchase.ProductId,
                price = "$9.99", exam = "AZ-104", is_saved_on_server = false,
            });

            ToMainTabs(app);
            // A single backend payment shows that p-0, already saved, was not sent again, and that
            // p-1 went with its price and token.
            var sent = Assert.Single(ServerPayments());
            Assert.Equal(("com.learnazure.app.az104", "AZ-104", "$9.99", "t-1"), (sent.ProductId, sent.ExamName, sent.Price, sent.PurchaseToken));
            Assert.All(MainRepository.LocalPurchases.ToList(), p => Assert.True(p.is_saved_on_server));
            // The synced AZ-104 purchase counts as premium, so the free-plan banner is gone.
            Assert.DoesNotContain("FREE PLAN", app.Screen);
        }, AppHarness.WithLoggedInUser());

        [Fact]
        public void J30_J31_A_push_message_is_shown_stored_and_listed_and_its_tap_marks_it_read_and_opens_its_url() => AppHarness.Run(app =>
        {
            ToMainTabs(app);
            // 25 older messages: the list holds the 20 newest, newest first (GAPS §10 #6).
            for (int i = 1; i <= 25; i++)
                MainRepository._DB.Insert(new MainRepository.DbNotification { type = "update", text = $"old {i}", url = "https://old.example", published_date = DateTime.Now.AddDays(-i) });

            // The push data's type becomes the title and its message the text; the message is
            // shown on the named channel and stored as new.
            Phone.Push(new Dictionary<string, string> { ["message"] = "Exam updated", ["type"] = "Update", ["url"] = "https://news.example/1" });
            var shown = Assert.Single(Phone.Notifications);
            Assert.Equal(("Update", "Exam updated", "learn_azure_notification_channel"), (shown.Title, shown.Text, shown.ChannelId));
            Assert.True(MainRepository.Notifications.ToList().Single(n => n.text == "Exam updated").is_new);

            app.Tap("_bell");
            var list = app.Find<ListView>("_listView");
            Assert.True(NotificationViewModel.Instance.IsNotificationsVisible);
            var listed = ((IEnumerable<NotificationItem>)list.ItemsSource).Select(n => n.Text).ToList();
            // Twenty rows are expected: the new message first, then old 1 to old 19, newest first;
            // old 20 to old 25, published 20 to 25 days ago, fall off.
            Assert.Equal(new[] { "Exam updated" }.Concat(Enumerable.Range(1, 19).Select(i => $"old {i}")), listed);

            // Console output is captured to catch the phone's "[phone] open" line and restored in
            // finally, so a throwing Tap still leaves the console as it was.
            var printed = new StringWriter();
            var console = Console.Out;
            Console.SetOut(printed);
            try { Phone.Tap(shown); }
            finally { Console.SetOut(console); }
            Assert.False(MainRepository.Notifications.ToList().Single(n => n.text == "Exam updated").is_new);
            Assert.Contains("[phone] open https://news.example/1", printed.ToString());
            // Tapping the message also closes the notification list.
            Assert.False(NotificationViewModel.Instance.IsNotificationsVisible);
        }, AppHarness.WithLoggedInUser());

        [Fact]
        public void J32_A_new_token_is_stored_and_registered_and_the_segment_tags_follow_the_purchases()
        {
            var dataDir = AppHarness.WithLoggedInUser();
            AppHarness.Run(app =>
            {
                // The new token is stored under the "notificationtoken" preference and registered
                // with the hub.
                Phone.NewToken("token-1");
                Assert.Equal("token-1", Preferences.Get("notificationtoken", ""));
                var email = StorageNotifications.NormalizeEmailForPushTag(StorageUsers.Me.email);
                // In the first life both registrations carry the tags AndroidId, email and
                // "azure".
                Assert.Equal(2, Phone.HubRegistrations.Count);
                Assert.All(Phone.HubRegistrations, r => Assert.Equal("token-1 " + string.Join(",", Phone.AndroidId, email, "azure"), r.PNSHandle + " " + string.Join(",", r.Tags)));
            }, dataDir);

            AppHarness.Run(app =>
            {
                var email = StorageNotifications.NormalizeEmailForPushTag(StorageUsers.Me.email);
                // In the second life the start registers once with the stored token, and the first
                // tag is now "free".
                var registered = Assert.Single(Phone.HubRegistrations);
                Assert.Equal($"token-1 free,{email},azure", registered.PNSHandle + " " + string.Join(",", registered.Tags));

                ToMainTabs(app);
                app.Tap("Profile");
                app.Tap("Become Premium");
                // Profile → Become Premium → _buttonOnly reaches the buy popup for AZ-104 at
                // $9.99.
                app.Tap(app.Find<Button>("_buttonOnly"));
                Assert.Contains("$9.99 / lifetime", app.Screen);
                Store.WillSell = true;
                app.Tap("Buy");
                Assert.Equal("com.learnazure.app.az104", Assert.Single(ServerPayments()).ProductId);
                // After the purchase one registration remains, and the first tag changes from
                // "free" to "paid".
                registered = Assert.Single(Phone.HubRegistrations);
                Assert.Equal($"token-1 paid,{email},azure", registered.PNSHandle + " " + string.Join(",", registered.Tags));
            }, dataDir);
        }

        [Fact]
        public void J33_J34_The_head_colours_the_status_bar_on_exam_choice_and_measures_the_answers_on_the_questions_page() => AppHarness.Run(app =>
        {
            ToMainTabs(app);
            // The status bar takes the AZ-104 theme colour darkened by 0.1 luminosity.
            Assert.Equal(Theme.AZ104Color.AddLuminosity(-0.1).ToAndroid(), Phone.Activity.Window.StatusBarColor);

            PutLibrary();
            app.Tap("Quizzes");
            app.Tap(app.Find<Label>("Category 1"));
            app.Tap("Start");
            Assert.IsType<QuestionsPage>(app.Page);
            // Without the meter every row falls back to 120; measured, the 300 characters of b)
            // need more, and both rows take the taller height.
            var heights = QuestionsPage.ViewModel.CurrentQuestionAnswers.Select(a => a.AnswerLabelHeight).ToList();
            // A height above 120 shows the text meter measured the 300-character answer instead of
            // using the fallback.
            Assert.True(heights[0] > 120, $"height {heights[0]}");
            Assert.Equal(heights[0], heights[1]);
            // The label's HeightRequest uses the same measured height as the view model's rows.
            Assert.Equal(heights[0], app.Find<Label>("b) " + new string('x', 300)).HeightRequest);
        }, AppHarness.WithLoggedInUser());

        [Fact]
        public void The_head_passes_the_looked_up_country_as_a_country_code_too()
        {
            // GAPS §10 #4: the US test reads CountryCode, which the head never set.
            AppHarness.Run(app =>
            {
                // This test runs on a fresh data folder, with no logged-in user.
                var locale = PlatformDelegates.GetLanguageAndCountry();
                Assert.False(string.IsNullOrEmpty(locale.Country));
                Assert.Equal(locale.Country, locale.CountryCode);
            });
        }
    }
}
