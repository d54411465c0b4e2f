using Newtonsoft.Json;

namespace MilaDor.Models
{
    public class PracticeLab : ContentBase
    {
        public string URL { get; set; }

        public string Source { get; set; }

        public string Description { get; set; }

        private bool isDone;
        [JsonIgnore]
        public bool IsDone
        {
            get => isDone;
            // The CheckBoxImage change is raised along with IsDone because the image is derived
            // from IsDone, and a binding to it would otherwise keep showing the old picture.
            set => SetProperty(ref isDone, value, onChanged: () => OnPropertyChanged(nameof(CheckBoxImage)));
        }

        [JsonIgnore]
        public string CheckBoxImage => IsDone ? "quiz_start_checked" : "quiz_start_unchecked";
    }
}
