/*
 * Drives a quiz page by holding a test, stepping through its questions one at a time, and exposing
 * bindable state for the current question, its answer rows, progress and button visibility. Start,
 * Next and Previous set the 1-based CurrentQuestionNumber and pick CurrentQuestion from
 * Test.Questions. UpdateProperties then rebuilds the answer rows and restores any earlier
 * selection or checked answer. OnAnswerSelected writes the chosen number onto the question itself,
 * so the choice survives moving back and forth. The nested answer class derives its colors and
 * images from its selection and correct-answer flags, and measures its own label height.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MilaDor.Models;
using MilaDor.Services;
using MilaDor.ViewModels;
using Xamarin.Forms;

namespace MilaDor.Views
{
	public class QuestionsPageViewModel : ViewModelBase
	{
		#region Public Properties

		#region Base Properies

		/// <summary>
		/// CategoryTitle is read from Category, so it is re-announced whenever the category
		/// changes.
		/// </summary>
		public Category Category
		{
			get => _category;
			set
			{
				if (Equals(_category, value)) return;
				_category = value;
				OnPropertyChanged("CategoryTitle");
				
				OnPropertyChanged();
			}
		}

		/// <summary>
		/// Replacing the test does not reset the position; the progress texts are re-raised because
		/// they divide by the new TotalQuestions.
		/// </summary>
		public TestModel Test
		{
			get => _test;
			set
			{
				if (Equals(_test, value)) return;
				_test = value;
				OnPropertyChanged("Progress");
				OnPropertyChanged("PercentsCompletedText");
				OnPropertyChanged("QuestionNumberText");
				OnPropertyChanged("IsLastQuestion");
				
				OnPropertyChanged();
			}
		}

		/// <summary>
		/// The setter only raises notifications for the derived texts; the answer rows are rebuilt
		/// separately by UpdateProperties.
		/// </summary>
		public TestQuestion CurrentQuestion
		{
			get => _currentQuestion;
			set
			{
				if (Equals(_currentQuestion, value)) return;
				_currentQuestion = value;
				OnPropertyChanged("HasUserAnswer");
				OnPropertyChanged("NextButtonOpacity");
				OnPropertyChanged("Question");
				OnPropertyChanged("DocumentationTitle");
				OnPropertyChanged("ArticleUrl");
				OnPropertyChanged("ExamSectionTitle");
				OnPropertyChanged("ExamCategoryTitle");
				
				OnPropertyChanged();
			}
		}

		/// <summary>
		/// 1-based position, so the question shown is Test.Questions[CurrentQuestionNumber - 1].
		/// </summary>
		public int CurrentQuestionNumber
		{
			get => _currentQuestionNumber;
			set
			{
				if (_currentQuestionNumber == value) return;
				_currentQuestionNumber = value;
				OnPropertyChanged("Progress");
				OnPropertyChanged("PercentsCompletedText");
				OnPropertyChanged("HasPreviousAnswer");
				OnPropertyChanged("QuestionNumberText");
				OnPropertyChanged("IsLastQuestion");
				
				OnPropertyChanged();
			}
		}

		public List<QuizAnswer> CurrentQuestionAnswers
		{
			get => _currentQuestionAnswers;
			set
			{
				if (Equals(_currentQuestionAnswers, value)) return;
				_currentQuestionAnswers = value;
				
				OnPropertyChanged();
			}
		}

		#endregion

		#region Additional Properties

		/// <summary>
		/// The float cast avoids integer division; for example, question 3 of 10 gives 0.3 instead
		/// of 0.
		/// </summary>
		public float Progress => (float)CurrentQuestionNumber / Test.TotalQuestions;

		/// <summary>
		/// The percentage is truncated, not rounded; for example, 2 of 3 gives 66.66, shown as "66%
		/// completed".
		/// </summary>
		public string PercentsCompletedText => $"{(int) (Progress * 100)}% completed";

		public bool HasUserAnswer => CurrentQuestion?.UserAnswer != null;

		/// <summary>
		/// The Next button is drawn half transparent until the current question has a recorded
		/// answer.
		/// </summary>
		public double NextButtonOpacity => HasUserAnswer ? 1f : 0.5;

		public bool HasPreviousAnswer => CurrentQuestionNumber > 1;

		public string QuestionNumberText => $"{CurrentQuestionNumber} / {Test.TotalQuestions}";

		public bool IsLastQuestion => CurrentQuestionNumber == Test.TotalQuestions;

		/// <summary>
		/// Unlike its neighbours, this reads CurrentQuestion without a null check, so it needs a
		/// question to be set; a null question text becomes an empty string.
		/// </summary>
		public string Question => CurrentQuestion.Question ?? "";

		public string DocumentationTitle => CurrentQuestion?.DocumentationTitle;

		public string ArticleUrl => CurrentQuestion?.ArticleUrl;

		public string CategoryTitle => Category?.Title;

		public string ReadReferenceText => App.IsAWS ? "Read reference documentation" : "Read documentation to find the answer";

		public string ExamSectionTitle => CurrentQuestion?.Title;

		public string ExamCategoryTitle => CurrentQuestion?.SubTitle;

		/// <summary>
		/// Check mode. Next and Previous use it to decide whether the check-answer button shows,
		/// and IsShowTime is its inverse, which is why that property is raised here too.
		/// </summary>
		public bool IsCheckCorrectAnswer
		{
			get => _isCheckCorrectAnswer;
			set
			{
				if (_isCheckCorrectAnswer == value) return;
				_isCheckCorrectAnswer = value;
				OnPropertyChanged("IsShowTime");
				
				OnPropertyChanged();
			}
		}

		public ImageSource NextButtonImage
		{
			get => _nextButtonImage;
			set
			{
				if (Equals(_nextButtonImage, value)) return;
				_nextButtonImage = value;
				
				OnPropertyChanged();
			}
		}

		public ImageSource PrevButtonImage
		{
			get => _prevButtonImage;
			set
			{
				if (Equals(_prevButtonImage, value)) return;
				_prevButtonImage = value;
				
				OnPropertyChanged();
			}
		}

		/// <summary>
		/// IsShowNextButton is the inverse of this flag, so both are announced together.
		/// </summary>
		public bool IsShowCheckAnswerButton
		{
			get => _isShowCheckAnswerButton;
			set
			{
				if (_isShowCheckAnswerButton == value) return;
				_isShowCheckAnswerButton = value;
				OnPropertyChanged("IsShowNextButton");
				
				OnPropertyChanged();
			}
		}

		public bool IsShowNextButton => !IsShowCheckAnswerButton;

		public bool IsShowTime => !IsCheckCorrectAnswer;

		public Color HeaderBackground
		{
			get => _headerBackground;
			set
			{
				if (_headerBackground == value) return;
				_headerBackground = value;
				
				OnPropertyChanged();
			}
		}

		public Color ProgressBarColor
		{
			get => _progressBarColor;
			set
			{
				if (_progressBarColor == value) return;
				_progressBarColor = value;
				
				OnPropertyChanged();
			}
		}

		public Color ProgressBarBack
		{
			get => _progressBarBack;
			set
			{
				if (_progressBarBack == value) return;
				_progressBarBack = value;
				
				OnPropertyChanged();
			}
		}

		public Color MainColor
		{
			get => _mainColor;
			set
			{
				if (_mainColor == value) return;
				_mainColor = value;
				
				OnPropertyChanged();
			}
		}

		#endregion

		#endregion

		#region Private Properties

		/// <summary>
		/// These start-up objects give the getters that read Test and CurrentQuestion without a
		/// null check something to read before Start assigns real data.
		/// </summary>
		private Category _category = new Category();
		private TestModel _test= new TestModel();
		private TestQuestion _currentQuestion= new TestQuestion();
		private int _currentQuestionNumber;
		private List<QuizAnswer> _currentQuestionAnswers = new List<QuizAnswer>();
		private bool _isCheckCorrectAnswer;
		private ImageSource _nextButtonImage = (FileImageSource) "quiz_next_question";
		private ImageSource _prevButtonImage = (FileImageSource) "page_prev";
		private bool _isShowCheckAnswerButton;
		private Color _headerBackground;
		private Color _progressBarColor;
		private Color _progressBarBack;
		private Color _mainColor;

		#endregion

		#region Private Methods

		/// <summary>
		/// Raises notifications for the derived values, then turns the question's answer strings
		/// into numbered rows with a shared height, and finally restores the user's choice and any
		/// checked answer.
		/// </summary>
		private void UpdateProperties()
		{
			OnPropertyChanged("Progress");
			OnPropertyChanged("PercentsCompletedText");
			OnPropertyChanged("HasUserAnswer");
			OnPropertyChanged("HasPreviousAnswer");
			OnPropertyChanged("NextButtonOpacity");
			OnPropertyChanged("CategoryTitle");
			OnPropertyChanged("ExamSectionTitle");
			OnPropertyChanged("Question");
			OnPropertyChanged("IsShowNextButton");
			
			// The closure increments answerNumber, and ToList runs it exactly once, so the rows
			// are numbered 1..n in source order.
			var answerNumber = 0;
			var answers = CurrentQuestion.Answers.Select(a => new QuizAnswer
			{
				Answer = a,
				Number = ++answerNumber
			}).ToList();

			// When a question has no answers, the method returns here, so the previous rows stay
			// in CurrentQuestionAnswers and no selection is restored.
			if (!answers.Any()) return;

			// Every row gets the tallest measured height, with a floor of 55. For example,
			// measurements of 40 and 80 make both rows 80; measurements of 40 and 50 make both
			// rows 55.
			var maxHeight = answers.Max(a => a.CalculateAnswerLabelHeight());
			maxHeight = Math.Max(maxHeight, 55);
			answers.ForEach(a => { a.AnswerLabelHeight = maxHeight; });
				
			CurrentQuestionAnswers = answers;

			// UserAnswer holds the 1-based row Number stored by OnAnswerSelected, hence the -1 to
			// get the list index.
			if (CurrentQuestion.UserAnswer != null)
				CurrentQuestionAnswers[CurrentQuestion.UserAnswer.Value - 1].IsSelected = true;
			
			if(CurrentQuestion.CheckedAnswer != null)
				UpdateCheckedAnswerBlock();
		}
		
		/// <summary>
		/// CheckedAnswer is a 1-based row number and must be set and in range. That row is marked
		/// as correct, and it shows a tip whose wording depends on whether the question has an
		/// explanation.
		/// </summary>
		[HandleExceptions]
		public void UpdateCheckedAnswerBlock()
		{
			var checkAnswer = CurrentQuestionAnswers[CurrentQuestion.CheckedAnswer.Value - 1];
			checkAnswer.IsShowCorrectAnswer = true;
			var isShowExplanation = !string.IsNullOrEmpty(CurrentQuestion.Explanation);
			checkAnswer.TipText = isShowExplanation ? "Tap for explanation" : "Tap to learn more";
			checkAnswer.IsTipVisible = true;
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// Starts from the first question, so Test.Questions must have at least one entry.
		/// </summary>
		public virtual void Start()
		{
			CurrentQuestionNumber = 1;
			CurrentQuestion = Test.Questions[0];
			UpdateProperties();
		}

		/// <summary>
		/// Returns false without moving when already on the last question. In check mode, the check
		/// button is shown only if this question has not been checked yet.
		/// </summary>
		public virtual bool Next()
		{
			if (CurrentQuestionNumber == Test.TotalQuestions) return false;

			CurrentQuestionNumber++;
			CurrentQuestion = Test.Questions[CurrentQuestionNumber - 1];

			if (IsCheckCorrectAnswer)
			{
				IsShowCheckAnswerButton = CurrentQuestion.CheckedAnswer == null;
			}

			UpdateProperties();

			return true;
		}
		
		/// <summary>
		/// Returns false on the first question. In check mode, going back always hides the check
		/// button, whether or not the earlier question was checked.
		/// </summary>
		public virtual bool Previous()
		{
			if (CurrentQuestionNumber <= 1) return false;

			CurrentQuestionNumber--;
			CurrentQuestion = Test.Questions[CurrentQuestionNumber - 1];

			if (IsCheckCorrectAnswer)
			{
				IsShowCheckAnswerButton = false;
			}
			
			UpdateProperties();

			return true;
		}

		/// <summary>
		/// Clears every row before selecting the given one, so at most one row is selected. The
		/// row's Number is stored on the question for UpdateProperties to restore later.
		/// </summary>
		public void OnAnswerSelected(QuizAnswer answer)
		{
			foreach (var a in CurrentQuestionAnswers)
				a.IsSelected = false;

			answer.IsSelected = true;
			CurrentQuestion.UserAnswer = answer.Number;
			OnPropertyChanged("HasUserAnswer");
			OnPropertyChanged("HasPreviousAnswer");
			OnPropertyChanged("NextButtonOpacity");
		}

		#endregion

		#region Nested Classes

		/// <summary>
		/// A single answer row. Its colors and circle image are computed from IsSelected and
		/// IsShowCorrectAnswer, so those setters raise the visual properties.
		/// </summary>
		public class QuizAnswer : ViewModelBase
		{
			#region Public Properties

			public string Answer
			{
				get => _answer;
				set
				{
					if (string.Equals(_answer, value, StringComparison.Ordinal)) return;
					_answer = value;
					OnPropertyChanged("AnswerFullText");
					
					OnPropertyChanged();
				}
			}

			/// <summary>
			/// Number is turned into a lowercase letter: 1 plus 96 gives 97, which is 'a', so row 1
			/// reads "a) text" and row 2 reads "b) text".
			/// </summary>
			public string AnswerFullText => $"{(char)(Number -1 + 97)}) {Answer}";

			public bool IsSelected
			{
				get => _isSelected;
				set
				{
					if (_isSelected == value) return;
					SetProperty(ref _isSelected, value);
					OnPropertyChanged("AnswerBackground");
					OnPropertyChanged("AnswerCircleImage");
					OnPropertyChanged("AnswerTextColor");
				}
			}

			public int Number
			{
				get => _number;
				set
				{
					if (_number == value) return;
					_number = value;
					OnPropertyChanged("AnswerFullText");
					OnPropertyChanged("IsFirstAnswer");
					
					OnPropertyChanged();
				}
			}

			public bool IsShowCorrectAnswer
			{
				get => _isShowCorrectAnswer;
				set
				{
					if (_isShowCorrectAnswer == value) return;
					_isShowCorrectAnswer = value;
					OnPropertyChanged("AnswerBackground");
					OnPropertyChanged("AnswerCircleImage");
					OnPropertyChanged("AnswerTextColor");
					
					OnPropertyChanged();
				}
			}

			public string TipText
			{
				get => _tipText;
				set
				{
					if (string.Equals(_tipText, value, StringComparison.Ordinal)) return;
					_tipText = value;
					OnPropertyChanged();
				}
			}

			public bool IsTipVisible
			{
				get => _isTipVisible;
				set
				{
					if (_isTipVisible == value) return;
					_isTipVisible = value;
					
					OnPropertyChanged();
				}
			}

			/// <summary>
			/// The correct-answer state takes priority over selection, so a checked row stays green
			/// even while it is selected.
			/// </summary>
			public Color AnswerBackground =>
				IsShowCorrectAnswer ? Color.Green : IsSelected ? Theme.QuestionPageAnswerBack : Color.White;

			public ImageSource AnswerCircleImage => IsShowCorrectAnswer
				? (FileImageSource) "passed"
				: IsSelected
					? (FileImageSource) "circle_check"
					: (FileImageSource) "circle";

			public Color AnswerTextColor => IsShowCorrectAnswer
				? Color.Green
				: IsSelected
					? Theme.QuestionPageAnswerBack
					: Color.Black;

			public Color ResultTextColor
			{
				get => _resultTextColor;
				set
				{
					if (_resultTextColor == value) return;
					_resultTextColor = value;
					OnPropertyChanged();
				}
			}

			public ImageSource AnswerCorrectImage
			{
				get => _answerCorrectImage;
				set
				{
					if (Equals(_answerCorrectImage, value)) return;
					_answerCorrectImage = value;
					
					OnPropertyChanged();
				}
			}

			public bool IsFirstAnswer => Number == 1;
			
			public double AnswerLabelHeight
			{
				get => _answerLabelHeight;
				set
				{
					if (_answerLabelHeight == value) return;
					_answerLabelHeight = value;
					
					OnPropertyChanged();
				}
			}

			#endregion
			
			#region Private Properties

			private string _answer;
			private bool _isSelected;
			private int _number;
			private bool _isShowCorrectAnswer;
			private string _tipText;
			private bool _isTipVisible;
			private Color _resultTextColor = Color.FromHex("#6B7587");
			private ImageSource _answerCorrectImage;
			private double _answerLabelHeight;

			#endregion

			/// <summary>
			/// A blank answer, or any exception while measuring, gives 120. Otherwise, the "a)
			/// text" label is measured at the default label font size within the screen width minus
			/// padding, and 20 is added.
			/// </summary>
			public double CalculateAnswerLabelHeight()
			{
				var minHeight = 120;

				try
				{
					if (string.IsNullOrWhiteSpace(Answer)) return minHeight;

					const NamedSize size = NamedSize.Default;
					var fontSize = Device.GetNamedSize(size, typeof(Label));
					// 90 points of horizontal space are reserved. For example, a screen width of
					// 375 leaves 285 points for the text.
					const double paddings = 30 + 60;
					var allowedWidth = Sizing.WidthInPoints - paddings;
					var measureResult = DependencyService.Get<ITextMeter>().MeasureTextSize(AnswerFullText, allowedWidth,
						fontSize);
					return measureResult + 20;
				}
				catch
				{
					return minHeight;
				}
			}
		}

		#endregion
	}
}
