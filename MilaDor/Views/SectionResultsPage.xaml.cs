/*
 * Shows the results of one exam section. InitPage fills a static view model, and each instance of
 * the page binds to that same object as its context. Tapping an answer opens a popup for that
 * answer. Done and the back button both return to the exam results page.
 */
using System;
using System.Runtime.CompilerServices;

using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

using MilaDor.Models;
using MilaDor.Services;


namespace MilaDor.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SectionResultsPage : ContentPage, IUIBridge, IBackButtonHandler
    {
        public static SectionResultsViewModel ViewModel { get; set; } = new SectionResultsViewModel();

        static SectionResultsPage _instance;

        public SectionResultsPage()
        {
            InitializeComponent();

            On<iOS>().SetUseSafeArea(true);
            _instance = this;
            BindingContext = ViewModel;
        }

        [HandleExceptionsAlertAttribute]
        public static void InitPage(ExamModel exam, ExamSectionResult sectionResult)
        {
            InitViewModel(exam, sectionResult);
        }

        void ExamAnswer_Tapped(object sender, EventArgs e)
        {
            // The tapped view's binding context is its AnswerResult, so the popup shows the answer
            // that was tapped.
            var ans = (sender as BindableObject).BindingContext as AnswerResult;
            PopupQuizAnswer.Show(ans);
        }

        void Done_Clicked(object sender, EventArgs e)
        {
            AppShell.Goto<ExamResultsPage>(null);
        }

        void IBackButtonHandler.Back()
        {
            // The back button reuses the Done handler, which ignores its arguments, so both exits
            // behave the same.
            Done_Clicked(null, null);
        }

        void IUIBridge.BlockContent()
        {
            // IsBusy and IsEnabled are page properties, so the change is queued on the main thread
            // and callers can be on any thread.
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

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        static void InitViewModel(ExamModel exam, ExamSectionResult sectionResult)
        {
            ViewModel.Exam = exam;
            ViewModel.ExamSectionResult = sectionResult;
            ViewModel.ButtonColor = Theme.MainColor;
            ViewModel.BuildSummary(sectionResult);
        }
    }
}
