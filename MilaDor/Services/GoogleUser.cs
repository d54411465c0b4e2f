/*
 * Holds a user's name, email and picture value as plain settable properties.
 */
namespace MilaDor.Services
{
    public class GoogleUser
    {
        public string Name { get; set; }
        public string Email { get; set; }
        public string Picture { get; set; }
    }
}
