/*
 * Runs a quiz screen. Every page instance binds to one static view model, which InitPage fills
 * with a category's test before questions are shown. The page's tap and button handlers then move
 * that view model through the questions. Next saves each answered question; on the last question
 * it works out pass or fail, stores a first pass and shows the results popup. The back-button and
 * content-blocking interfaces feed into the same view model and page state.
 */
using MilaDor.Models;
using MilaDor.Services;
using System;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MilaDor.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class QuestionsPage : ContentPage, IUIBridge, IBackButtonHandler
    {
        static QuestionsPage _instance;

        /// <summary>
        /// Static so the static InitPage can fill it without a page instance, and so every page
        /// binds to the same object.
        /// </summary>
        public static QuestionsPageViewModel ViewModel { get; set; } = new QuestionsPageViewModel();

        public QuestionsPage()
        {
            InitializeComponent();

            BindingContext = ViewModel;

            _instance = this;
        }

        /// <summary>
        /// Start runs only when every assignment and CreateTest succeed. Any setup exception is
        /// shown as an error and yields false instead of a half-started test.
        /// </summary>
        public static async Task<bool> InitPage(Category category, bool isCheckCorrectAnswer)
        {
            try
            {
                ViewModel.Title = category.Title;
                ViewModel.Category = category;
                ViewModel.IsCheckCorrectAnswer = isCheckCorrectAnswer;
                // The check button is shown only in check-answer mode.
                ViewModel.IsShowCheckAnswerButton = isCheckCorrectAnswer;
                ViewModel.Test = LearnStorage.CreateTest(category);
            }
            catch (Exception e)
            {
                App.Error(e.Message);
                return false;
            }

            ViewModel.Start();

            return await Task.FromResult(true);
        }

        public async void CloseButton_Clicked(object s, EventArgs e)
        {
            try
            {

                // Any exception from the prompt, tracking or navigation is swallowed, so closing
                // never surfaces an error.
                if (await App.AskAsync("Do you want to end this quiz?"))
                {
                    AC.TrackExitTest(StorageUsers.ActiveExamStr, ViewModel?.Category?.TitleAndNumber ??"");
                    AppShell.GotoMain("//main/exams");
                }
            }
            catch { }
        }
        public void Link_Clicked(object sender, EventArgs e)
        {
            try
            {
                WebPage.Show(ViewModel.ArticleUrl, ViewModel.DocumentationTitle);
                AC.TrackOpenTopicUrl(ViewModel.ArticleUrl, ViewModel.CurrentQuestion?.Question, ViewModel.Category? .TitleAndNumber, ViewModel.Category.Parent?.TitleAndNumber, StorageUsers.ActiveExamStr);
            }
            catch (Exception exc)
            {
                App.Alert("Unable to open url - " + exc.Message);
            }
        }

        [HandleExceptionsAlert]
        private void Answer_Tapped(object sender, EventArgs e)
        {
            // In check mode, once the answer has been checked and Next is visible, a tap opens
            // help instead of changing the answer. The explanation text is preferred, and the
            // article page is the fallback.
            if (ViewModel.IsCheckCorrectAnswer && ViewModel.IsShowNextButton)
            {
                if (!string.IsNullOrEmpty(ViewModel.CurrentQuestion.Explanation))
                {
                    ExplanationPopup.Show(ViewModel.CurrentQuestion.Explanation);
                }
                else
                {
                    WebPage.Show(ViewModel.CurrentQuestion.ArticleUrl, ViewModel.CurrentQuestion.DocumentationTitle);
                }
                return;
            }

            // The tapped view's binding context is the answer item it displays.
            ViewModel.OnAnswerSelected((sender as View).BindingContext as QuestionsPageViewModel.QuizAnswer);
        }

        [HandleExceptionsAlert(true)]
        private void CheckAnswerButton_Clicked(object sender, EventArgs e)
        {
            var userAnswer = ViewModel.CurrentQuestion.UserAnswer;
            var correctAnswer = ViewModel.CurrentQuestion.CorrectAnswer;

            // With no selection, an alert is shown and nothing about the correct answer is
            // revealed.
            if (!userAnswer.HasValue)
            {
                App.Alert("Please choose an answer");
                return;
            }

            ViewModel.IsShowCheckAnswerButton = false;

            // CorrectAnswer is 1-based, so answer 3 highlights list index 2.
            ViewModel.CurrentQuestionAnswers[correctAnswer - 1].IsShowCorrectAnswer = true;

            ViewModel.CurrentQuestion.CheckedAnswer = correctAnswer;

            ViewModel.UpdateCheckedAnswerBlock();
        }

        [HandleExceptionsAlert]
        private void NextButton_Clicked(object sender, EventArgs e)
        {
            if (!ViewModel.CurrentQuestion.UserAnswer.HasValue)
            {
                App.Alert("Please choose an answer");
                return;
            }

            QuestionsBank.SaveAnswerToDatabase(ViewModel.CurrentQuestion);

            if (ViewModel.IsLastQuestion)
            {
                // Math.Round uses banker's rounding. With PassPercent at 0.7, 20 questions need 14
                // correct, while 15 questions (10.5) need only 10.
                var isTestPassed = ViewModel.Test.CorrectAnswers >= Math.Round(ViewModel.Test.TotalQuestions * TestResult.PassPercent);

                // The flag only changes from false to true, so a later failed attempt never clears
                // a stored pass.
                if (!ViewModel.Category.IsTestPassed && isTestPassed)
                {
                    ViewModel.Category.IsTestPassed = isTestPassed;
                    LearnStorage.SaveTestPassed(ViewModel.Category);
                }

                // The end popup appears only if the results summary initialised.
                if (QuizResultsSummary.InitPage(ViewModel.Test, false, false))
                {
                    PopupQuizEnd.Show(ViewModel.Test.CorrectAnswers, ViewModel.Test, isTestPassed);
                }

                AC.TrackTestResult(isTestPassed, ViewModel.Test.TotalQuestions, ViewModel.Test.CorrectAnswers, ViewModel.Category?.TitleAndNumber, ViewModel.Category?.Parent?.TitleAndNumber, StorageUsers.ActiveExamStr);
            }
            else
            {
                ViewModel.Next();
            }
        }

        [HandleExceptionsAlert]
        private void PreviousButton_Clicked(object sender, EventArgs e)
        {
            ViewModel.Previous();
        }

        void IBackButtonHandler.Back()
        {
            // The hardware back button steps to the previous question instead of leaving the page.
            // The null arguments are not read by the handler.
            PreviousButton_Clicked(null, null);
        }

        void IUIBridge.BlockContent()
        {
            // The change is queued on the main thread so callers on background threads can block
            // the page. Disabling the page stops input while it is busy.
            Device.BeginInvokeOnMainThread(() =>
            {
                IsBusy = true;
                IsEnabled = false;
            });
        }
        void IUIBridge.UnblockContent()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                IsBusy = false;
                IsEnabled = true;
            });
        }
    }
}
