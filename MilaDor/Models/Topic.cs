using System.Collections.Generic;
using Newtonsoft.Json;

namespace MilaDor.Models
{
    /// <summary>
    /// Members marked JsonIgnore are derived values or local state and are left out of
    /// Newtonsoft.Json serialization.
    /// </summary>
    public class Topic : ContentBase
    {
        public List<Question> Questions { get; set; } = new List<Question>();

        public string URL { get; set; }

        public string DocumentationTitle { get; set; }

        [JsonIgnore]
        public string TopicName => DocumentationTitle;

        [JsonIgnore]
        public bool IsTopicExists => !string.IsNullOrWhiteSpace(DocumentationTitle);

        private bool isRead;
        [JsonIgnore]
        public bool IsRead
        {
            get => isRead;
            // CheckBoxImage is derived from IsRead, so its change is raised in the onChanged
            // callback.
            set => SetProperty(ref isRead, value, onChanged: () => OnPropertyChanged(nameof(CheckBoxImage)));
        }

        [JsonIgnore]
        public string CheckBoxImage => IsRead ? "quiz_start_checked" : "quiz_start_unchecked";
    }
}
