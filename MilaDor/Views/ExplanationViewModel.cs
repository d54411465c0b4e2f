using System;

namespace MilaDor.Views {
    public class ExplanationViewModel : ViewModels.ViewModelBase {

        public string Explanation {
            get { return _explanation; }
            set {
                // Ordinal comparison, so a change in case alone still raises PropertyChanged.
                if(string.Equals(_explanation, value, StringComparison.Ordinal))
                    return;

                _explanation = value;
                OnPropertyChanged();
            }
        }
        public TimeSpan RemindTime {
            get { return _remindTime; }
            set {
                if(TimeSpan.Equals(_remindTime, value))
                    return;

                _remindTime = value;
                OnPropertyChanged();
            }
        }

        string _explanation = "No explanation found";
        /// <summary>
        /// Defaults to the current time of day at the moment the view model is created.
        /// </summary>
        TimeSpan _remindTime = DateTime.Now.TimeOfDay;
    }
}
