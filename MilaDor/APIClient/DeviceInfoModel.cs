/*
 * Holds device details that the API client copies into registration, login, profile and contact
 * requests; MaxLength marks three fields at 20 characters, enforced only when validation runs.
 */
using System.ComponentModel.DataAnnotations;

namespace MilaDor.APIClient
{
	public class DeviceInfoModel
	{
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
