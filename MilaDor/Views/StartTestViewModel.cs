/*
 * Holds the bindable state for a quiz start screen: a category model, two values derived from it,
 * a confirmation flag that picks one of two images, and text, color and image values set from
 * outside. Each setter returns early on an equal value and raises change notifications, so bound
 * views refresh only on real changes.
 */
using System;
using MilaDor.Models;
using MilaDor.ViewModels;
using Xamarin.Forms;

namespace MilaDor.Views
{
    public class StartTestViewModel : ViewModelBase
    {
        private Category _model = new Category();
        public Category CategoryModel
        {
            get => _model;
            set
            {
                // Returning here keeps a repeated assignment from re-raising all three
                // notifications.
                if (Equals(_model, value)) return;
                _model = value;
                // CategoryImage and SectionTitle both read from the model, so they are notified
                // too; otherwise views would keep showing values from the old model.
                OnPropertyChanged(nameof(CategoryImage));
                OnPropertyChanged(nameof(SectionTitle));
                OnPropertyChanged(nameof(CategoryModel));
            }
        }

        public string CategoryImage
        {
            get => CategoryModel.CoverImage;
            set
            {
                if(string.Equals(CategoryImage, value, StringComparison.Ordinal)) return;
                // Writes into the current model object, so the value is carried away when
                // CategoryModel is later replaced.
                CategoryModel.CoverImage = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Null-conditional access yields null when either the model or its parent is missing.
        /// </summary>
        public string SectionTitle => CategoryModel?.Parent?.Title;

        private bool _isCheck;
        public bool IsCheckCorrectAnswer

        {
            get => _isCheck;
            set
            {
                if (_isCheck == value) return;
                _isCheck = value;
                // ReadConfirmedImage is computed from this flag, so it must be notified here to
                // refresh.
                OnPropertyChanged(nameof(ReadConfirmedImage));
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The string converts implicitly to an ImageSource; for example, true gives
        /// "quiz_start_checked".
        /// </summary>
        public ImageSource ReadConfirmedImage => IsCheckCorrectAnswer ? "quiz_start_checked" : "quiz_start_unchecked";

        private string _totalQuestionsLine;
        public string TotalQuestionsLine
        {
            get => _totalQuestionsLine;
            set
            {
                // Ordinal comparison treats two nulls as equal, so clearing an already empty line
                // raises nothing.
                if (string.Equals(_totalQuestionsLine, value, StringComparison.Ordinal)) return;
                _totalQuestionsLine = value;
                OnPropertyChanged();
            }
        }

        private string _coveredQuestionsLine;
        public string CoveredQuestionsLine
        {
            get => _coveredQuestionsLine;
            set
            {
                if (string.Equals(_coveredQuestionsLine, value, StringComparison.Ordinal)) return;
                _coveredQuestionsLine = value;
                OnPropertyChanged();
            }
        }

        private string _passScoreStr;
        public string PassScoreStr
        {
            get => _passScoreStr;
            set
            {
                if (string.Equals(_passScoreStr, value, StringComparison.Ordinal)) return;
                _passScoreStr = value;
                OnPropertyChanged();
            }
        }

        private Color _buttonColor;
        public Color ButtonColor
        {
            get => _buttonColor;
            set
            {
                if (_buttonColor == value) return;
                _buttonColor = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Default image names convert implicitly to ImageSource, so the view has images before any
        /// setter runs.
        /// </summary>
        private ImageSource _headerBackImage = "test_bg";

        public ImageSource HeaderBackImage
        {
            get => _headerBackImage;
            set
            {
                if (Equals(_headerBackImage, value)) return;
                _headerBackImage = value;
                OnPropertyChanged();
            }
        }

        private ImageSource _bulletImage = "bullet";
        public ImageSource BulletImage
        {
            get => _bulletImage;
            set
            {
                if (Equals(_bulletImage, value)) return;
                _bulletImage = value;
                OnPropertyChanged();
            }
        }
    }
}
