/*
 * Shows the result of a quiz answer in a popup and handles its three taps. Show builds a view
 * model from the AnswerResult, keeps it in a static field and pushes a new popup bound to it. The
 * OK and article taps close all popups through Hide, and the article tap then opens a web page.
 * The feedback tap prompts for text and sends it to analytics and the API.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using MilaDor.Services;
using MilaDor.Models;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup.Services;
using Rg.Plugins.Popup.Pages;

namespace MilaDor.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PopupQuizAnswer : PopupPage
    {
        /// <summary>
        /// Set by Show and cleared by Hide; being static, it holds only the latest popup.
        /// </summary>
        public static PopupQuizAnswer _activePopup;
        /// <summary>
        /// Replaced on each Show, and the tap handlers read this instead of BindingContext.
        /// </summary>
        static PopupQuizAnswerViewModel _viewModel = null;
        public PopupQuizAnswer()
        {
            InitializeComponent();
        }


        public static void Show(AnswerResult answerResult)
        {
            _viewModel = new PopupQuizAnswerViewModel(answerResult);

            _activePopup = new PopupQuizAnswer() { BindingContext = _viewModel };
            // Not awaited, so Show returns before the popup appears.
            PopupNavigation.Instance.PushAsync(_activePopup);
        }


        /// <summary>
        /// PopAllAsync closes every open popup, not just this one; exceptions are swallowed.
        /// </summary>
        async Task Hide()
        {
            try
            {
                _activePopup = null;
                if (PopupNavigation.Instance.PopupStack.Count > 0)
                    await PopupNavigation.Instance.PopAllAsync();
            }
            catch (Exception ex)
            {
            }
        }


        private async void OkButton_Tapped(object sender, EventArgs e)
        {
            await Hide();
        }


        private async void ArticleUrl_Tapped(object sender, EventArgs e)
        {
            try
            {
                // If WebPage.Show throws, the error is reported after the popup has already
                // closed.
                await Hide();

                WebPage.Show(_viewModel.ArticleUrl, _viewModel.DocumentationTitle);
            }
            catch (Exception ex)
            {
                App.Error("Unable to open url - " + ex.Message);
            }
        }


        private async void GiveFeedback_Tapped(object sender, EventArgs e)
        {
            // Ignores taps while a send is in progress.
            if (_viewModel.IsBusy)
                return;

            try
            {
                // Input is capped at 255 characters; Cancel or blank text returns before any state
                // changes.
                string result = await this.DisplayPromptAsync("Question Feedback", "Please provide any additional info about correct answer or question. All related data about question will be added to your feedback automatically.", "Send", "Cancel", null, 255, null, "");
                if (string.IsNullOrWhiteSpace(result))
                {
                    return;
                }

                _viewModel.IsBusy = true;
                _viewModel.GiveFeedbackText = "Sending feedback...";

                // Send event to analytics
                AC.SendQuestionFeedback(_viewModel.Question.Id, _viewModel.Question.FullNumber, StorageUsers.ActiveExamStr, _viewModel.QuestionText, _viewModel.Question.CorrectAnswer, _viewModel.Question.UserAnswer.GetValueOrDefault(), result);

                // The analytics event goes out even if this send fails; only true shows the alert.
                bool success = await ApiService.SendQuestionFeedback(_viewModel, result);
                if (success)
                {
                    await App.AlertAsync("Question feedback has been sent and will be reviewed by " + App.AppName + " team", "Thank you");
                }
            }
            catch (Exception ex)
            {
                App.Error(ex.Message);
            }
            finally
            {
                // Reached on success, false or exception, restoring the button label.
                _viewModel.IsBusy = false;
                _viewModel.GiveFeedbackText = "📢  Give feedback";
            }
        }
    }
}
