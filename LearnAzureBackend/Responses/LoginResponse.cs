/*
 * Returns a token with a message; IsSuccess is nullable, so null means it was never set.
 */
namespace LearnAzureBackend.Responses
{
    public class LoginResponse : ILAResponseObject
    {
        public string Token { get; set; }

        public string Message { get; set; }

        public bool? IsSuccess { get; set; }

        public LoginResponse() { }
    }
}
