/*
 * A message-only response with an optional success flag.
 */
namespace LearnAzureBackend.Responses
{
    public class MessageResponse : ILAResponseObject
    {
        public MessageResponse() { }

        /// <summary>
        /// new MessageResponse() binds to the parameterless constructor, not to this one, so
        /// Message then stays null.
        /// </summary>
        public MessageResponse(string message = "No message")
        {
            Message = message;
        }

        public MessageResponse(bool isSuccess, string message)
        {
            IsSuccess = isSuccess;
            Message = message;
        }

        public bool? IsSuccess { get; set; }

        public string Message { get; set; }
    }
}
