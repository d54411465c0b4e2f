/*
 * Returns a certificate image as a Base64 string.
 */
namespace LearnAzureBackend.Responses
{
    public class CertificateResponse
    {
        public string Base64Image { get; set; }
    }
}
