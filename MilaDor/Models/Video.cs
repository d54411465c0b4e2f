using Newtonsoft.Json;

namespace MilaDor.Models
{
    public class Video : ContentBase
    {
        public string URL { get; set; }

        public string Author { get; set; }

        private string description;
        public string Description
        {
            get => description;
            // Unlike URL, Author and Duration, changes here go through SetProperty.
            set => SetProperty(ref description, value);
        }

        /// <summary>
        /// Length in minutes.
        /// </summary>
        public string Duration { get; set; }

        private bool isWatched;
        [JsonIgnore]
        public bool IsWatched
        {
            get => isWatched;
            // CheckBoxImage depends on IsWatched, so its change is raised in onChanged. It uses
            // the same two images as Topic.
            set => SetProperty(ref isWatched, value, onChanged: () => OnPropertyChanged(nameof(CheckBoxImage)));
        }

        [JsonIgnore]
        public string CheckBoxImage => IsWatched ? "quiz_start_checked" : "quiz_start_unchecked";
    }
}
