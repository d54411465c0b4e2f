using System;
using System.ComponentModel.DataAnnotations;

namespace LearnAzureBackend.Models
{
    /// <summary>
    /// One versioned content package per exam.
    /// </summary>
    public class ExamContent
    {
        [Key]
		public int Id { get; set; }

        [MaxLength(20)]
		public string ExamName { get; set; }

		// For android gets the Url location
		// For iOS indicator of device that needs to be synchronized
		public string Url { get; set; }

        public string Content { get; set; }

        [MaxLength(100)]
        public string Author { get; set; }

        public DateTime? CreatedAt { get; set; }

        [MaxLength(20)]
        public string Version { get; set; }
    }
}
