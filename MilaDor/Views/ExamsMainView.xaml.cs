/*
 * Drives the exams tab: one static view model is bound to every instance of the view, and the
 * static Init refreshes it from stored past attempts, the question count and the theme colour.
 * Starting an exam passes a premium check, shows a loading popup while the start page is prepared,
 * then navigates. Each result row's button either opens a finished attempt's results or resumes an
 * unfinished attempt.
 */
using MilaDor.Models;
using MilaDor.Services;
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static MilaDor.Models.StorageUsers;

namespace MilaDor.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ExamsMainView : ContentView
    {
        /// <summary>
        /// Overwritten by every construction, so it refers to the most recently created view.
        /// </summary>
        public static ExamsMainView Instance;

        public static ExamsMainTabViewModel ViewModel { get; } = new ExamsMainTabViewModel();

        public ExamsMainView()
        {
            InitializeComponent();

            BindingContext =ViewModel;
           
            Instance = this;
        }

        [HandleExceptionsAlert]
        internal static void Init()
        {
            QuestionsBank.LoadPastExamAttempts(ViewModel);
            // Appending an empty string turns the count into text, e.g. 120 becomes "120".
            ViewModel.TotalExamQuestions = LearnStorage.Questions.Count() + "";
            // Runs after the attempts are loaded so the empty-state flag matches the fresh list.
            ViewModel.IsNoExams = ViewModel.ExamResults.Count == 0;
            ViewModel.ExamName = ActiveExamStr+" exam simulation";
            ViewModel.Color = Theme.MainColor;
        }


        public static async Task OpenStartExamPage(bool forCertificate)
        {
            try
            {
                // Returning here still runs the finally block, which hides a popup that was never
                // shown.
                if (!PremiumAccess.CanStartExam()) return;

                await LoadingContentPopup.Show("Loading...");

                StartExamPage.InitPage(forCertificate);

                // Hidden before navigating on success, and again in finally so a throwing InitPage
                // cannot leave it open.
                LoadingContentPopup.Hide();

                AppShell.Goto<StartExamPage>();
            }
            catch (Exception ex)
            {
                Logger.Error("StartExamButton_Clicked", ex);
            }
            finally 
            {
                LoadingContentPopup.Hide();
            }
        }

        private static async void StartExamButton_Clicked(object sender, EventArgs e)
        {
            await OpenStartExamPage(false);
        }

        [HandleExceptionsAlert]
        private void ShowResultsButton_Clicked(object sender, EventArgs e)
        {
            // The button inherits its row's binding context, which is the ExamResult for that
            // attempt.
            ExamsMainTabViewModel.ExamResult examResult =(sender as Element).BindingContext as ExamsMainTabViewModel.ExamResult;

            if (!PremiumAccess.CanResumeExam())
            {
                return;
            }

            if (examResult.IsFinished)
            {
                ExamResultsPage.Init(QuestionsBank.GetExamModel(examResult.ExamAttemptId), false, examResult.IsPassed);

                AppShell.Goto<ExamResultsPage>();
            }
            else
            {
                ExamModel examModel = QuestionsBank.GetExamModel(examResult.ExamAttemptId);

                var inited = ExamQuestionsPage.InitPage(examModel, examModel.IsCheckAnswers, true);

                // A false result means the attempt could not be restored, so the user stays on
                // this tab.
                if (inited)
                {
                    AppShell.Goto<ExamQuestionsPage>();
                }
                else
                {
                    App.Error("Unable to resume exam");
                }
            }
        }

        [HandleExceptions]
        private void Certificate_Clicked(object sender, EventArgs e)
        {
            CertificatePage.InitPage();

            AppShell.Goto<CertificatePage>();
        }
    }
}
