using System;
using System.Linq;
using MilaDor.Models;
using MilaDor.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MilaDor.Views
{
    /// <summary>
    /// The exam simulator: one question at a time against the exam timer. Every answer is saved
    /// with the attempt, which can be paused and resumed, and the last answer scores the exam.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ExamQuestionsPage : ContentPage, IBackButtonHandler
    {
        public static ExamQuestionsPageViewModel ViewModel { get; set; } = new ExamQuestionsPageViewModel();

        public ExamQuestionsPage()
        {
            InitializeComponent();

            BindingContext = ViewModel;
        }

        /// <summary>
        /// A resumed exam continues at its saved question with the time that was left.
        /// </summary>
        public static bool InitPage(ExamModel exam, bool isCheckAnswers, bool isResume)
        {
            try
            {
                // Stops any timer left from an earlier exam before Exam changes; Start below
                // restarts it.
                ViewModel.StopTimer();
                ViewModel.Exam = exam;
                ViewModel.Title = exam.Name;
                ViewModel.IsCheckCorrectAnswer = isCheckAnswers;
                ViewModel.IsShowCheckAnswerButton = isCheckAnswers;
                ViewModel.Test = new TestModel { Questions = exam.ExamSections.SelectMany(s => s.Questions).ToList() };

                // Both values are read before Start, because Start writes the full duration into
                // SecondsLeft, which is stored on the exam itself.
                var secondsLeft = exam.SecondsLeft;
                var questionNumber = exam.CurrentQuestionNumber;
                ViewModel.Start();
                if (isResume)
                {
                    ViewModel.SecondsLeft = secondsLeft;
                    ViewModel.UpdateTimerLabel();
                    // Steps forward until the saved number is reached or Next returns false. A
                    // saved number past the end therefore stops at the last reachable question
                    // instead of looping.
                    while (ViewModel.CurrentQuestionNumber < questionNumber && ViewModel.Next()) { }
                }
                exam.CurrentQuestionNumber = ViewModel.CurrentQuestionNumber;
                return true;
            }
            catch (Exception ex)
            {
                Logger.Error(ex, nameof(InitPage));
                return false;
            }
        }

        [HandleExceptionsAlert]
        private void Answer_Tapped(object sender, EventArgs e)
        {
            // A checked answer opens its explanation instead of changing the selection, as in
            // quizzes.
            if (ViewModel.IsCheckCorrectAnswer && ViewModel.IsShowNextButton && ViewModel.CurrentQuestion.CheckedAnswer != null)
            {
                ExplanationPopup.Show(ViewModel.CurrentQuestion.Explanation);
                return;
            }

            ViewModel.OnAnswerSelected((sender as View).BindingContext as QuestionsPageViewModel.QuizAnswer);
        }

        [HandleExceptionsAlert]
        private void CheckAnswerButton_Clicked(object sender, EventArgs e)
        {
            var correctAnswer = ViewModel.CurrentQuestion.CorrectAnswer;
            if (!ViewModel.CurrentQuestion.UserAnswer.HasValue)
            {
                App.Alert("Please choose an answer");
                return;
            }

            ViewModel.IsShowCheckAnswerButton = false;
            ViewModel.CurrentQuestion.CheckedAnswer = correctAnswer;
            ViewModel.UpdateCheckedAnswerBlock();
        }

        [HandleExceptionsAlert]
        private void NextButton_Clicked(object sender, EventArgs e)
        {
            var exam = ViewModel.Exam;
            // Once time is over, the answer check is skipped and the exam is scored as it stands,
            // unanswered questions included.
            if (!ViewModel.IsTimeIsOver)
            {
                if (!ViewModel.CurrentQuestion.UserAnswer.HasValue)
                {
                    App.Alert("Please choose an answer");
                    return;
                }

                QuestionsBank.SaveAnswerToDatabase(ViewModel.CurrentQuestion);

                if (!ViewModel.IsLastQuestion)
                {
                    // When premium access refuses, the answer is already saved but the exam stays
                    // on this question.
                    if (!PremiumAccess.CanPassAllExam(ViewModel.CurrentQuestionNumber))
                        return;

                    ViewModel.Next();
                    exam.CurrentQuestionNumber = ViewModel.CurrentQuestionNumber;
                    // Saving after each step keeps the stored position and time current, so a
                    // later resume starts at the next question.
                    QuestionsBank.OnPauseExam(exam);
                    return;
                }
            }

            FinishExam(exam);
        }

        /// <summary>
        /// Scores the exam on the 1000-point scale; 700 passes.
        /// </summary>
        private static void FinishExam(ExamModel exam)
        {
            ViewModel.StopTimer();

            var questions = exam.ExamSections.SelectMany(s => s.Questions).ToList();
            // Multiplying before dividing keeps integer precision. With a maximum of 1000, 45
            // correct of 65 gives 45000 / 65 = 692, while 45 / 65 first would give 0.
            var correct = questions.Count(q => q.UserAnswer == q.CorrectAnswer);
            // The count check avoids dividing by zero, and an exam with no questions is recorded
            // as not passed.
            var isPassed = questions.Count > 0 && correct * ExamModel.MaxScore / questions.Count >= ExamModel.PassingScore;

            var attempt = exam.DbExamAttempt;
            attempt.is_complete = true;
            attempt.is_passed = isPassed;
            attempt.end_time = DateTime.Now;
            // end_time is set first because time_spent is derived from it.
            attempt.time_spent = attempt.end_time - attempt.start_time;
            attempt.total_questions = questions.Count;
            attempt.questions_answered = questions.Count(q => q.UserAnswer != null);
            attempt.correct_answers = correct;
            // The same save used for pausing also stores the completed attempt.
            QuestionsBank.OnPauseExam(exam);

            ExamResultsPage.Init(exam, true, isPassed);
            AppShell.Goto<ExamResultsPage>();
        }

        [HandleExceptionsAlert]
        private void PreviousButton_Clicked(object sender, EventArgs e)
        {
            ViewModel.Previous();
            ViewModel.Exam.CurrentQuestionNumber = ViewModel.CurrentQuestionNumber;
        }

        private void Link_Clicked(object sender, EventArgs e)
        {
            WebPage.Show(ViewModel.ArticleUrl, ViewModel.DocumentationTitle);
        }

        /// <summary>
        /// A paused exam stays in the attempts list with the time that was left; a discarded one is
        /// deleted.
        /// </summary>
        private async void CloseButton_Clicked(object sender, EventArgs e)
        {
            try
            {
                const string pause = "Pause exam", discard = "Discard exam";
                var action = await DisplayActionSheet("Leave the exam?", "Cancel", null, pause, discard);
                if (action != pause && action != discard)
                    return;

                // The timer stops before either save, so the stored SecondsLeft no longer changes
                // afterwards.
                ViewModel.StopTimer();
                if (action == pause)
                    QuestionsBank.OnPauseExam(ViewModel.Exam);
                else
                    QuestionsBank.OnDiscardExam(ViewModel.Exam);

                AppShell.GotoMain("//main/exams");
            }
            catch (Exception ex)
            {
                App.Error("Unable to leave the exam - " + ex.Message, ex: ex);
            }
        }

        void IBackButtonHandler.Back()
        {
            PreviousButton_Clicked(null, null);
        }
    }
}
