/*
 * Input for a contact message, where Email and Message are required, each with its own error text,
 * and the device fields are optional.
 */
using System.ComponentModel.DataAnnotations;

namespace LearnAzureBackend.Requests
{
    public class ContactUsModel
    {
        [Required(ErrorMessage = "Email is required")]
        public string Email { get; set; }

        [Required(ErrorMessage = "Message is required")]
        public string Message { get; set; }

		/// <summary>
		/// MaxLength here and on OsVersion and DeviceIdiom only caps the length, so null still
		/// passes.
		/// </summary>
		[MaxLength(20)]
		public string Manufacturer { get; set; }

		public string DeviceName { get; set; }
		public string DeviceId { get; set; }

		[MaxLength(20)]
		public string OsVersion { get; set; }

		[MaxLength(20)]
		public string DeviceIdiom { get; set; }
        
		public string AppVersion { get; set; }
    }
}
