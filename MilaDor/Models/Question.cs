using Newtonsoft.Json;

namespace MilaDor.Models
{
    public class Question : ContentBase
    {
        public string QuestionText { get; set; }
        public string Answer1 { get; set; }
        public string Answer2 { get; set; }
        public string Answer3 { get; set; }
        public string Answer4 { get; set; }

        /// <summary>
        /// The number of the correct answer, from "1".
        /// </summary>
        public string CorrectAnswer { get; set; }

        public string Explanation { get; set; }

        public bool IsExamQuestion { get; set; }

        /// <summary>
        /// JsonIgnore keeps this out of serialized content, so every deserialized question starts
        /// as not seen.
        /// </summary>
        [JsonIgnore]
        public bool IsUserSawQuestion { get; set; }
    }
}
