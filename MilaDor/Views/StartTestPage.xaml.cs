/*
 * Shows the intro screen for a category quiz and lets the user start it. A caller runs the static
 * InitPage before navigating here. InitPage fills the shared static ViewModel, which every
 * instance binds to, and stores where the user came from in static flags. The back button reads
 * those flags to pick a route, the toggle saves the answer-checking setting to user storage, and
 * Take Quiz passes the category and that setting to QuestionsPage before navigating.
 */
using MilaDor.Models;
using MilaDor.Services;
using System;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;
using ContentPage = Xamarin.Forms.ContentPage;

namespace MilaDor.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StartTestPage : ContentPage, IBackButtonHandler
    {
        /// <summary>
        /// Static, so the values InitPage sets before the page exists are the ones the constructor
        /// binds.
        /// </summary>
        public static StartTestViewModel ViewModel { get; set; } = new StartTestViewModel();

        /// <summary>
        /// Set by InitPage and read only by BackButton_Clicked.
        /// </summary>
        private static bool _isFromExamsPage;
        private static bool _isFromDocsPage;

        public StartTestPage()
        {
            InitializeComponent();
            BindingContext = ViewModel;
            // adjust the styling under the iPhone X's top bar
            On<Xamarin.Forms.PlatformConfiguration.iOS>().SetUseSafeArea(true);
        }

        public static bool InitPage(Category category, bool isFromExamsPage = false, bool isFromDocsPage = false)
        {
            category.Parent = LearnStorage.GetSection(category: category);
            ViewModel.Title = category.TitleAndNumber;
            ViewModel.TotalQuestionsLine = string.Format($"This quiz contains {category.QuizQuestionsNumber} questions for each of the topics covered in the given category");

            ViewModel.CoveredQuestionsLine = GetQuestionsCoveredString(category);

            // Pass score is the question count times PassPercent, rounded: 20 questions with a
            // PassPercent of 0.8 gives "16". Math.Round rounds halves to even, so 12.5 gives 12.
            ViewModel.PassScoreStr = string.Format($"{Math.Round(category.QuizQuestionsNumber * TestResult.PassPercent)}");
            ViewModel.CategoryModel = category;

            // With no stored value, or no current user, false is saved first. The next line treats
            // a value that is still null as false.
            if (StorageUsers.Me?.is_check_correct_answer == null)
                StorageUsers.SetCheckCorrectAnswer(false);
            ViewModel.IsCheckCorrectAnswer = StorageUsers.Me?.is_check_correct_answer == true;

            _isFromExamsPage = isFromExamsPage;
            _isFromDocsPage = isFromDocsPage;
            return true;
        }

        private static string GetQuestionsCoveredString(Category category)
        {
            try
            {
                var stats = QuestionsBank.GetCategoryQuizStats(category: category);

                // A zero count is handled like a lookup failure, so the generic fallback sentence
                // appears instead of "0 questions".
                if (stats.TotalQuestions == 0)
                    throw new Exception();

                return string.Format($"There are {stats.TotalQuestions} questions in database for this particular category");
            }
            catch
            {
                return "There are dozens of questions in bank for this particular category";
            }
        }

        private void BackButton_Clicked(object sender, EventArgs e)
        {
            // The docs flag wins over the exams flag. With neither set, the page still returns to
            // the exams tab.
            if (_isFromDocsPage)
            {
                AppShell.Back();
                return;
            }

            if (_isFromExamsPage)
            {
                AppShell.GotoMain("//main/exams", false);
                return;
            }

            AppShell.GotoMain("//main/exams", false);
        }

        [HandleExceptions]
        private void CheckCorrectAnswersAtOnce_Tapped(object sender, EventArgs e)
        {
            ViewModel.IsCheckCorrectAnswer = !ViewModel.IsCheckCorrectAnswer;
            // Saving the toggle lets the next InitPage call restore the same choice.
            StorageUsers.SetCheckCorrectAnswer(ViewModel.IsCheckCorrectAnswer);
        }

        private async void TakeQuiz_Clicked(object sender, EventArgs e)
        {
            try
            {
                // Navigation happens only when QuestionsPage.InitPage returns true. Any exception
                // is swallowed after hiding the loading popup.
                if (await QuestionsPage.InitPage(category: ViewModel.CategoryModel, isCheckCorrectAnswer: ViewModel.IsCheckCorrectAnswer))
                    AppShell.Goto<QuestionsPage>("//main");
            }
            catch (Exception)
            {
                LoadingContentPopup.Hide();
            }
        }

        void IBackButtonHandler.Back()
        {
            // The system back action reuses the button's routing. The null arguments are never
            // read.
            BackButton_Clicked(null, null);
        }
    }
}
