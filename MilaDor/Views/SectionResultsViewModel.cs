using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using MilaDor.Models;
using MilaDor.ViewModels;

namespace MilaDor.Views
{
    public class SectionResultsViewModel : ViewModelBase
    {
        #region Fields
        private ExamModel exam;
        private ExamSectionResult examSectionResults;
        private Color buttonColor;
        #endregion

        #region Properties
        /// <summary>
        /// Gets or sets the exam to display in this view.
        /// </summary>
        /// <value>The exam.</value>
        public ExamModel Exam
        {
            get { return exam; }
            set
            {
                // Assigning the same instance again raises no change notification.
                if (Equals(exam, value))
                {
                    return;
                }
                exam = value;
                OnPropertyChanged(nameof(Exam));
            }
        }

        /// <summary>
        /// Gets or sets the exam section results.
        /// </summary>
        /// <value>The exam section results.</value>
        public ExamSectionResult ExamSectionResult
        {
            get { return examSectionResults; }
            set
            {
                if (Equals(examSectionResults, value))
                {
                    return;
                }
                examSectionResults = value;
                // The derived properties are computed from this field, so each must be raised here
                // for bound views to refresh.
                OnPropertyChanged(nameof(CorrectAnswers));
                OnPropertyChanged(nameof(CorrectPercents));
                OnPropertyChanged(nameof(CorrectPercentsString));
                OnPropertyChanged(nameof(TotalQuestions));
                OnPropertyChanged(nameof(SectionName));
                OnPropertyChanged(nameof(ExamSectionResult));
            }
        }

        public List<AnswerResult> ExamSectionAnswers
        {
            get
            {
                return examSectionAnswers;
            }

            set
            {
                if (Equals(examSectionAnswers, value))
                {
                    return;
                }
                examSectionAnswers = value;
                OnPropertyChanged(nameof(ExamSectionAnswers));
            }
        }


        /// <summary>
        /// Gets the correct answers.
        /// </summary>
        /// <value>The correct answers.</value>
        public int CorrectAnswers => ExamSectionResult?.CorrectAnswers ?? 0;

        /// <summary>
        /// Gets the total questions on the exam.
        /// </summary>
        /// <value>The total questions.</value>
        public int TotalQuestions => ExamSectionResult?.TotalQuestions ?? 0;

        /// <summary>
        /// Gets the name of the exam section.
        /// </summary>
        /// <value>The name of the exam section.</value>
        public string SectionName => ExamSectionResult?.Title ?? "";

        /// <summary>
        /// Gets the % correct achieved on this test.
        /// </summary>
        /// <value>The correct percents.</value>
        public int CorrectPercents => TotalQuestions == 0 ? 0 : (int)((float)CorrectAnswers / TotalQuestions * 100);

        /// <summary>
        /// Gets the correct percents 
        /// </summary>
        /// <value>The correct percents string.</value>
        public string CorrectPercentsString => $"  ({CorrectPercents}%)";

        /// <summary>
        /// The leading spaces and parentheses are part of the text, so 7 of 9 shows as "  (77%)".
        /// </summary>
        public Color ButtonColor
        {
            get { return buttonColor; }
            set
            {
                if (buttonColor == value)
                {
                    return;
                }
                buttonColor = value;
                OnPropertyChanged(nameof(ButtonColor));
            }
        }
        #endregion

        #region methods

        /// <summary>
        /// Starts as an empty list, so the bound list is never null before BuildSummary runs.
        /// </summary>
        private List<AnswerResult> examSectionAnswers = new List<AnswerResult>();
        /// <summary>
        /// Does not assign ExamSectionResult. The derived properties raised below read
        /// ExamSectionResult, so they show the new section only if that property was set to it too.
        /// examSection and its Questions must be non-null.
        /// </summary>
        public void BuildSummary(ExamSectionResult examSection)
        {
            // ToList always builds a new list, so the setter's Equals check never matches and the
            // change is always raised.
            ExamSectionAnswers = examSection.Questions.Select(q => new AnswerResult
            {
                Question = q,
                IsCorrect = q.UserAnswer == q.CorrectAnswer,
                QuestionNumberText = $"Question {q.Number}"
            })
            .OrderBy(q => q.Question.Number)
            .ToList();

            // These properties have no backing fields, so bindings see new values only through
            // these notifications.
            OnPropertyChanged(nameof(SectionName));
            OnPropertyChanged(nameof(CorrectPercents));
            OnPropertyChanged(nameof(CorrectPercentsString));
            OnPropertyChanged(nameof(TotalQuestions));
            OnPropertyChanged(nameof(CorrectAnswers));
        }
        #endregion
    }
}
