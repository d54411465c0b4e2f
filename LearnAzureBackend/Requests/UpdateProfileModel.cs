/*
 * Input for profile and device details in which only Email is required, and the length caps on
 * FullName, IP, Country and Language equal those on Profile.
 */
using System.ComponentModel.DataAnnotations;

namespace LearnAzureBackend.Requests
{
	public class UpdateProfileModel
	{
		[EmailAddress]
        [Required(ErrorMessage = "Email is required")]
		public string Email { get; set; }

        [MaxLength(255)]
		public string FullName { get; set; }

		[MaxLength(20)]
		public string IP { get; set; }

		[MaxLength(50)]
		public string Country { get; set; }

		[MaxLength(50)]
		public string Language { get; set; }

		[MaxLength(20)]
		public string Manufaturer { get; set; }

		/// <summary>
		/// DeviceName and DeviceId have no length limit.
		/// </summary>
		public string DeviceName { get; set; }
		public string DeviceId { get; set; }

		[MaxLength(20)]
		public string OsVersion { get; set; }

		[MaxLength(20)]
		public string DeviceIdiom { get; set; }


    }
}
