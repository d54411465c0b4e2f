/*
 * Turns a quiz result, stored as a correct-answer count and a question total, into the pass flag,
 * result text, image name, percentage and counts that a view binds to. The CorrectAnswers and
 * TotalQuestions setters store the value and raise change notifications for each derived property
 * that reads it. The string setters store nothing: they only raise a notification when given text
 * differs from the computed text. IsTestPassed is stored separately and is not linked to IsPassed.
 */
using System;
using MilaDor.ViewModels;

namespace MilaDor.Views
{
	class PopupQuizEndViewModel : ViewModelBase
	{
		int correctAnswers;
		int totalQuestions;
		string date;
		bool isTestPassed;


		public int CorrectAnswers
		{
			get => correctAnswers;
			set
			{
				if(correctAnswers == value)
				{
					return;
				}

				correctAnswers = value;
				OnPropertyChanged(nameof(IsPassed));
				OnPropertyChanged(nameof(IsNotPassed));
				OnPropertyChanged(nameof(ResultString));
				OnPropertyChanged(nameof(Image));
				OnPropertyChanged(nameof(PercentsCompleted));
				OnPropertyChanged(nameof(CorrectString));
				OnPropertyChanged(nameof(IncorrectString));
				OnPropertyChanged(nameof(CorrectAnswers));
			}
		}

		public int TotalQuestions
		{
			get => totalQuestions;
			set
			{
				if(totalQuestions == value)
				{
					return;
				}

				totalQuestions = value;
				// CorrectString is not raised here because its text reads only CorrectAnswers.
				OnPropertyChanged(nameof(IsPassed));
				OnPropertyChanged(nameof(IsNotPassed));
				OnPropertyChanged(nameof(ResultString));
				OnPropertyChanged(nameof(Image));
				OnPropertyChanged(nameof(PercentsCompleted));
				OnPropertyChanged(nameof(IncorrectString));
				OnPropertyChanged(nameof(TotalQuestions));
			}
		}

		/// <summary>
		/// The pass threshold is TotalQuestions times PassPercent, rounded with Math.Round's
		/// default to-even midpoint rule; for example, a product of 2.5 rounds to 2, so 2 correct
		/// answers pass.
		/// </summary>
		public bool IsPassed => CorrectAnswers >= Math.Round(TotalQuestions * Models.TestResult.PassPercent);
		public bool IsNotPassed => !IsPassed;

		public string Date
		{
			get => date;
			set
			{
				if(date == value)
				{
					return;
				}

				date = value;
				OnPropertyChanged(nameof(Date));
			}
		}

		public string ResultString
		{
			get => IsPassed ? "Test Passed" : "Test Failed";
			set
			{
				if(ResultString == value)
				{
					return;
				}

				OnPropertyChanged(nameof(ResultString));
			}
		}

		public string PercentsCompleted
		{
			// The cast to int truncates, so 7 of 9 gives 77.77 and the text "(77%)"; with
			// TotalQuestions at 0 the double division raises no exception.
			get => $"({(int)(((double)CorrectAnswers / TotalQuestions) * 100)}%)";
			set
			{
				if(PercentsCompleted == value)
				{
					return;
				}

				OnPropertyChanged(nameof(PercentsCompleted));
			}
		}

		public string Image => IsPassed ? "quiz_passed" : "quiz_failed";

		public string CorrectString
		{
			get => $"{CorrectAnswers} Correct";
			set
			{
				if(CorrectString == value)
				{
					return;
				}

				OnPropertyChanged(nameof(CorrectString));
			}
		}

		public string IncorrectString
		{
			// For example, 10 questions with 7 correct gives "3 Incorrect".
			get => $"{(TotalQuestions - CorrectAnswers)} Incorrect";
			set
			{
				if(IncorrectString == value)
				{
					return;
				}

				OnPropertyChanged(nameof(IncorrectString));
			}
		}

		public bool IsTestPassed
        {
			get => isTestPassed; set
			{
				if(isTestPassed == value)
				{
					return;
				}

				isTestPassed = value;
				OnPropertyChanged(nameof(IsTestPassed));
            }
		}

		/// <summary>
		/// Raises notifications for the derived properties only; Date, IsTestPassed, CorrectAnswers
		/// and TotalQuestions are not included.
		/// </summary>
		public void RaiseOnPropertyChanged()
		{
			OnPropertyChanged(nameof(IsPassed));
			OnPropertyChanged(nameof(IsNotPassed));
			OnPropertyChanged(nameof(ResultString));
			OnPropertyChanged(nameof(PercentsCompleted));
			OnPropertyChanged(nameof(Image));
			OnPropertyChanged(nameof(CorrectString));
			OnPropertyChanged(nameof(IncorrectString));
		}
	}
}
