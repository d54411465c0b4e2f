/*
 * Shows an end-of-quiz popup with the score, date and pass flag, then sends the user onward. Show
 * builds one static instance, binds it to a fresh view model and pushes it. Each button, and the
 * back handler, clears that reference, pops all popups, then navigates to the exams list, a
 * results summary or a restart of the same category.
 */
using System;
using System.Threading.Tasks;
using MilaDor.Models;
using Rg.Plugins.Popup.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MilaDor.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class PopupQuizEnd : Rg.Plugins.Popup.Pages.PopupPage, IBackButtonHandler
	{
		/// <summary>
		/// Call when test ends instead of normal message which said you've completed quiz if test is passed already!
		/// </summary>
        /// <param name="test"></param>
        /// <param name="correctAnswers"></param>
		/// <param name="isTestPassed">If passed. If not passed then nothing changed here</param>
		public static void Show(int correctAnswers, TestModel test, bool isTestPassed)
        {
	        _activePopup = new PopupQuizEnd()
	        {
		        _test = test
	        };
	        _activePopup._viewModel = new PopupQuizEndViewModel()
	        {
		        CorrectAnswers = correctAnswers,
		        TotalQuestions = test.TotalQuestions,
		        Date = Utils.GetReadbleDate(DateTime.Now),
		        IsTestPassed = isTestPassed,
	        };
	        _activePopup.BindingContext = _activePopup._viewModel;
	        _activePopup._viewModel.RaiseAllProperties();
	        
	        ExamsRootPage.TriggerShowPopupOnTestPassed = isTestPassed;

	        // The push task is discarded, so Show returns before the popup is on screen.
	        _ = PopupNavigation.Instance.PushAsync(_activePopup);
        }

        public static PopupQuizEnd _activePopup;
        TestModel _test;
        PopupQuizEndViewModel _viewModel;

        public PopupQuizEnd()
		{
			InitializeComponent();
		}

		async Task Close()
		{
			_activePopup = null;
			// PopAllAsync removes every popup on the stack, not only this one, and is skipped when
			// the stack is empty.
			if (PopupNavigation.Instance.PopupStack.Count > 0)
				await PopupNavigation.Instance.PopAllAsync();
		}

        void IBackButtonHandler.Back()
        {
	        // Back acts exactly like the OK button; the null arguments are unused there.
	        OkButton_Tapped(null, null);
        }
        
        
        async void OkButton_Tapped(object sender, EventArgs e)
        {
	        await Close();
	        AppShell.GotoMain("//main/exams");
        }
        
        async void ViewAnswers_Tapped(object sender, EventArgs e)
        {
	        await Close();
	        // The popup is already closed here, so when InitPage returns false the user stays on
	        // the page beneath.
	        if (QuizResultsSummary.InitPage(_test, false, false))
	        {
		        AppShell.Goto<QuizResultsSummary>("//main");
	        }
        }

        async void RetakeQuiz_Clicked(object sender, EventArgs e)
        {
	        await Close();
	        StartTestPage.InitPage(_test.Category);
	        AppShell.Goto<StartTestPage>("//main");
        }
    }
}
