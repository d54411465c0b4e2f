using System;
using System.ComponentModel.DataAnnotations;

namespace LearnAzureBackend.Requests
{
    /// <summary>
    /// Carries a review decision, where FullNumber, ExamName and UserEmail match the fields a
    /// QuestionFeedback stores, alongside the flag, time and comment of the review.
    /// </summary>
    public class QuestionReviewModel
    {
        [MaxLength(20)]
        public string FullNumber { get; set; }

        [MaxLength(20)]
        public string ExamName { get; set; }

        [MaxLength(100)]
        public string UserEmail { get; set; }

        public bool IsReviewed { get; set; }

        public DateTime? ReviewedAt { get; set; }

        public string ReviewComment { get; set; }
    }
}
