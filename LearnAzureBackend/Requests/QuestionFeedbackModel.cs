/*
 * Input for a question report that matches QuestionFeedback's fields except SubmittedAt and the
 * review fields; every field is optional, with length caps on the short ones.
 */
using System.ComponentModel.DataAnnotations;

namespace LearnAzureBackend.Requests
{
    public class QuestionFeedbackModel
    {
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
	}
}
