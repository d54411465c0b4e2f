/*
 * Builds the data for a popup that reviews one answered quiz question. The constructor takes the
 * question from an AnswerResult and wraps each answer text in a numbered QuizAnswer. It then
 * colours the correct answer green and adds a check or cross image, depending on whether the
 * user's answer matched. The Question setter raises change notifications for every property
 * derived from it, so bindings refresh together. If setup throws, the exception is logged and the
 * popup keeps whatever was set before the failure.
 */
using System.Collections.Generic;
using System.Linq;
using MilaDor.Models;
using Xamarin.Forms;

namespace MilaDor.Views
{
    public class PopupQuizAnswerViewModel : ViewModels.ViewModelBase
    {
        public const string DefaultGiveFeedbackText = "📢  Give feedback";

        #region Public properties

        public TestQuestion Question
        {
            get { return _question; }
            set
            {
                // Reassigning an equal question returns early, so no notifications are raised.
                if (Equals(_question, value))
                    return;

                _question = value;

                OnPropertyChanged(nameof(QuestionNumberText));
                OnPropertyChanged(nameof(DocumentationTitle));
                OnPropertyChanged(nameof(ArticleUrl));
                OnPropertyChanged(nameof(QuestionText));
                OnPropertyChanged(nameof(Explanation));
                OnPropertyChanged(nameof(HasExplanation));
                OnPropertyChanged(nameof(NoExplanation));
                OnPropertyChanged(nameof(Question));
            }
        }

        public string QuestionNumberText => $"Question #{Question.Number}";

        public string DocumentationTitle => Question.DocumentationTitle;

        public string ArticleUrl => Question.ArticleUrl;

        public string QuestionText => Question.Question;

        public string Explanation => Question.Explanation;

        /// <summary>
        /// HasExplanation and NoExplanation are always opposites, and a whitespace-only explanation
        /// counts as none.
        /// </summary>
        public bool HasExplanation => !string.IsNullOrWhiteSpace(Question.Explanation);

        public bool NoExplanation => string.IsNullOrWhiteSpace(Question.Explanation);

        public string GiveFeedbackText
        {
            get { return _giveFeedbackText; }
            set
            {
                if (string.Equals(_giveFeedbackText, value))
                    return;

                _giveFeedbackText = value;

                OnPropertyChanged(nameof(GiveFeedbackText));
            }
        }

        public List<QuestionsPageViewModel.QuizAnswer> Answers
        {
            get { return _answers; }
            set
            {
                if (Equals(_answers, value))
                    return;

                _answers = value;

                OnPropertyChanged(nameof(Answers));
            }
        }

        #endregion
        #region Private fields

        /// <summary>
        /// Starts with an empty question so the derived getters have an object to read before the
        /// constructor assigns one.
        /// </summary>
        private TestQuestion _question = new TestQuestion();
        private string _giveFeedbackText = DefaultGiveFeedbackText;
        private List<QuestionsPageViewModel.QuizAnswer> _answers = new List<QuestionsPageViewModel.QuizAnswer>();

        #endregion
        #region Constructors

        [HandleExceptionsAlert]
        public PopupQuizAnswerViewModel(AnswerResult answerResult)
        {
            try
            {
                Question = answerResult.Question;

                // The lambda captures this counter, and the pre-increment makes numbering start at
                // 1. For example, three answers become 1, 2 and 3, matching the 1-based
                // CorrectAnswer and UserAnswer.
                int number = 0;
                Answers = answerResult.Question.Answers.Select(a => new QuestionsPageViewModel.QuizAnswer
                {
                    Answer = a,
                    Number = ++number,
                }).ToList();

                // Turns the 1-based answer number into a list index, so a CorrectAnswer of 2 maps
                // to index 1.
                int correctAnswerIndex = Question.CorrectAnswer - 1;
                if(Question.UserAnswer == Question.CorrectAnswer)
                {
                    Answers[correctAnswerIndex].AnswerCorrectImage = "check_green";
                }
                else
                {
                    // A null UserAnswer means the question was not answered, so no answer gets an
                    // image.
                    if (Question.UserAnswer != null)
                        Answers[Question.UserAnswer.Value - 1].AnswerCorrectImage = "cross_red";
                }

                // The correct answer text is green whether the user was right, wrong or gave no
                // answer.
                Answers[correctAnswerIndex].ResultTextColor = Color.Green;
            }
            catch (System.Exception ex)
            {
                // An answer number outside the list's range throws inside the try and ends up
                // here, and only the exception message is logged.
                Services.Logger.Error("Unable to create popup with quiz answers. " + ex.Message, null);
            }
        }

        #endregion
    }
}
