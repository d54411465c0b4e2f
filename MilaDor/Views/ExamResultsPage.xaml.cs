using System;
using System.Collections.Generic;
using System.Linq;
using MilaDor.Models;
using MilaDor.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MilaDor.Views
{
    /// <summary>
    /// The score of a finished exam and its result in each section.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ExamResultsPage : ContentPage, IBackButtonHandler
    {
        public static ExamResultsViewModel ViewModel { get; } = new ExamResultsViewModel();

        public ExamResultsPage()
        {
            InitializeComponent();

            BindingContext = ViewModel;
        }

        /// <summary>
        /// isJustFinished is true right after the last answer, so a pass is celebrated once on the
        /// exams page.
        /// </summary>
        public static void Init(ExamModel exam, bool isJustFinished, bool isPassed)
        {
            var questions = exam.ExamSections.SelectMany(s => s.Questions).ToList();
            ViewModel.Exam = exam;
            ViewModel.IsPassed = isPassed;
            // This uses the same formula as FinishExam. If either changes alone, the shown score
            // can disagree with the stored pass result.
            ViewModel.Score = questions.Count == 0 ? 0 : questions.Count(q => q.UserAnswer == q.CorrectAnswer) * ExamModel.MaxScore / questions.Count;
            // Sections without questions are left out, so no row reads 0 of 0.
            ViewModel.SectionResults = exam.ExamSections.Where(s => s.Questions.Count > 0).Select(s => new ExamSectionResult
            {
                Title = s.StorageSection?.TitleAndNumber,
                TotalQuestions = s.Questions.Count,
                CorrectAnswers = s.CorrectAnswers,
                Questions = s.Questions
            }).ToList();
            // The properties here are plain auto-properties that raise nothing when set, so
            // bindings refresh only through this call.
            ViewModel.RaiseAllProperties();

            // Only a fresh finish sets the trigger, so reopening past results does not prompt
            // again, and a failed finish sets it to false.
            if (isJustFinished)
                ExamsRootPage.TriggerShowPopupOnExamPassed = isPassed;
        }

        [HandleExceptionsAlert]
        void Section_Tapped(object sender, EventArgs e)
        {
            SectionResultsPage.InitPage(ViewModel.Exam, (sender as BindableObject).BindingContext as ExamSectionResult);
            AppShell.Goto<SectionResultsPage>();
        }

        [HandleExceptionsAlert]
        void Certificate_Clicked(object sender, EventArgs e)
        {
            CertificatePage.InitPage();
            AppShell.Goto<CertificatePage>();
        }

        void Done_Clicked(object sender, EventArgs e)
        {
            AppShell.GotoMain("//main/exams", false);
        }

        void IBackButtonHandler.Back()
        {
            // Back leaves the results the same way as Done.
            Done_Clicked(null, null);
        }
    }

    public class ExamResultsViewModel : ViewModelBase
    {
        public ExamModel Exam { get; set; }
        public bool IsPassed { get; set; }
        public int Score { get; set; }
        public List<ExamSectionResult> SectionResults { get; set; } = new List<ExamSectionResult>();

        public string ExamName => Exam?.Name;
        public string ResultText => IsPassed ? "Passed" : "Not Passed";
        public string ScoreText => $"{Score} of {ExamModel.MaxScore} (passing score {ExamModel.PassingScore})";
        public bool IsCertificateAvailable => IsPassed && Exam?.UserLevel == UserLevel.Real;
        public Color MainColor => Theme.MainColor;
    }
}
