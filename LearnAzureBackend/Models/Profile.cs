/*
 * Describes a registered user by contact, locale, login provider, launch counters and registration
 * times; Password and Token carry JsonIgnore, so Newtonsoft.Json leaves them out when it writes or
 * reads JSON.
 */
using Newtonsoft.Json;
using System;
using System.ComponentModel.DataAnnotations;

namespace LearnAzureBackend.Models
{
    public class Profile
    {
        [Key]
        public int ProfileId { get; set; }

        [MaxLength(80)]
		public string Email { get; set; }

        [JsonIgnore]
		[MaxLength(32)]
        public string Password { get; set; }

        [MaxLength(255)]
		public string FullName { get; set; }

		[MaxLength(20)]
		public string IP { get; set; }

		[MaxLength(50)]
		public string Country { get; set; }

		[MaxLength(50)]
		public string Language { get; set; }

		public DateTime? DateRegistered { get; set; }

		public DateTime? LastLaunch { get; set; }

        /// <summary>
        /// A plain int that starts at 0; nothing in this class increments it.
        /// </summary>
        public int TotalLaunches { get; set; }

        public string LoginProvider { get; set; }

		public string PictureUrl { get; set; }

        [JsonIgnore]
        public string Token { get; set; }
    }
}
