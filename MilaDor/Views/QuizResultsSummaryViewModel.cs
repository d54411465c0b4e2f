/*
 * Serves a quiz results screen: it turns a test into pass/fail state, score and percentage text, a
 * header image and a readable date, plus a list of per-question results. Setting Test raises
 * change notifications for every derived value. BuildSummary fills the per-question list from a
 * quiz, but the scores it re-announces are still read from Test, not from that quiz.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using MilaDor.Models;
using MilaDor.ViewModels;

namespace MilaDor.Views
{
    public class QuizResultsSummaryViewModel : ViewModelBase
    {
        List<AnswerResult> quizAnswers = new List<AnswerResult>();
        public List<AnswerResult> QuizAnswers
        {
            get { return quizAnswers; }
            set
            {
                // object.Equals compares list references here, so a new list with the same
                // contents still notifies.
                if(object.Equals(quizAnswers, value))
                {
                    return;
                }

                quizAnswers = value;
                OnPropertyChanged(nameof(QuizAnswers));
            }
        }

        TestModel test;
        public TestModel Test
        {
            get => test;
            set
            {
                if (object.Equals(test, value))
                {
                    return;
                }

                test = value;
                OnPropertyChanged(nameof(CorrectAnswers));
                OnPropertyChanged(nameof(IsQuizPassed));
                OnPropertyChanged(nameof(PassedHeaderImage));
                OnPropertyChanged(nameof(PassedFirstSentence));
                OnPropertyChanged(nameof(CorrectPercents));
                OnPropertyChanged(nameof(CorrectPercentsString));
                OnPropertyChanged(nameof(TotalQuestions));
                OnPropertyChanged(nameof(DateString));
                OnPropertyChanged(nameof(Test));
            }
        }

        public ImageSource PassedHeaderImage => IsQuizPassed ? "passed" : "";
        public int CorrectAnswers => Test?.CorrectAnswers ?? 0;
        public int TotalQuestions => (Test?.TotalQuestions ?? 0);
        /// <summary>
        /// The threshold is rounded: with 10 questions and a pass fraction of 0.75, Math.Round(7.5)
        /// gives 8 correct needed. With no questions the threshold is 0, so the quiz counts as
        /// passed.
        /// </summary>
        public bool IsQuizPassed => CorrectAnswers >= Math.Round(TotalQuestions * TestResult.PassPercent);
        public string PassedFirstSentence => IsQuizPassed ? "You passed this test and scored " : "You failed this test and scored ";
        /// <summary>
        /// The percentage is truncated toward zero: 7 of 9 gives 77.7, shown as 77. Zero questions
        /// returns 0 instead of dividing by zero.
        /// </summary>
        public int CorrectPercents => TotalQuestions == 0 ? 0 : (int)((float)CorrectAnswers / TotalQuestions * 100f);
        public string CorrectPercentsString => $"({CorrectPercents}%)";

        Color buttonColor;
        public Color ButtonColor
        {
            get => buttonColor;
            set
            {
                if (buttonColor == value)
                    return;
                buttonColor = value;
                OnPropertyChanged(nameof(ButtonColor));
            }
        }

        /// <summary>
        /// Falls back to the current time when Test is null or has no last pass date.
        /// </summary>
        public string DateString => Utils.GetReadbleDate(Test?.LastPassDate ?? DateTime.Now);

        public void BuildSummary(TestModel quiz)
        {
            QuizAnswers = quiz.Questions
                .Select(q =>
                {
                    return new AnswerResult
                    {
                        Question = q,
                        IsCorrect = q.UserAnswer == q.CorrectAnswer,
                        QuestionNumberText = $"Question {q.Number}"
                    };
                })
                .OrderBy(q => q.Question.Number)
                .ToList();
            OnPropertyChanged(nameof(IsQuizPassed));
            OnPropertyChanged(nameof(PassedFirstSentence));
            OnPropertyChanged(nameof(CorrectPercents));
            OnPropertyChanged(nameof(CorrectPercentsString));
            OnPropertyChanged(nameof(TotalQuestions));
            OnPropertyChanged(nameof(CorrectAnswers));
        }
    }
}
