/*
 * Runs a per-second exam countdown on top of the question-navigation view model. Start fills
 * SecondsLeft from the exam's duration, or from TestSecondsValue when that is set, then formats
 * the label and starts a Device timer. Each tick decrements SecondsLeft and refreshes the label.
 * At zero, the tick shows a time-over message and ends the timer. The remaining time lives on the
 * Exam object, so replacing Exam also replaces the countdown.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MvvmHelpers;
using MilaDor.Models;
using MilaDor.DAL;
using MilaDor.APIClient;

namespace MilaDor.Views
{
    public class ExamQuestionsPageViewModel : QuestionsPageViewModel
    {
        ExamModel _exam = new ExamModel();

        public ExamModel Exam
        {
            get { return _exam; }
            set
            {
                if (Equals(_exam, value)) return;
                _exam = value;
                // SecondsLeft and IsTimeIsOver both read through the exam, so a new exam changes
                // both.
                this.OnPropertyChanged("SecondsLeft");
                this.OnPropertyChanged("IsTimeIsOver");
                this.OnPropertyChanged("Exam");
            }
        }

        public int SecondsLeft
        {
            get { return Exam.SecondsLeft; }
            set
            {
                // IsTimeIsOver is derived from this value, so both notifications are raised on
                // every change.
                if (SecondsLeft == value) return;
                Exam.SecondsLeft = value;
                this.OnPropertyChanged("IsTimeIsOver");
                this.OnPropertyChanged("SecondsLeft");

            }
        }


        string _timeLeftLabel;

        public string TimeLeftLabel
        {
            get => _timeLeftLabel;
            set
            {
                if (string.Equals(_timeLeftLabel, value, StringComparison.Ordinal)) return;
                _timeLeftLabel = value;
                OnPropertyChanged("TimeLeftLabel");
            }
        }

        bool _isTimerActive = false;

        bool IsTimerActive
        {
            get => _isTimerActive;
            set
            {
                if (_isTimerActive == value) return;
                _isTimerActive = value;
                OnPropertyChanged("IsTimerActive");
            }
        }

        public bool IsTimeIsOver
        {
            get { return SecondsLeft <= 0; }
        }

        int? _testSecondsValue;

        public int? TestSecondsValue
        {
            get => _testSecondsValue;
            set
            {
                if (Nullable.Equals(_testSecondsValue, value)) return;
                _testSecondsValue = value;
                OnPropertyChanged("TestSecondsValue");
            }
        }

        int _timerRun;

        public void StartTimer()
        {
            IsTimerActive = true;

            // Each call bumps the run counter. A timer started earlier sees a mismatched run,
            // returns false before reaching the handler and stops, so only the newest timer
            // decrements the count.
            var run = ++_timerRun;
            Device.StartTimer(TimeSpan.FromSeconds(1), () => run == _timerRun && TimerTickHandler());
        }

        public void ResumeTimer(int secondsLeft)
        {
            // The given value is kept rather than recomputed from the exam duration, so a
            // countdown continues where it left off.
            SecondsLeft = secondsLeft;

            UpdateTimerLabel();

            StartTimer();
        }

        public void StopTimer()
        {
            IsTimerActive = false;
        }



        /// <summary>
        /// Runs once a second on the Device timer. Returning false ends that timer for good; a
        /// later StartTimer makes a new timer, and the one it replaces ends at its next tick.
        /// </summary>
        private bool TimerTickHandler()
        {
            // StopTimer only clears this flag, so the running timer ends at its next tick.
            if (!IsTimerActive) return false;

            // Returning false here ends this timer, so the message appears once per timer.
            if (SecondsLeft <= 0)
            {
                Device.BeginInvokeOnMainThread(() => { App.Error("Exam time is over. Click 'Next' button to proceed to results page.", "Oops!"); });
                return false;
            }

            SecondsLeft -= 1;

            UpdateTimerLabel();



            return true;
        }

        internal void UpdateTimerLabel()
        {
            TimeSpan t = TimeSpan.FromSeconds(SecondsLeft);
            // Minutes are not wrapped into hours: 125 seconds gives "02:05" and 3725 gives
            // "62:05".
            string time = string.Format("{0:00}:{1:00}", Math.Truncate(t.TotalMinutes), t.Seconds);
            Device.BeginInvokeOnMainThread(() => { TimeLeftLabel = time; });
        }

        public override void Start()
        {
            // For example, a 30-minute exam starts at 1800 seconds.
            SecondsLeft = Exam.ExamDurationMinutes * 60;
            if (TestSecondsValue != null)
                SecondsLeft = TestSecondsValue.Value;

            UpdateTimerLabel();
            StartTimer();
            base.Start();
        }


        public override bool Next()
        {
            return base.Next();
        }

        public override bool Previous()
        {
            return base.Previous();
        }

    }
}
