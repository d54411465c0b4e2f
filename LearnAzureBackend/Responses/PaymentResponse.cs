/*
 * A reply to a payment call in which IsDeviceExists defaults to false, while IsSuccess stays null
 * until it is set.
 */
namespace LearnAzureBackend.Responses
{
    public class PaymentResponse : ILAResponseObject
    {
        public string Message { get; set; }

        public bool IsDeviceExists { get; set; }

        public string Email { get; set; }

        public bool? IsSuccess { get; set; }

        public PaymentResponse() { }
    }
}
