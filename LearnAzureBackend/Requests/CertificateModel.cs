/*
 * Asks for a certificate by email, exam, user name and a date given as text.
 */
namespace LearnAzureBackend.Requests
{
    public class CertificateModel
    {
        public string Email { get; set; }

        public string ExamName { get; set; }

        public string UserName { get; set; }

        public string Date { get; set; }
    }
}
