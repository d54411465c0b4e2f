/*
 * Holds a category test as a bindable model, along with result, answer-row and question types.
 * Each TestModel setter returns early when the new value equals the old one, and otherwise raises
 * change notifications. TotalQuestions and CorrectAnswers are computed from Questions on every
 * read, but they are only re-announced when the whole list is replaced.
 */
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace MilaDor.Models
{
    public class TestModel : ViewModels.ViewModelBase
    {
        public Category Category
        {
            get { return _category; }
            set { if (Equals(_category, value)) return; _category = value; OnPropertyChanged(); }
        }
        private Category _category = new();

        public List<TestQuestion> Questions
        {
            get { return _questions; }
            // List equality here is by reference. Assigning a new list notifies even when it holds
            // the same items, while editing answers inside the current list raises nothing.
            set { if (Equals(_questions, value)) return; _questions = value; OnPropertyChanged(nameof(TotalQuestions)); OnPropertyChanged(nameof(CorrectAnswers)); OnPropertyChanged(nameof(Questions)); }
        }
        private List<TestQuestion> _questions = new();

        public int TotalQuestions => Questions.Count;
        public int CorrectAnswers => Questions.Where(q => q.UserAnswer == q.CorrectAnswer).Count();

        public List<TestResult> Results
        {
            get { return _results; }
            set { if (Equals(_results, value)) return; _results = value; OnPropertyChanged(); }
        }
        private List<TestResult> _results = new();
        public System.DateTime? LastPassDate
        {
            get { return _lastPassDate; }
            set { if (Equals(_lastPassDate, value)) return; _lastPassDate = value; OnPropertyChanged(); }
        }
        private System.DateTime? _lastPassDate;

    }


    public class TestResult
    {
        /// <summary>
        /// Stored as a fraction, so 0.75 means 75 percent.
        /// </summary>
        public const decimal PassPercent = .75M;

        public int QuizCorrectAnswers { get; set; }

        public TestModel Test { get; set; } = new TestModel();

        public DAL.MainRepository.DbUserProfile User { get; set; } = new DAL.MainRepository.DbUserProfile();
    }

    public class AnswerResult
    {
        public bool IsCorrect { get; set; }
        public string QuestionNumberText { get; set; } = "";
        /// <summary>
        /// The strings convert implicitly to ImageSource and are resolved as image names.
        /// </summary>
        public ImageSource PassedIcon => IsCorrect ? "check_green" : "cross_red";
        /// <summary>
        /// A null Question makes the comparison false rather than throwing.
        /// </summary>
        public bool IsFirstQuestion => Question?.Number == 1;
        public TestQuestion Question { get; set; }
    }

    public class TestQuestion
    {
        public int Id { get; set; }
        public int Number { get; set; }
        public string? FullNumber { get; set; }
        public string? DocumentationTitle { get; set; }
        public string? ArticleUrl { get; set; }
        public virtual string? Title { get; set; }
        public virtual string? SubTitle { get; set; }
        public string Question { get; set; }
        public int CorrectAnswer { get; set; }
        /// <summary>
        /// Null until answered; equality with CorrectAnswer decides correctness in the counts
        /// above.
        /// </summary>
        public int? UserAnswer { get; set; }
        public int? CheckedAnswer { get; set; }
        public List<string>? Answers { get; set; } = new List<string>();
        public string? Explanation { get; set; }
    }
}
