/*
 * Stores one user's report on an exam question, identified by FullNumber and exam name, with the
 * correct and given answers and review fields for a flag, a time and a comment.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace LearnAzureBackend.Models
{
    public class QuestionFeedback
    {
        [Key]
        public int Id { get; set; }

        [MaxLength(20)]
        public string FullNumber { get; set; }

        [MaxLength(20)]
        public string ExamName { get; set; }

        public string QuestionText { get; set; }

        [MaxLength(20)]
        public string CorrectAnswer { get; set; }
        
        [MaxLength(20)]
		public string UserAnswer { get; set; }

		public string Feedback { get; set; }

        [MaxLength(100)]
		public string UserEmail { get; set; }

		public string DeviceId { get; set; }

        public DateTime? SubmittedAt { get; set; }

        /// <summary>
        /// IsReviewed defaults to false and ReviewedAt defaults to null; setting one does not set
        /// the other.
        /// </summary>
        public bool IsReviewed { get; set; }

        public DateTime? ReviewedAt { get; set; }

        public string ReviewComment { get; set; }
	}
}
