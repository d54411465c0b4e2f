using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace MilaDor.Models
{
    public class Category : ContentBase
    {
        public List<Topic> Topics { get; set; } = new List<Topic>();

        public int? PartNumber { get; set; }

        private string coverImage;
        public string CoverImage
        {
            get => coverImage;
            set => SetProperty(ref coverImage, value);
        }

        private bool isLocked;
        [JsonIgnore]
        public bool IsLocked
        {
            get => isLocked;
            set => SetProperty(ref isLocked, value);
        }

        private bool isTestPassed;
        [JsonIgnore]
        public bool IsTestPassed
        {
            get => isTestPassed;
            set => SetProperty(ref isTestPassed, value);
        }

        /// <summary>
        /// A quiz asks one question for each topic of the category; with three topics or fewer it
        /// is filled up to five from the category's questions (LearnStorage.CreateTest).
        /// </summary>
        [JsonIgnore]
        public int QuizQuestionsNumber => Topics.Count > 3 ? Topics.Count
            : Math.Max(Topics.Count, Math.Min(5, Topics.Sum(t => t.Questions.Count)));

        [JsonIgnore]
        public int Total => Topics.Count;

        [JsonIgnore]
        public string PartNumberStr => PartNumber > 0 ? $"Part {PartNumber}" : "";

        [JsonIgnore]
        public string TotalQuizStr => $"{QuizQuestionsNumber} questions";

        public void UpdateUI() => RaiseAllProperties();
    }
}
