/*
 * Carries one required email, checked for address format.
 */
using System.ComponentModel.DataAnnotations;

namespace LearnAzureBackend.Requests
{
    public class UserEmailModel
    {
        [EmailAddress]
        [Required(ErrorMessage = "Email is required")]
        public string Email { get; set; }
    }
}
