/*
 * Returns a list of question feedback entries with a success flag and a message.
 */
using System.Collections.Generic;
using LearnAzureBackend.Models;

namespace LearnAzureBackend.Responses
{
    public class QuestionFeedbackResponse : ILAResponseObject
    {
        /// <summary>
        /// The initializer runs under either constructor, so the list starts empty rather than
        /// null.
        /// </summary>
        public List<QuestionFeedback> QuestionFeedbacks { get; set; } = new List<QuestionFeedback>();

        public QuestionFeedbackResponse()
        {

        }

        public QuestionFeedbackResponse(bool isSuccess, string message)
        {
            IsSuccess = isSuccess;
            Message = message;
        }

        public bool? IsSuccess { get; set; }

        public string Message { get; set; }
    }
}
