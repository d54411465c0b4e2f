/*
 * Inputs for sign-in, registration, provider sign-in and password change; the registration and
 * provider models extend the login model, so each inherits its Required and MaxLength rules.
 */
using System.ComponentModel.DataAnnotations;

namespace LearnAzureBackend.Requests
{
	public class LoginModel
	{
		/// <summary>
		/// Required fails on null, empty or whitespace-only strings, so both fields must hold text.
		/// </summary>
		[Required(ErrorMessage = "Email is required")]
		public string Email { get; set; }

		[Required(ErrorMessage = "Password is required")]
		public string Password { get; set; }

		[MaxLength(50)]
		public string Country { get; set; }

		[MaxLength(50)]
		public string Language { get; set; }

		[MaxLength(50)]
		public string IP { get; set; }

		[MaxLength(20)]
		public string Manufacturer { get; set; }

		public string DeviceName { get; set; }
		public string DeviceId { get; set; }

		[MaxLength(20)]
		public string OsVersion { get; set; }

		[MaxLength(20)]
		public string DeviceIdiom { get; set; }

		public string Token { get; set; }
    }

    public class RegisterModel : LoginModel
    {
		[Required(ErrorMessage = "Name is required")]
		public string FullName { get; set; }
    }

    /// <summary>
    /// Because it derives from RegisterModel, a provider sign-in must also supply Password and
    /// FullName to pass validation.
    /// </summary>
    public class LoginWithProviderModel : RegisterModel
    {
        public string Provider { get; set; }

        public string PictureUrl { get; set; }

        public string AppleUserId { get; set; }
    }

    /// <summary>
    /// Stands alone instead of extending LoginModel, so it needs none of the device or locale
    /// fields.
    /// </summary>
    public class ChangePasswordModel
    {
        [Required(ErrorMessage = "Email is required")]
		public string Email { get; set; }

		[Required(ErrorMessage = "New Password is required")]
		public string NewPassword { get; set; }

		[Required(ErrorMessage = "Current Password is required")]
		public string CurrentPassword { get; set; }
    }
}
