/*
 * Stores the app versions required on each platform, in plain and Aws pairs, with a reason text
 * and an optional creation time.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace LearnAzureBackend.Models
{
    public class AppInfo
    {
        [Key]
        public int Id { get; set; }

        public string AndroidRequiredVersion { get; set; }

        public string iOSRequiredVersion { get; set; }

        /// <summary>
        /// Has no setter, so reading it always returns AndroidRequiredVersion, and changing that
        /// property changes what this returns.
        /// </summary>
        public string AzureAndroidRequiredVersion => AndroidRequiredVersion;

        public string AzureiOSRequiredVersion => iOSRequiredVersion;

        public string AwsAndroidRequiredVersion { get; set; }

        public string AwsIOSRequiredVersion { get; set; }

        public string ReasonDescription { get; set; }

        public DateTime? CreatedAt { get; set; }
    }
}
