/*
 * Holds exam sections with their questions, per-section result figures, and questions linked back
 * to their section.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace MilaDor.Models
{
    public class ExamSection
    {
        public Section StorageSection { get; set; }
        public int Percentage { get; set; }

        public int NumberOfQuestions { get; internal set; }
        /// <summary>
        /// Unanswered questions have a null UserAnswer, which never equals the int CorrectAnswer,
        /// so they count as wrong.
        /// </summary>
        public int CorrectAnswers => Questions.Where(q => q.CorrectAnswer == q.UserAnswer).Count();
        public List<TestQuestion> Questions { get; set; } = new();
    }

    public class ExamSectionResult
    {
        public string Title { get; set; }
        public int TotalQuestions { get; set; }
        public int CorrectAnswers { get; set; }
        public decimal PercentageOfCorrectAnswers => (decimal)CorrectAnswers / TotalQuestions * 100;
        /// <summary>
        /// The int cast truncates: 2 of 3 gives 66.67 and shows "66%". A TotalQuestions of 0 makes
        /// the division above throw.
        /// </summary>
        public string PercentageOfCorrectAnswersString => $"{(int)PercentageOfCorrectAnswers}%";
        public string CorrectAnswersString => $"{CorrectAnswers} of {TotalQuestions} correct answers";
        public List<TestQuestion> Questions { get; set; }
        public bool IsSectionPassed => PercentageOfCorrectAnswers >= 40;
    }

    public class ExamQuestion : TestQuestion
    {
        /// <summary>
        /// Keeps Newtonsoft.Json from serializing the section along with each question.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public ExamSection ExamSection { get; set; }

		public string ExamSectionFullNumber { get; internal set; }

        public override string Title => ExamSection?.StorageSection?.TitleAndNumber;
    }
}
