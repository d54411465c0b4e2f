/*
 * Holds the state for an exams tab: a bindable list of attempt results plus name, colour, question
 * count and an empty-list flag, each raising a change notification only when the value differs.
 * ExamResult derives its status text and colour from IsFinished, IsPassed and IsDemo.
 * FillDummyResults rebuilds the list in place with three sample attempts, reading the badge image
 * from StartExamPage.ViewModel and the exam from StorageUsers.ActiveExam, so both must be set
 * before it runs.
 */
namespace MilaDor.Views
{
	using System.Collections.ObjectModel;
	using MilaDor.Models;
	using MilaDor.Services;
	using MilaDor.ViewModels;
	using Xamarin.Forms;

	public class ExamsMainTabViewModel : ViewModelBase
	{
		public class ExamResult
		{
			public string AttemptStr { get; set; }

			public string DateStr { get; set; }

			public bool IsPassed { get; set; }

			public bool IsNotPassed => !IsPassed;

			public bool IsFinished { get; set; }

			public bool IsPaused => !IsFinished;

			public bool IsDemo { get; set; }

			/// <summary>
			/// Finished attempts report pass or fail; unfinished ones read as resumable unless
			/// IsDemo is set, in which case they invite a start.
			/// </summary>
			public string StateStr
			{
				get
				{
					if (IsFinished)
					{
						if (!IsPassed)
						{
							return "Not Passed";
						}
						else
						{
							return "Passed";
						}
					}
					
					if (!IsDemo)
						return "Paused. Tap to resume";
					else
						return "Tap to start";
				}
			}

			/// <summary>
			/// Same branch order as StateStr, but paused and demo attempts share one colour.
			/// </summary>
			public Color StateColor
			{
				get
				{
					if (IsFinished)
					{
						if (!IsPassed)
						{
							return Color.Gray;
						}
						else
						{
							return Color.FromHex("#5DBBF9");
						}
					}
					return Color.FromHex("#fdb35a");
				}
			}

			public ImageSource ExamIcon { get; set; }

			public ExamModel Exam { get; set; }

			public int ExamAttemptId { get; internal set; }
		}

		private ObservableCollection<ExamResult> _examResults = new ObservableCollection<ExamResult>();

		public ObservableCollection<ExamResult> ExamResults
		{
			get => _examResults;
			set
			{
				// For a collection this compares references, so assigning the same instance raises
				// nothing, while a new collection with identical items still notifies.
				if (Equals(_examResults, value))
				{
					return;
				}

				_examResults = value;
				OnPropertyChanged(nameof(ExamResults));
			}
		}

		private bool _isNoExams;

		public bool IsNoExams
		{
			get => _isNoExams;
			set
			{
				if (_isNoExams == value)
				{
					return;
				}

				_isNoExams = value;
				OnPropertyChanged(nameof(IsNoExams));
			}
		}

		private string _examName;

		public string ExamName
		{
			get => _examName;
			set
			{
				if (string.Equals(_examName, value))
				{
					return;
				}

				_examName = value;
				OnPropertyChanged(nameof(ExamName));
			}
		}

		private Color _color;

		public Color Color
		{
			get => _color;
			set
			{
				if (_color == value)
				{
					return;
				}

				_color = value;
				OnPropertyChanged(nameof(Color));
			}
		}

		public string ProviderName => App.IsAWS ? "Amazon" : "Microsoft";

		private string _totalExamQuestions;

		public string TotalExamQuestions
		{
			get => _totalExamQuestions;
			set
			{
				if (string.Equals(_totalExamQuestions, value))
				{
					return;
				}

				_totalExamQuestions = value;
				OnPropertyChanged(nameof(TotalExamQuestions));
			}
		}

		public void FillDummyResults()
		{
			var badgeImage = StartExamPage.ViewModel.BadgeImage;


			// Clearing and refilling keeps the same collection instance, so bound views see item
			// changes without a property change.
			ExamResults.Clear();

			for(var i = 1; i <= 3; ++i)
            {
				ExamResult result = new ExamResult
                {
					AttemptStr = string.Format("Exam attempt #{0}", i),
					DateStr = string.Format("Taken at 2022-0{0}-24", i),
					IsPassed = true,
					IsFinished = true,
					ExamIcon = badgeImage,
					Exam = ExamModel.Create(StorageUsers.ActiveExam)
				};

				// Attempt 1 stays passed and finished, attempt 2 becomes finished but not passed.
				if (i == 2)
					result.IsPassed = false;

				// Attempt 3 ends neither finished nor passed, so with IsDemo false it shows as
				// paused.
				if (i == 3)
					result.IsFinished = result.IsPassed = false;

				// Each sample gets questions generated for its own exam model.
				QuestionsBank.GenerateExamQuestions(result.Exam);

				ExamResults.Add(result);
			}
		}
    }
}
