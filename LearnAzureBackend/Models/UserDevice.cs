/*
 * Links one device record, with its platform, OS version and idiom, to a profile through the
 * integer ProfileId; no navigation property is declared.
 */
using System.ComponentModel.DataAnnotations;

namespace LearnAzureBackend.Models
{
    public class UserDevice
    {
		[Key]
		public int Id { get; set; }

        public int ProfileId { get; set; }
 
		[MaxLength(20)] 
		public string Platform { get; set; }

		public string DeviceName { get; set; }
		public string DeviceId { get; set; }

		[MaxLength(20)]
		public string OsVersion { get; set; }

		[MaxLength(20)]
		public string DeviceIdiom { get; set; }
    }
}
