/*
 * Builds the display values for a progress screen: passed quizzes per section and overall, watched
 * videos and done practice labs from LearnStorage, and exam counts from QuestionsBank. Each
 * bindable property keeps its value in a backing field and raises a change notification only when
 * the new value differs, so recalculating with unchanged data triggers no view updates. The three
 * internal entry points each forward to a private implementation and can run independently in any
 * order, since none reads values another one writes. Results appear as "x of y" strings, 0-to-1
 * doubles for progress bars and truncated whole-number percent strings.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.CompilerServices;
using MilaDor.Models;
using MilaDor.Services;
using MilaDor.ViewModels;
using Xamarin.Forms;

namespace MilaDor.Views {
    public class ProgressViewModel: ViewModelBase {
        /// <summary>
        /// Lists are compared by reference, so only assigning a different list instance notifies
        /// the view; changing rows inside the current list does not, which is why
        /// CalculateQuizzesPassed builds a new list on every run.
        /// </summary>
        public List<ProgressLabels> QuizzesProgress {
            get => _quizzesProgress;
            set {
                if( Equals( _quizzesProgress, value ) ) return;
                _quizzesProgress = value;
                OnPropertyChanged();
            }
        }

        public string TotalQuizzesPassed {
            get => _totalQuizzesPassed;
            set {
                if( string.Equals(_totalQuizzesPassed, value, StringComparison.Ordinal) ) return;
                _totalQuizzesPassed = value;
                OnPropertyChanged();
            }
        }

        public string TotalQuizzesPassedPercent {
            get => _totalQuizzesPassedPercent;
            set {
                if( string.Equals(_totalQuizzesPassedPercent, value, StringComparison.Ordinal) ) return;
                _totalQuizzesPassedPercent = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Fraction from 0 to 1 for a progress bar; an exact double comparison decides whether a
        /// notification is raised.
        /// </summary>
        public double TotalQuizzesPassedProgress {
            get => _totalQuizzesPassedProgress;
            set {
                if( _totalQuizzesPassedProgress == value ) return;
                _totalQuizzesPassedProgress = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The collection reports its own adds and removals; this setter notifies only when a
        /// different collection instance is assigned.
        /// </summary>
        public ObservableCollection<ProgressLabels> SectionsProgressDocs {
            get => _sectionsProgressDocs;
            set {
                if( Equals( _sectionsProgressDocs, value ) ) return;
                _sectionsProgressDocs = value;
                OnPropertyChanged();
            }
        }

        public string OverallProgressDocs {
            get => _overallProgressDocs;
            set {
                if( string.Equals(_overallProgressDocs, value, StringComparison.Ordinal) ) return;
                _overallProgressDocs = value;
                OnPropertyChanged();
            }
        }

        public string PrepareLabel {
            get => _prepareLabel;
            set {
                if( string.Equals(_prepareLabel, value, StringComparison.Ordinal) ) return;
                _prepareLabel = value;
                OnPropertyChanged();
            }
        }

        public Color MainColor {
            get => _mainColor;
            set {
                if( Equals( _mainColor, value ) ) return;
                _mainColor = value;
                OnPropertyChanged();
            }
        }

        public bool IsShowGetPremium {
            get => _isShowGetPremium;
            set {
                if( _isShowGetPremium == value ) return;
                _isShowGetPremium = value;
                OnPropertyChanged();
            }
        }

        public string VideosWatched {
            get => _videosWatched;
            set {
                if( string.Equals(_videosWatched, value, StringComparison.Ordinal) ) return;
                _videosWatched = value;
                OnPropertyChanged();
            }
        }

        public string VideosWatchedPercent {
            get => _videosWatchedPercent;
            set {
                if( string.Equals(_videosWatchedPercent, value, StringComparison.Ordinal) ) return;
                _videosWatchedPercent = value;
                OnPropertyChanged();
            }
        }

        public double VideosWatchedProgress {
            get => _videosWatchedProgress;
            set {
                if( _videosWatchedProgress == value ) return;
                _videosWatchedProgress = value;
                OnPropertyChanged();
            }
        }

        public string PracticeLabsDone {
            get => _practiceLabsDone;
            set {
                if( string.Equals(_practiceLabsDone, value, StringComparison.Ordinal) ) return;
                _practiceLabsDone = value;
                OnPropertyChanged();
            }
        }

        public string PracticeLabsDonePercent {
            get => _practiceLabsDonePercent;
            set {
                if( string.Equals(_practiceLabsDonePercent, value, StringComparison.Ordinal) ) return;
                _practiceLabsDonePercent = value;
                OnPropertyChanged();
            }
        }

        public double PracticeLabsDoneProgress {
            get => _practiceLabsDoneProgress;
            set {
                if( _practiceLabsDoneProgress == value ) return;
                _practiceLabsDoneProgress = value;
                OnPropertyChanged();
            }
        }

        public string ExamsPassed {
            get => _examsPassed;
            set {
                if( string.Equals(_examsPassed, value, StringComparison.Ordinal) ) return;
                _examsPassed = value;
                OnPropertyChanged();
            }
        }

        public string ExamsInProgress {
            get => _examsInProgress;
            set {
                if( string.Equals(_examsInProgress, value, StringComparison.Ordinal) ) return;
                _examsInProgress = value;
                OnPropertyChanged();
            }
        }

        public string ExamsNotPassed {
            get => _examsNotPassed;
            set {
                if( string.Equals(_examsNotPassed, value, StringComparison.Ordinal) ) return;
                _examsNotPassed = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The overall tab starts active and the sections tab inactive; the setters do not keep the
        /// two flags opposite to each other.
        /// </summary>
        public bool IsOverallTabActive {
            get => _isOverallTabActive;
            set {
                if( _isOverallTabActive == value ) return;
                _isOverallTabActive = value;
                OnPropertyChanged();
            }
        }

        public bool IsSectionsTabActive {
            get => _isSectionsTabActive;
            set {
                if( _isSectionsTabActive == value ) return;
                _isSectionsTabActive = value;
                OnPropertyChanged();
            }
        }

        string _totalQuizzesPassed;
        string _totalQuizzesPassedPercent;
        double _totalQuizzesPassedProgress;
        string _overallProgressDocs;
        string _prepareLabel;
        Color _mainColor;
        bool _isShowGetPremium;
        string _videosWatched;
        string _videosWatchedPercent;
        double _videosWatchedProgress;
        string _practiceLabsDone;
        string _practiceLabsDonePercent;
        double _practiceLabsDoneProgress;
        string _examsPassed;
        string _examsInProgress;
        string _examsNotPassed;
        bool _isSectionsTabActive;
        /// <summary>
        /// These start as empty collections rather than null, so bindings have something to read
        /// before the first calculation.
        /// </summary>
        List<ProgressLabels> _quizzesProgress = new List<ProgressLabels>();
        ObservableCollection<ProgressLabels> _sectionsProgressDocs = new ObservableCollection<ProgressLabels>();
        bool _isOverallTabActive = true;

        /// <summary>
        /// Each entry point carries an exception-handling attribute and forwards straight to its
        /// _impl method, which has no handling of its own.
        /// </summary>
        [HandleExceptionsAlert( true )]
        internal void CalculateQuizzesPassed() => CalculateQuizzesPassed_impl();

        [HandleExceptions]
        internal void SetContentStats() => SetContentStats_impl();

        [HandleExceptions]
        internal void SetExamStats() => SetExamStats_impl();

        /// <summary>
        /// One row of progress data; as a plain class it raises no change notifications, so a view
        /// picks up new row values only when the containing list is replaced.
        /// </summary>
        public class ProgressLabels {
            public string Title { get; set; }
            public string Status { get; set; }
            public double Progress { get; set; }
            /// <summary>
            /// Truncates rather than rounds, so a Progress of 0.999 shows as "99%".
            /// </summary>
            public string Percent => $"{( int )( Progress * 100 )}%";
            public bool IsVisible { get; set; }

            /// <summary>
            /// Leaves IsVisible false, Title and Status null and Progress 0, giving a hidden
            /// placeholder row.
            /// </summary>
            public ProgressLabels() { }

            public ProgressLabels( string t, string s, double progress ) {
                Title = t;
                Status = s;
                Progress = progress;
                // Only rows built with real values become visible.
                IsVisible = true;
            }
        }

        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        void CalculateQuizzesPassed_impl() {
            var totalPassed = 0;
            var totalTests = 0;
            // Seven hidden placeholder rows are created first and sections overwrite them by index
            // from 0, so with three sections rows 3 to 6 stay hidden with zero progress.
            var list = new List<ProgressLabels>( 7 );
            for( var i = 0; i < 7; i++ ) list.Add( new ProgressLabels() );
            for( var i = 0; i < LearnStorage.Sections.Count; i++ ) {
                // Each call also adds this section's counts to the running totals through the
                // local function's captured variables.
                var ( passed, total ) = GetQuizzesPassed( i );
                var status = $"{passed} of {total} quizzes passed";
                // A section with no categories has a progress of 0.
                var progress = total == 0 ? 0 : ( double ) passed / total;
                list[i] = new ProgressLabels( LearnStorage.Sections[i].TitleAndNumber, status, progress );
            }

            QuizzesProgress = list;
            // Must run after the loop, because the totals are complete only once every section has
            // been counted; sections at 3 of 4 and 1 of 2 give "4 of 6", a progress of 0.666...
            // and "66%".
            TotalQuizzesPassed = $"{totalPassed} of {totalTests}";
            // With no sections, or only empty ones, this is 0.
            TotalQuizzesPassedProgress = totalTests == 0 ? 0 : ( double ) totalPassed / totalTests;
            // Reads back the progress value set just above, so this line must stay after that
            // assignment.
            TotalQuizzesPassedPercent = $"{( int )( TotalQuizzesPassedProgress * 100 )}%";

            (int passed, int total) GetQuizzesPassed( int n ) {
                var section = LearnStorage.Sections[n];
                // Categories is enumerated twice, once counting passed tests and once counting all
                // entries.
                var passed = section.Categories.Count( c => c.IsTestPassed );
                var total = section.Categories.Count();
                totalPassed += passed;
                totalTests += total;
                return ( passed, total );
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        void SetContentStats_impl() {
            // With 2 of 3 videos watched this gives "2 of 3", a progress of 0.666... and a
            // truncated "66%".
            var videosPassed = LearnStorage.Videos.Count( v => v.IsWatched );
            var videosTotal = LearnStorage.Videos.Count();
            // With no videos, the video values keep whatever they held before; the guard avoids a
            // 0 / 0 NaN and leaves the lab stats below to run.
            if (videosTotal > 0) {
                VideosWatched = $"{videosPassed} of {videosTotal}";
                VideosWatchedProgress = ( double ) videosPassed / videosTotal;
                VideosWatchedPercent = $"{( int )( VideosWatchedProgress * 100 )}%";
            }

            var labsPassed = LearnStorage.PracticeLabs.Count( v => v.IsDone );
            var labsTotal = LearnStorage.PracticeLabs.Count();
            // With no practice labs the method ends here, so the lab values keep whatever they
            // held before.
            if (labsTotal == 0) return;

            PracticeLabsDone = $"{labsPassed} of {labsTotal}";
            PracticeLabsDoneProgress = ( double ) labsPassed / labsTotal;
            PracticeLabsDonePercent = $"{( int ) ( PracticeLabsDoneProgress * 100 )}%";
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        void SetExamStats_impl() {
            // Each exam count is fetched once and shown as the default string form of whatever
            // QuestionsBank returns.
            ExamsPassed = $"{QuestionsBank.GetPassed()}";
            ExamsInProgress = $"{QuestionsBank.GetInProgress()}";
            ExamsNotPassed = $"{QuestionsBank.GetNotPassed()}";
        }
    }
}
