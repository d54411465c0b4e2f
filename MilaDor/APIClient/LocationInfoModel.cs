/*
 * Holds the country, language and IP address copied into auth and profile requests, each marked
 * with a 50-character maximum.
 */
using System.ComponentModel.DataAnnotations;

namespace MilaDor.APIClient
{
	public class LocationInfoModel
	{
		[MaxLength(50)]
		public string Country { get; set; }
		[MaxLength(50)]
		public string Language { get; set; }
		[MaxLength(50)]
		public string IP { get; set; }
	}
}
