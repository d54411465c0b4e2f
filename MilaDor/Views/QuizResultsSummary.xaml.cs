/*
 * Shows the summary of a finished quiz. The static ViewModel outlives any single page; the
 * constructor binds each new page to it, and InitPage swaps in a test and rebuilds the summary.
 * Tapping an answer row opens a popup for that result, and both Done and Back return to the exams
 * tab. The IUIBridge methods block or unblock input while other work runs.
 */
using MilaDor.Models;
using MilaDor.Services;
using System;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

namespace MilaDor.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class QuizResultsSummary : ContentPage, IUIBridge, IBackButtonHandler
    {
        private static QuizResultsSummary _instance;

        public static QuizResultsSummaryViewModel ViewModel { get; set; } = new QuizResultsSummaryViewModel();

        public QuizResultsSummary()
        {
            InitializeComponent();
            
            On<iOS>().SetUseSafeArea(true);
            _instance = this;
            BindingContext = ViewModel;
        }

        // Only for testing!
        private static void FillAsPassedForTesting(TestModel test, bool hasIncorrectAnswer)
        {
            foreach (var question in ViewModel.Test.Questions)
            {
                question.UserAnswer = question.CorrectAnswer;
                if(hasIncorrectAnswer)
                {
                    // With hasIncorrectAnswer, each answer is set to a wrong choice: a correct
                    // answer of 1 becomes 2, and any other value becomes 1.
                    question.UserAnswer = question.CorrectAnswer == 1 ? 2 : 1;
                }
            }

            if (hasIncorrectAnswer)
            {
                // This restores the first question, so only that question is answered correctly.
                ViewModel.Test.Questions[0].UserAnswer = ViewModel.Test.Questions[0].CorrectAnswer;
            }
        }

        internal static bool InitPage(TestModel test, bool isFillAllAsPassed = false, bool hasIncorrectAnswer = false)
        {
            try
            {
                ViewModel.Test = test;
                if (isFillAllAsPassed)
                {
                    // The test data is changed before BuildSummary, so the summary reflects the
                    // filled-in answers.
                    FillAsPassedForTesting(ViewModel.Test, hasIncorrectAnswer);
                }

                ViewModel.BuildSummary(test);
                return true;
            }
            catch (Exception ex)
            {
                // Any failure while loading or building is shown as a dialog and reported by
                // returning false instead of throwing.
                App.Error(ex.Message, "Oops!", "OK", null);
                return false;
            }
        }

        void QuizAnswer_Tapped(System.Object sender, System.EventArgs e)
        {            
            // The tapped row's BindingContext is the AnswerResult it displays.
            var answerResult = (sender as BindableObject).BindingContext as AnswerResult;
            PopupQuizAnswer.Show(answerResult);
        }

        private void Done_Clicked(object sender, EventArgs e)
        {
            AppShell.GotoMain("//main/exams", false);
        }

        public void Back()
        {
            // Back does the same thing as tapping Done.
            Done_Clicked(null, null);
        }
        void IUIBridge.BlockContent()
        {
            // The change is queued on the main thread so this can be called from any thread.
            Device.BeginInvokeOnMainThread(delegate
            {
                IsBusy = true;
                IsEnabled = false;
            });
        }

        void IUIBridge.UnblockContent()
        {
            Device.BeginInvokeOnMainThread(delegate
            {
                IsBusy = false;
                IsEnabled = true;
            });
        }
    }
}
