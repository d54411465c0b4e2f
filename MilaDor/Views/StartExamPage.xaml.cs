/*
 * Sets up and drives the screen shown before an exam simulation starts. InitPage fills the shared
 * static view model with the title, attempt number, date, section weight ranges and a newly
 * created exam with its attempt record, then picks a difficulty and builds the conditions list.
 * SetDifficulty and ShowExamConditionsBlock both read and write that same view model, so the
 * conditions list has to be rebuilt after any change to difficulty or practice mode, which the tap
 * handlers do. Starting copies the chosen settings onto the exam, generates its questions and
 * moves to the question page.
 */
using MilaDor.DAL;
using MilaDor.Models;
using MilaDor.Services;
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

namespace MilaDor.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StartExamPage : ContentPage, IBackButtonHandler
    {
        /// <summary>
        /// Static and shared by every instance: the constructor only binds to it, so InitPage must
        /// fill it before the page is shown.
        /// </summary>
        public static StartExamViewModel ViewModel { get; set; } = new StartExamViewModel();

        public StartExamPage()
        {
            InitializeComponent();

            BindingContext = ViewModel;

            this.On<iOS>().SetUseSafeArea(true);
        }

        [HandleExceptionsAlert]
        public static void InitPage(bool forCertificate)
        {
            // An unset preference is stored as true first. The next line compares with true, so a
            // null result from a missing user still counts as off.
            if (StorageUsers.Me?.is_check_correct_answer == null) StorageUsers.SetCheckCorrectAnswer(true);
            ViewModel.IsCheckCorrectAnswer = StorageUsers.Me?.is_check_correct_answer == true;

            ViewModel.Title = $"{StorageUsers.ActiveExamStr} exam simulation";
            // Counts past local attempts of this exam, so with 3 stored attempts this shows "Attempt #4".
            ViewModel.AttemptStr = $"Attempt #{QuestionsBank.GetExamStats(e => true) + 1}";
            ViewModel.DateStr = DateTime.Now.ToString("yyyy-MM-dd") ?? "";

            ViewModel.SectionTitles.Clear();
            foreach (Section sec in LearnStorage.Sections)
            {
                var percentage = $"{sec.PercentageFrom}-{sec.PercentageTo}%";
                // A section weighted 20 to 25 shows "20-25%", while one at 15 to 15 shows just
                // "15%".
                if (sec.PercentageFrom == sec.PercentageTo)
                {
                    percentage = $"{sec.PercentageFrom}%";
                }

                ViewModel.SectionTitles.Add(new StartExamViewModel.SectionTitle(sec.TitleAndNumber, percentage));
            }

            var exam = ExamModel.Create(StorageUsers.ActiveExam);
            exam.IsCheckAnswers = ViewModel.IsCheckCorrectAnswer;
            // This attempt record is kept on the exam and later updated in place when practice
            // mode is toggled.
            exam.DbExamAttempt = QuestionsBank.CreateExamAttemptObject(exam);

            ViewModel.Exam = exam;
            ViewModel.TotalQuestionsFrom = exam.TotalQuestionsFrom;
            ViewModel.TotalQuestionsTo = exam.TotalQuestionsTo;

            // A certificate run opens on Real, with the exam's full question range. Any other run
            // opens on Easy.
            SetDifficulty(forCertificate ? UserLevel.Real : UserLevel.Easy);

            ShowExamConditionsBlock(exam);
        }

        [HandleExceptionsAlert]
        static void SetDifficulty(UserLevel level)
        {
            ViewModel.Difficulties.Clear();

            // Easy and Medium ask fixed counts, so from and to are equal. Medium is 40 when
            // App.IsAWS and 30 otherwise. Real takes the exam's own range.
            int easyTo = 20;
            int easyFrom = 20;

            int mediumTo = 40;
            int mediumFrom = 40;

            int realTo = ViewModel.Exam.TotalQuestionsTo;
            int realFrom = ViewModel.Exam.TotalQuestionsFrom;

            if (!App.IsAWS)
            {
                mediumTo = mediumFrom = 30;
            }

            // Each entry marks itself selected when it matches the level, so for these three
            // levels exactly one button is highlighted.
            ViewModel.Difficulties.Add(new StartExamViewModel.Difficulty(UserLevel.Easy, easyFrom, easyTo, level == UserLevel.Easy));
            ViewModel.Difficulties.Add(new StartExamViewModel.Difficulty(UserLevel.Medium, mediumFrom, mediumTo, level == UserLevel.Medium));
            ViewModel.Difficulties.Add(new StartExamViewModel.Difficulty(UserLevel.Real, realFrom, realTo, level == UserLevel.Real));

            // For a level other than these three, the totals keep their previous values.
            if (level == UserLevel.Easy)
            {
                ViewModel.TotalQuestionsTo = easyTo;
                ViewModel.TotalQuestionsFrom = easyFrom;
            }
            else if (level == UserLevel.Medium)
            {
                ViewModel.TotalQuestionsTo = mediumTo;
                ViewModel.TotalQuestionsFrom = mediumFrom;
            }
            else if (level == UserLevel.Real)
            {
                ViewModel.TotalQuestionsTo = ViewModel.Exam.TotalQuestionsTo;
                ViewModel.TotalQuestionsFrom = ViewModel.Exam.TotalQuestionsFrom;
            }

            ViewModel.UserLevel = level;
        }

        [HandleExceptions]
        static void ShowExamConditionsBlock(ExamModel exam)
        {
            ViewModel.GeneralConditions.Clear();

            // For example, 65 to 75 shows "65-75", while Easy's 20 and 20 shows "20".
            var questions = $"{ViewModel.TotalQuestionsFrom}-{ViewModel.TotalQuestionsTo}";
            if (ViewModel.TotalQuestionsFrom == ViewModel.TotalQuestionsTo)
            {
                questions = $"{ViewModel.TotalQuestionsFrom}";
            }

            var timeLimit = $"{exam.ExamDurationMinutes} min";
            // In practice mode the time limit line shows the mode name instead of minutes.
            if (ViewModel.IsCheckCorrectAnswer)
            {
                timeLimit = "Practice Mode";
            }

            // Only the Real level promises a certificate.
            var certOnPass = ViewModel.UserLevel == UserLevel.Real ? "Yes" : "No";

            ViewModel.GeneralConditions.Add(new StartExamViewModel.GeneralCondition("Total Questions", questions, true));
            ViewModel.GeneralConditions.Add(new StartExamViewModel.GeneralCondition("Passing Score", $"70%", true));
            ViewModel.GeneralConditions.Add(new StartExamViewModel.GeneralCondition("Certificate On Pass", $"{certOnPass}", true));
            ViewModel.GeneralConditions.Add(new StartExamViewModel.GeneralCondition("Exam Time Limit", $"{timeLimit}", false));
        }

        [HandleExceptionsAlert]
        void DifficultyButton_Clicked(object sender, EventArgs e)
        {
            // This relies on each difficulty button being bound to its Difficulty item from the
            // list.
            var bindingContext = (sender as BindableObject).BindingContext as StartExamViewModel.Difficulty;

            SetDifficulty(bindingContext.Level);

            ShowExamConditionsBlock(ViewModel.Exam);
        }

        [HandleExceptions]
        void CheckCorrectAnswersAtOnce_Tapped(object sender, EventArgs e)
        {
            ViewModel.IsCheckCorrectAnswer = ViewModel.Exam.IsCheckAnswers = !ViewModel.Exam.IsCheckAnswers;

            MainRepository.DbExamAttempt examDataAttempt = ViewModel.Exam.DbExamAttempt;
            // The stored practice flag is toggled on its own rather than copied from the exam
            // flag, then written to the database at once.
            examDataAttempt.is_practice_mode = !examDataAttempt.is_practice_mode;
            MainRepository._DB.Update(examDataAttempt);

            ShowExamConditionsBlock(ViewModel.Exam);
        }

        [HandleExceptionsAlert]
        void StartNewExamButton_Clicked(object sender, EventArgs e)
        {
            // The choices are copied onto the exam before questions are generated, because
            // generation works from the exam object. Then the start is recorded, the question page
            // is set up, and only after that does navigation happen.
            ExamModel exam = ViewModel.Exam;
            exam.IsCheckAnswers = ViewModel.IsCheckCorrectAnswer;
            exam.UserLevel = ViewModel.UserLevel;
            exam.TotalQuestionsFrom = ViewModel.TotalQuestionsFrom;
            exam.TotalQuestionsTo = ViewModel.TotalQuestionsTo;

            QuestionsBank.GenerateExamQuestions(ViewModel.Exam);

            QuestionsBank.OnStartExam(ViewModel.Exam);

            ExamQuestionsPage.InitPage(ViewModel.Exam, ViewModel.IsCheckCorrectAnswer, false);

            AppShell.Goto<ExamQuestionsPage>(null);
        }

        private void BackButton_Clicked(object sender, EventArgs e)
        {
            AppShell.GotoMain("//main/exams", false);
        }

        /// <summary>
        /// Routes the system back action through the same navigation as the on-screen back button.
        /// </summary>
        void IBackButtonHandler.Back()
        {
            BackButton_Clicked(null, null);
        }
    }
}
