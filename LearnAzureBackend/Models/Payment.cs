/*
 * Records one purchase: the buyer's email, the exam, the price, and store data such as the
 * purchase id, token, state and raw JSON, plus consumption and subscription flags.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace LearnAzureBackend.Models
{
    public class Payment
    {
        public int Id { get; set; }

        [MaxLength(100)]
        public string Email { get; set; }

        [MaxLength(20)]
		public string ExamName { get; set; }

		[MaxLength(20)]
		public string Currency { get; set; }

		[MaxLength(80)]
		public string Country { get; set; }

        public DateTime? PurchaseDate { get; set; }

        public string OS { get; set; }

        public string DeviceId { get; set; }

        public string PurchaseId { get; set; }

        public string PurchaseToken { get; set; }

        public string PurchaseState { get; set; }

        public string PurchaseResultJson { get; set; }

        public string ProductInfoJson { get; set; }

        /// <summary>
        /// Both flags are non-nullable and default to false when never set.
        /// </summary>
        public bool WasConsumed { get; set; }

        public bool IsSubscription { get; set; }

        public string ProductId { get; set; }

        /// <summary>
        /// The price is kept as text, not a number, so no parsing or rounding happens here.
        /// </summary>
        public string Price { get; set; }
    }
}
