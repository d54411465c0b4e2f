/*
 * Input for recording a purchase, with most fields named as in Payment plus AppVersion; Email must
 * be a valid address, and ExamName, Price and DeviceId are required.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace LearnAzureBackend.Requests
{
    public class NewPaymentModel
    {
        /// <summary>
        /// EmailAddress accepts null, so it is Required that rejects a missing email.
        /// </summary>
        [EmailAddress]
        [Required(ErrorMessage = "Email is required")]
        public string Email { get; set; }

        [Required(ErrorMessage = "ExamName is required")]
        public string ExamName { get; set; }

        [Required(ErrorMessage = "Price is required")]
        public string Price { get; set; }

        public string Currency { get; set; }

        public string Country { get; set; }

        [Required(ErrorMessage = "DeviceId is required")]
        public string DeviceId { get; set; }
        
        public string OS { get; set; }
        
        public DateTime? PurchaseDate { get; set; }

        public string PurchaseId { get; set; }

        public string PurchaseToken { get; set; }

        public string PurchaseState { get; set; }

        public string PurchaseResultJson { get; set; }

        /// <summary>
        /// These flags are non-nullable, so a value the client leaves out binds as false.
        /// </summary>
        public bool WasConsumed { get; set; }

        public bool IsSubscription { get; set; }

        public string ProductId { get; set; }

        public string ProductInfoJson { get; set; }

        public string AppVersion { get; set; }
    }
}
