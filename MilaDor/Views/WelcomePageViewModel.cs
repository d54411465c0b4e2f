/*
 * Drives a six-step welcome carousel. Next moves a screen index forward and copies that screen's
 * two text lines, image name, image size and margin from parallel static lists into bindable
 * properties. Each setter raises a change notification only when the new string differs ordinally,
 * so a bound view gets updates only for the parts that change between screens. Read-only
 * properties give a header that depends on App.IsAWS and choose which sign-in options to show for
 * the runtime platform.
 */
using System;
using MilaDor.ViewModels;
using Xamarin.Forms;
using System.Collections.Generic;

namespace MilaDor.Views
{
    public class WelcomePageViewModel : ViewModelBase
    {
        /// <summary>
        /// Index into every list below. It starts at 0, which matches the initial image, size and
        /// margin field values.
        /// </summary>
        private int _currentScreen = 0;

        /// <summary>
        /// Text pairs for each screen. Its Count decides when Next wraps, so the other three lists
        /// need at least as many entries, in the same screen order.
        /// </summary>
        private static readonly List<(string, string)> _texts = new List<(string, string)>
        {
            ("Learn Azure services for developers, become an expert,",
                "and prepare for Azure certification from Microsoft*"),

            ("Get 12 research reviews per month",
                "in both written and audio form"),

            ("Topics are selected and",
                "appraised by industry experts"),

            ("They are clinically relevant",
                "and recently published"),

            ("Takes less than 5 minutes to read one",
                "research review, saving you hours of work"),

            ("Get 12 research reviews per month",
                "(in both written and audio form)")
        };

        /// <summary>
        /// Screens 1 to 4 share the same size and margin, so moving between them raises no change
        /// for CurrentImageSize or CurrentImageMargin.
        /// </summary>
        private static readonly List<string> _imageSizes = new List<string>
        {
            "-1, -1",
            "35.52%, 17.91%",
            "35.52%, 17.91%",
            "35.52%, 17.91%",
            "35.52%, 17.91%",
            "82.36%, 52.23%"
        };

        private static List<string> _imageMargins = new List<string>
        {
            "15.7%, 32.8%, 15.7%, 0",
            "0, 27%, 0, 0",
            "0, 27%, 0, 0",
            "0, 27%, 0, 0",
            "0, 27%, 0, 0",
            "0, 0, 0, 0"
        };

        private static readonly List<string> _images = new List<string>
        {
            "logo_white",
            "welcome2",
            "welcome3",
            "welcome4",
            "welcome5",
            "welcome_last"
        };

        public int CurrentScreen
        {
            get => _currentScreen;
        }

        private string _currentImage = "logo_white";
        public string CurrentImage
        {
            get => _currentImage;
            set
            {
                if (string.Equals(_currentImage, value, StringComparison.Ordinal))
                {
                    return;
                }

                _currentImage = value;
                OnPropertyChanged(nameof(CurrentImage));
            }
        }

        public string Header => App.IsAWS ? "All-in-one solution to improve AWS " : "All-in-one solution to improve Azure ";

        private string _currentImageSize = "-1, -1";
        public string CurrentImageSize
        {
            get => _currentImageSize;
            set
            {
                if (string.Equals(_currentImageSize, value, StringComparison.Ordinal))
                {
                    return;
                }

                _currentImageSize = value;
                OnPropertyChanged(nameof(CurrentImageSize));
            }
        }

        private string _currentImageMargin = "15.7%, 32.8%, 15.7%, 0";
        public string CurrentImageMargin
        {
            get => _currentImageMargin;
            set
            {
                if (string.Equals(_currentImageMargin, value, StringComparison.Ordinal))
                {
                    return;
                }

                _currentImageMargin = value;
                OnPropertyChanged(nameof(CurrentImageMargin));
            }
        }

        /// <summary>
        /// Null until Next is first called. The first call shows screen 1, so _texts[0] is applied
        /// only after wrapping back from the last screen.
        /// </summary>
        private string _textFirstLine;
        public string TextFirstLine
        {
            get => _textFirstLine;
            set
            {
                if(string.Equals(_textFirstLine, value, StringComparison.Ordinal))
                {
                    return;
                }

                _textFirstLine = value;
                OnPropertyChanged(nameof(TextFirstLine));
            }
        }

        private string _textSecondLine;
        public string TextSecondLine
        {
            get => _textSecondLine;
            set
            {
                if (string.Equals(_textSecondLine, value, StringComparison.Ordinal))
                {
                    return;
                }

                _textSecondLine = value;
                OnPropertyChanged(nameof(TextSecondLine));
            }
        }

        /// <summary>
        /// The three flags are fixed per platform. On iOS the Apple button shows and the website
        /// link is hidden; on Android the Google button and website link show; on any other
        /// platform only the website link shows.
        /// </summary>
        public bool IsJoinViaWebsiteVisible => Device.RuntimePlatform != Device.iOS;

        public bool IsAppleButtonVisible => Device.RuntimePlatform == Device.iOS;

        public bool IsGoogleButtonVisible => Device.RuntimePlatform == Device.Android;

        public void Next()
        {
            // Wraps after the last screen: with six entries, index 5 goes back to 0, while 2
            // simply becomes 3.
            _currentScreen = (_currentScreen == _texts.Count - 1) ? 0 : _currentScreen + 1;
            // Each assignment raises its own notification before the next one runs, so one call
            // can send the view up to five separate updates.
            TextFirstLine = _texts[_currentScreen].Item1;
            TextSecondLine = _texts[_currentScreen].Item2;
            CurrentImageSize = _imageSizes[_currentScreen];
            CurrentImageMargin = _imageMargins[_currentScreen];
            CurrentImage = _images[_currentScreen];
        }

        public WelcomePageViewModel()
        {
        }
    }
}
