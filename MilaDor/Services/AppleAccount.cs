/*
 * Holds the email, user id and name returned by a sign-in delegate.
 */
namespace MilaDor.Services
{
    public class AppleAccount
    {
        public string Email { get; set; }
        public string UserId { get; set; }
        public string Name { get; set; }
    }
}
