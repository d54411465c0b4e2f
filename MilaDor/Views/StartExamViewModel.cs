/*
 * Holds the bindable state for an exam start screen: header and badge images, button colour,
 * attempt and date text, lists of section titles, general conditions and difficulty choices, a
 * correct-answer check toggle, a question-count range, the chosen level and the exam model. Each
 * setter of the view model returns early when the new value equals the current one. Otherwise it
 * stores the value and raises a change notification through the base class's OnPropertyChanged, so
 * bound views refresh only on real changes. The three nested classes are plain item types for the
 * lists and raise no notifications of their own.
 */
using MilaDor.Models;
using MilaDor.ViewModels;
using System.Collections.ObjectModel;
using Xamarin.Forms;

namespace MilaDor.Views
{
    public class StartExamViewModel : ViewModelBase
    {
        private ImageSource _headerBackImage;
        public ImageSource HeaderBackImage
        {
            get => _headerBackImage;
            set
            {
                // Equals on ImageSource compares by reference unless the type overrides it, so a
                // fresh ImageSource for the same file still counts as a change and raises the
                // notification.
                if (Equals(_headerBackImage, value)) return;
                _headerBackImage = value;
                OnPropertyChanged(nameof(HeaderBackImage));
            }
        }

        private ImageSource _badgeImage;
        public ImageSource BadgeImage
        {
            get => _badgeImage;
            set
            {
                if (Equals(_badgeImage, value)) return;
                _badgeImage = value;
                OnPropertyChanged(nameof(BadgeImage));
            }
        }

        private Color _buttonColor;
        public Color ButtonColor
        {
            get => _buttonColor;
            // The internal setter means only code in the same assembly can assign the colour,
            // while bindings can still read it.
            internal set
            {
                if (_buttonColor == value) return;
                _buttonColor = value;
                OnPropertyChanged(nameof(ButtonColor));
            }
        }

        private string _attemptStr;
        public string AttemptStr
        {
            get => _attemptStr;
            internal set
            {
                // Ordinal comparison is an exact, case-sensitive match, so "A" replacing "a"
                // raises a notification; null replacing null does not.
                if (string.Equals(_attemptStr, value, System.StringComparison.Ordinal)) return;
                _attemptStr = value;
                OnPropertyChanged(nameof(AttemptStr));
            }
        }

        private string _dateStr;
        public string DateStr
        {
            get => _dateStr;
            internal set
            {
                if (string.Equals(_dateStr, value, System.StringComparison.Ordinal)) return;
                _dateStr = value;
                OnPropertyChanged(nameof(DateStr));
            }
        }

        /// <summary>
        /// The collections start empty rather than null, so a view can bind before data arrives.
        /// Adding items to the existing instance raises its own CollectionChanged, while assigning
        /// a new instance goes through this setter.
        /// </summary>
        private ObservableCollection<SectionTitle> _sectionTitles = new ObservableCollection<SectionTitle>();
        public ObservableCollection<SectionTitle> SectionTitles
        {
            get => _sectionTitles;
            set
            {
                if (Equals(_sectionTitles, value)) return;
                _sectionTitles = value;
                OnPropertyChanged(nameof(SectionTitles));
            }
        }

        private ObservableCollection<GeneralCondition> _generalConditions = new ObservableCollection<GeneralCondition>();
        public ObservableCollection<GeneralCondition> GeneralConditions
        {
            get => _generalConditions;
            set
            {
                if (Equals(_generalConditions, value)) return;
                _generalConditions = value;
                OnPropertyChanged(nameof(GeneralConditions));
            }
        }

        private ObservableCollection<Difficulty> _difficulties = new ObservableCollection<Difficulty>();
        public ObservableCollection<Difficulty> Difficulties
        {
            get => _difficulties;
            set
            {
                if (Equals(_difficulties, value)) return;
                _difficulties = value;
                OnPropertyChanged(nameof(Difficulties));
            }
        }

        public bool IsCheckCorrectAnswer
        {
            get => _isCheckCorrectAnswer; 
            set
            {
                if (_isCheckCorrectAnswer == value) return;
                _isCheckCorrectAnswer = value;
                // CheckCorrectAnswer has no setter and is computed from this flag, so it must be
                // notified here too, or a bound image would keep showing the old picture.
                OnPropertyChanged("CheckCorrectAnswer");
                OnPropertyChanged("IsCheckCorrectAnswer");
            }
        }

        /// <summary>
        /// Xamarin.Forms converts the file-name string implicitly to an ImageSource; a true flag
        /// yields "quiz_start_checked", false yields "quiz_start_unchecked", and a new source is
        /// built on every read.
        /// </summary>
        public ImageSource CheckCorrectAnswer => IsCheckCorrectAnswer 
            ? "quiz_start_checked" 
            : "quiz_start_unchecked";

        private bool _isCheckCorrectAnswer;

        private int totalQuestionsFrom;
        public int TotalQuestionsFrom
        {
            get => totalQuestionsFrom;
            set
            {
                if (totalQuestionsFrom == value) return;
                totalQuestionsFrom = value;
                OnPropertyChanged("TotalQuestionsFrom");
            }
        }

        private int totalQuestionsTo;
        public int TotalQuestionsTo
        {
            get => totalQuestionsTo;
            set
            {
                if (totalQuestionsTo == value) return;
                totalQuestionsTo = value;
                OnPropertyChanged("TotalQuestionsTo");
            }
        }

        private UserLevel _userLevel;
        public UserLevel UserLevel
        {
            get => _userLevel;
            set
            {
                if (_userLevel == value) return;
                _userLevel = value;
                OnPropertyChanged("UserLevel");
            }
        }

        private ExamModel _exam;
        public ExamModel Exam
        {
            get => _exam;
            set
            {
                // ExamModel is compared with Equals, which is reference equality unless that type
                // overrides it.
                if (Equals(_exam, value)) return;
                _exam = value;
                OnPropertyChanged("Exam");
            }
        }

        public class SectionTitle
        {
            public string Title { get; set; }
            public string Percentage { get; set; }

            /// <summary>
            /// Both values are stored as given; Percentage stays text and is never parsed.
            /// </summary>
            public SectionTitle(string t, string p)
            {
                Title = t;
                Percentage = p;
            }
        }

        public class GeneralCondition
        {
            public string Title { get; set; }
            public string Value { get; set; }
            public bool ShowLine { get; set; }

            /// <summary>
            /// show defaults to true, so a row's line is hidden only when a caller passes false
            /// explicitly.
            /// </summary>
            public GeneralCondition(string t, string v, bool show = true)
            {
                Title = t;
                Value = v;
                ShowLine = show;
            }
        }

        public class Difficulty
        {
            public string Title { get; set; }
            public bool IsSelected { get; set; }
            public UserLevel Level { get; set; }
            public int From { get; set; }
            public int To { get; set; }

            /// <summary>
            /// Both colours are computed on each read from IsSelected. A selected item gets a
            /// Theme.MainColor background with white text, and an unselected one the reverse, so
            /// the pair always mirror each other.
            /// </summary>
            public Color BackgroundColor => IsSelected ? Theme.MainColor : Color.White;

            public Color TextColor => IsSelected ? Color.White : Theme.MainColor;

            /// <summary>
            /// Title comes from the level's ToString, so the label follows the level's name. From
            /// and To are stored as given, with no check that From is not above To.
            /// </summary>
            public Difficulty(UserLevel lvl, int from, int to, bool selected = false)
            {
                Title = lvl.ToString();
                Level = lvl;
                From = from;
                To = to;
                IsSelected = selected;
            }
        }
    }
}
