/*
 * Input for exam content, where exam name and version are required and capped at 20 characters,
 * and AuthorEmail must be a valid address if it is given.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace LearnAzureBackend.Requests
{
    public class UpdateLibraryModel
    {
        [EmailAddress]
        public string AuthorEmail { get; set; }

        [Required(ErrorMessage = "ExamName is required")]
        [MaxLength(20)]
        public string ExamName { get; set; }

        public string Url { get; set; }

        public string Content { get; set; }
        
        public DateTime? CreatedAt { get; set; }
        
        [Required(ErrorMessage = "Version is required")]
        [MaxLength(20)]
        public string Version { get; set; }
    }
}
