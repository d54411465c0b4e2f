/*
 * Asks for a profile by a required, well-formed email.
 */
using System.ComponentModel.DataAnnotations;

namespace LearnAzureBackend.Requests
{
    public class GetProfileModel
    {
        [EmailAddress]
        [Required(ErrorMessage = "Email is required")]
        public string Email { get; set; }

        /// <summary>
        /// Is null when the client leaves it out, which is distinct from false.
        /// </summary>
        public bool? IsLaunch { get; set; }
    }
}
