/*
 * Shows a page of debug tools: it displays the logger's collected text and the app build number,
 * and offers actions through one action sheet. Each time the page appears it reloads the log text.
 * The menu handler maps the chosen label back to a helper that clears or sends logs, updates the
 * push segment, toggles the reduced-question flag on the stored current user, sets an exam test
 * value, navigates away, or deletes the current user.
 */
using MilaDor.DAL;
using MilaDor.Models;
using MilaDor.Services;
using MilaDor.ViewModels;
using System;
using System.Collections.Generic;
using MilaDor.APIClient;
using System.Threading.Tasks;
using System.Runtime.CompilerServices;
using System.IO;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Device = Xamarin.Forms.Device;
using Environment = System.Environment;
using File = System.IO.File;
using static MilaDor.DAL.MainRepository;
using Xamarin.Essentials;

namespace MilaDor.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LogsPage : ContentPage
    {
		public LogsPage ()
		{
			InitializeComponent ();

            Appearing += LogsPage_Appearing;
        }

        /// <summary>
        /// Runs on every appearance, not only on construction, so log entries written while the
        /// user was on other pages show up on return.
        /// </summary>
        private void LogsPage_Appearing(object sender, EventArgs e)
        {
            _editor.Text = Logger.GetLogs();
            _buildText.Text = "Build #" + VersionTracking.CurrentBuild;
        }

        public static void InitPage()
        {
        }

        private void BackButton_Clicked(object sender, EventArgs e)
        {
            AppShell.GotoMain("//main/exams");
        }

        /// <summary>
        /// Empties the logger first, then the editor, so what is on screen matches the now empty
        /// store.
        /// </summary>
        private void Clear_Clicked(object sender, System.EventArgs e)
        {
            Logger.Clear();
            _editor.Text = "";
        }

        private void SendLogsButton_Clicked(object sender, object e)
        {
            AC.SendErrorLogs();
            App.Alert("Logs successfully sent and available in AppCenter");
        }

        [HandleExceptionsAlert]
        private void EnableTestPushNotifications()
        {
            // The user's push segment is passed with true to the storage call, and its bool result
            // picks the success or error alert.
            var value = StorageUsers.GetUserPushSegment();
            if (StorageNotifications.UpdatePushNotificationSegment(value, true))
                App.Alert("Testing Push Notifications enabled with tag test_" + value);
            else
                App.Error("Unable to set. Seems notification token was not saved.");
        }

        [HandleExceptionsAlert]
        private void ReduceNumOfExamQuestions()
        {
            // Toggles the flag on the in-memory current user, then writes that same object back
            // through _DB so the change is stored.
            StorageUsers.Me.is_reduce_exam_questions_number = !StorageUsers.Me.is_reduce_exam_questions_number;
            _DB.Update(StorageUsers.Me);
        }

        [HandleExceptionsAlert]
        private async Task CleanupDatabase()
        {
            // Returns early on decline, so nothing is deleted unless the user confirms; on confirm
            // the record is deleted before navigation.
            var r = await App.AskAsync("Current active user will be deleted and you'll be navigation to Welcome page. Continue?");

            if (!r)
                return;

            _DB.Delete(StorageUsers.Me);

            AppShell.Goto<WelcomePage>();
        }

        private async void DebugActions_Clicked(object sender, EventArgs e)
        {
            var reduceNumQuestions = StorageUsers.Me.is_reduce_exam_questions_number;

            // The list's strings are the action-sheet labels and also the keys matched below.
            // Entry 3's text depends on the current flag, so it names the opposite of the present
            // state.
            var items = new List<string>
            {
                "Clear Logs",
                "Send Logs To AppCenter",
                "Enable Test Push-notifications",
                !reduceNumQuestions ? "Reduce num of exam questions" : "Set back to default num of exam questions",
                "Test time expiration in exam",
                "Back to Welcome Page",
                "Remove active user from local db",
            };

            // Cancel or dismissing the sheet gives a result that matches no entry, so no branch
            // runs.
            var result = await DisplayActionSheet("Choose Action", "Cancel", null, items.ToArray());

            if (result == items[0])
                Clear_Clicked(null, null);

            if (result == items[1])
                SendLogsButton_Clicked(null, null);

            if (result == items[2])
                EnableTestPushNotifications();

            if (result == items[3])
                ReduceNumOfExamQuestions();

            // Sets the exam view model's TestSecondsValue to 30.
            if (result == items[4])
                ExamQuestionsPage.ViewModel.TestSecondsValue = 30;

            if (result == items[5])
                AppShell.Goto<WelcomePage>();

            if (result == items[6])
                await CleanupDatabase();
        }
    }
}
