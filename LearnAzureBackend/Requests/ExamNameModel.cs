/*
 * Carries one exam name, capped at 20 characters like the stored ExamName fields.
 */
using System.ComponentModel.DataAnnotations;

namespace LearnAzureBackend.Requests
{
    public class ExamNameModel
    {
        [MaxLength(20)]
        public string ExamName { get; set; }
    }
}
