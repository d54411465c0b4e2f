/*
 * Wraps the cross-platform in-app billing plugin for a catalogue of exam products. The static
 * constructor picks the store product identifiers for the AWS or Azure edition and the current
 * platform. GetProductInfo connects, fetches those products and sorts them by their trailing
 * number. MakePurchase connects, buys one product and, on Android, finalizes and consumes it. Each
 * store call connects first and disconnects in a finally block, and failures come back as a
 * PurchaseResult or an empty list rather than as thrown exceptions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Plugin.InAppBilling;
using Xamarin.Essentials;
using Device = Xamarin.Forms.Device;
using MilaDor.Views;
using MilaDor.Services;

namespace MilaDor.Services
{
	public static class IAPService
	{
		/// <summary>
		/// The expression-bodied property reads CrossInAppBilling.Current again on every access
		/// instead of caching an instance.
		/// </summary>
		private static IInAppBilling _billing => CrossInAppBilling.Current;

        /// <summary>
        /// Set on the first failed connection in GetProductInfo and never cleared in this class, so
        /// only that first failure can raise an alert and later failures return quietly.
        /// </summary>
        private static bool _isConnectionErrorShown = false;

		/// <summary>
		/// The getter builds a new list on each access, so every caller gets its own list and can
		/// change it without affecting others.
		/// </summary>
		private static List<ProductInfo> _emptyList => new List<ProductInfo>();

		/// <summary>
		/// Carries the outcome of a purchase attempt: HasError separates failures from successes,
		/// and IsShowError tells the caller whether ErrorMessage is meant to be shown to the user.
		/// </summary>
		public class PurchaseResult
		{
			public PurchaseResult()
			{				
			}

			public string PurchaseId { get; set; }
			public string Token { get; set; }
			public PurchaseState State { get; set; }
			public InAppBillingPurchase PurchaseObject { get; set; }
            public bool WasConsumed { get; set; }
            public bool IsSubscription { get; set; }
			public bool HasError { get; set; }
			public bool IsShowError { get; set; }
			public string ErrorMessage { get; set; }
			public Exception ErrorException { get; set; }
			public string Price { get; set; }

			public static PurchaseResult CreateOnSuccess(InAppBillingPurchase purchase, bool wasConsumed)
			{
				return new PurchaseResult
				{
					PurchaseId = purchase.Id,
					Token = purchase.PurchaseToken,
					State = purchase.State,
					WasConsumed = wasConsumed,
					PurchaseObject = purchase
				};
			}

			/// <summary>
			/// Only four PurchaseError values get a user-facing message. Any other value leaves
			/// message null, so the result keeps the enum name as its text and has IsShowError
			/// false, letting callers skip the alert.
			/// </summary>
			public static PurchaseResult CreateOnBillingException(InAppBillingPurchaseException purchaseEx)
			{
				var message = (string)null;

				switch (purchaseEx.PurchaseError)
				{
					case PurchaseError.AppStoreUnavailable:
						message = "Currently the app store seems to be unavailable. Try again later.";
						break;
					case PurchaseError.BillingUnavailable:
						message = "Billing seems to be unavailable, please try again later.";
						break;
					case PurchaseError.PaymentInvalid:
						message = "Payment seems to be invalid, please try again.";
						break;
					case PurchaseError.PaymentNotAllowed:
						message = "Payment does not seem to be enabled/allowed, please try again.";
						break;
				}
				var result = CreateOnError(message, purchaseEx);
				// When message is null, CreateOnError has already built "Purchase failed. " plus
				// the exception text, and this step replaces it with the bare error code.
				if (string.IsNullOrWhiteSpace(message))
				{
					result.ErrorMessage = (purchaseEx.PurchaseError).ToString();
					result.IsShowError = false;
				}
				return result;
			}

			/// <summary>
			/// ErrorMessage defaults from the exception, and a non-null message overrides it. For
			/// example, CreateOnError(null, ex) with ex.Message "X" gives "Purchase failed. X". An
			/// empty string counts as non-null and would blank the text.
			/// </summary>
			public static PurchaseResult CreateOnError(string message = null, Exception ex = null)
			{
				var ret = new PurchaseResult
				{
					HasError = true,
					IsShowError = true,
					ErrorException = ex,
					ErrorMessage = ex != null ? $"Purchase failed. {ex.Message}" : "Purchase failed. Please try again later.",
				};
				if (message != null)
				{
					ret.ErrorMessage = message;
				}
				return ret;
			}
		}

		public class ProductInfo
		{
			public string LocalizedPrice { get; set; }
			public string ProductId { get; set; }
			public int Number { get; set; }
			public InAppBillingProduct BillingProductObj { get; set; }

            /// <summary>
            /// Plain substring test, so both "com.learnazure.app.azany30" and
            /// "com.learnaws.app.awsany" match; a null ProductId yields false.
            /// </summary>
            public bool IsAnyExam {
                get {
                    return ProductId?.Contains("any") ?? false;
                }
            } 

            public ProductInfo() { }

            public ProductInfo(InAppBillingProduct billingProduct)
			{
				BillingProductObj = billingProduct;
				LocalizedPrice = billingProduct.LocalizedPrice;
				ProductId = billingProduct.ProductId;
				// Number is the sort key GetProductInfo uses to order the products.
				Number = FromId(ProductId);
			}

			/// <summary>
			/// Keeps the run of digits at the end of the id. For example,
			/// "com.learnazure.app.consumable15" gives 15 and "az900.ios.2" gives 2. An id ending
			/// in a letter, such as "az900.ios", gives an empty string, TryParse fails, and the
			/// result is 0.
			/// </summary>
			private int FromId(string id)
			{
				if (int.TryParse(new string(id.Reverse().TakeWhile(char.IsNumber).Reverse().ToArray()), out int number))
					return number;
				return 0;
			}

			public override string ToString()
			{
				return LocalizedPrice;
			}
		}

        public static async Task<List<ProductInfo>> GetProductInfo()
		{
			try
			{
                var isConnected = await _billing.ConnectAsync(true);

				if (!isConnected)
				{
                    if(_isConnectionErrorShown)
                    {
                        return _emptyList;
                    }

                    _isConnectionErrorShown = true;

                    // If CheckInternet(false) returns false, the method returns before the store
                    // alert; the flag is already set, so no alert follows on later calls either.
                    if (!MilaDor.Views.OfflinePopup.CheckInternet(false))
                    {
                        return _emptyList; 
                    }

                    // Only iOS is named AppStore; every other platform is reported as GooglePlay.
                    var store = Device.RuntimePlatform == Device.iOS ? "AppStore" : "GooglePlay";
                    App.Error($"Couldn't connect to {store}. Please check your system settings.", "Oops!", "OK");
                    return _emptyList;
                }

                // With no identifiers, the store is not queried, and the finally block still
                // disconnects.
                if (Ids.Length == 0)
                {
                    return _emptyList;
                }

                var iterms = await _billing.GetProductInfoAsync(ItemType.InAppPurchase, Ids);

                // OrderBy is stable and ascending, so ids without trailing digits (Number 0) come
                // first in store order, followed by the rest, for example consumable2 before
                // consumable7 before consumable15.
                return iterms.Select(i => new ProductInfo(i)).OrderBy(i => i.Number).ToList();
            }
            catch (InAppBillingPurchaseException purchaseEx)
            {
                // Billing exceptions are logged, other exceptions are dropped silently, and both
                // fall through to the empty list below.
                Logger.Error("Unable to GetProductInfo()", purchaseEx);
            }
            catch (Exception)
            {                
            }
            finally
            {
                // Runs on every exit, including the early returns after a failed connection, so
                // the store is always asked to disconnect.
                await _billing.DisconnectAsync();
            }    
			return _emptyList;
		}

        public static async Task<PurchaseResult> MakePurchase(ProductInfo productInfo)
        {
            try
            {
                // Checked before connecting; the finally block still calls DisconnectAsync on this
                // path.
                if (!CrossInAppBilling.IsSupported)
                {
                    // Not supported on this platform...
                    return PurchaseResult.CreateOnError("Billing not supported on this platform", null);
                }

                // Connect to the store
                var connected = await _billing.ConnectAsync(true);
                if (!connected)
                {
                    // Couldn't connect
                    return PurchaseResult.CreateOnError("No connection to billing. Please try again later.", null);
                }

                // Try to purchase
                var productName = productInfo.ProductId;
                // Every product is bought as an in-app purchase item, never as a subscription.
                var purchase = await _billing.PurchaseAsync(productName, ItemType.InAppPurchase);

                // Possibility that a null came through.
                if (purchase == null)
                {
                    return PurchaseResult.CreateOnError("Purchase failed. Please try again later.", null);
                }

                var wasConsumed = false;

                // A failure while finalizing or consuming is only logged. The purchase is still
                // reported as a success, with WasConsumed false, so the caller can retry
                // consumption through ConsumePurchaseAsync using the returned token.
                try
                {
                    // On Android the purchase is finalized by transaction id and then consumed by
                    // product id and token. On other platforms no call is made and wasConsumed is
                    // simply set to true.
                    if (Device.RuntimePlatform == Device.Android)
                    {
                        await _billing.FinalizePurchaseAsync(purchase.TransactionIdentifier);

                        wasConsumed = await _billing.ConsumePurchaseAsync(purchase.ProductId, purchase.PurchaseToken);
                    }
                    else
                    {
                        wasConsumed = true;
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error("Consumable not consumed", ex);
                }

                return PurchaseResult.CreateOnSuccess(purchase, wasConsumed);
            }
            catch (InAppBillingPurchaseException purchaseEx)
            {
                // Store errors are mapped by error code; any other exception below is reported
                // with its own message.
                return PurchaseResult.CreateOnBillingException(purchaseEx);
            }
            catch (Exception ex)
            {
                return PurchaseResult.CreateOnError(null, ex);
            }
            finally
            {                
                await _billing.DisconnectAsync();
            }
        }

		/// <summary>
		/// Unlike the other store calls, this one neither connects nor disconnects itself. Any
		/// exception is logged and reported as false.
		/// </summary>
		public static async Task<bool> ConsumePurchaseAsync(string productId, string purchaseToken)
        {
            try
            {
                return await CrossInAppBilling.Current.ConsumePurchaseAsync(productId, purchaseToken);
            }
            catch (Exception ex)
            {
                Logger.Error("Unable to consume purchase - " + ex.Message, ex);
                return false;
            }
        }

        /// <summary>
        /// The iOS list differs from the Android list: its exam ids carry a ".ios" suffix and
        /// include extra products. On any other platform Ids is left unassigned.
        /// </summary>
        private static void FillLearnAzureProducts()
        {
            if (Device.RuntimePlatform == Device.Android)
            {
                Ids = new string[]
                {
                "com.learnazure.app.consumable2",
                "com.learnazure.app.consumable7",
                "com.learnazure.app.consumable15",
                "com.learnazure.app.consumable30",

                "com.learnazure.app.az900",
                "com.learnazure.app.ai900",
                "com.learnazure.app.az104",
                "com.learnazure.app.az204",
                "com.learnazure.app.az400",
                "com.learnazure.app.az305",
                "com.learnazure.app.az500",

                "com.learnazure.app.azany",
                "com.learnazure.app.azany30",
                "com.learnazure.app.azany50",
                "com.learnazure.app.azany70",
                "com.learnazure.app.azany100",


                "com.learnazure.app.dp900",
                "com.learnazure.app.dp203",
                "com.learnazure.app.sc900"
                };
            }

            if (Device.RuntimePlatform == Device.iOS)
            {
                Ids = new string[]
                {
                "com.learnazure.app.consumable2",
                "com.learnazure.app.consumable7",
                "com.learnazure.app.consumable15",
                "com.learnazure.app.consumable30",


                "com.learnazure.app.az900.ios",
                "com.learnazure.app.ai900.ios",
                "com.learnazure.app.az104.ios",
                "com.learnazure.app.az204.ios",
                "com.learnazure.app.az400.ios",
                "com.learnazure.app.az305.ios",
                "com.learnazure.app.az500.ios",

                "com.learnazure.app.az900.ios.2",
                "com.learnazure.app.az104.ios.2",

                "com.learnazure.app.azany.ios",
                "com.learnazure.app.azany.ios.2",
                "com.learnazure.app.azany30.ios",
                "com.learnazure.app.azany50.ios",
                "com.learnazure.app.azany70.ios",
                "com.learnazure.app.azany100.ios",

                "com.learnazure.app.dp203.ios",

                "com.learnazure.app.sc900.ios",
                "com.learnazure.app.dp900.ios",

                "com.learnazure.app.az700.ios",
                "com.learnazure.app.exam1.ios",
                "com.learnazure.app.exam2.ios",
                "com.learnazure.app.exam3.ios",
                "com.learnazure.app.exam4.ios"
                };
            }
        }

        /// <summary>
        /// Filled once by the static constructor and read by GetProductInfo as the product query
        /// list; being public and writable, it can be replaced from outside.
        /// </summary>
        public static string[] Ids;

        /// <summary>
        /// Both branches assign the same seven identifiers.
        /// </summary>
        private static void FillLearnAwsProducts()
        {
            if (Device.RuntimePlatform == Device.Android)
            {
                Ids = new string[]
                {                
                "com.learnaws.app.clfc01",

                "com.learnaws.app.saac03",

                "com.learnaws.app.dvac02",

                "com.learnaws.app.sapc02",

                "com.learnaws.app.dopc02",            

                "com.learnaws.app.soac02",

                "com.learnaws.app.awsany"
                };
            }

            if (Device.RuntimePlatform == Device.iOS)
            {
                Ids = new string[]
                {
                "com.learnaws.app.clfc01",

                "com.learnaws.app.saac03",

                "com.learnaws.app.dvac02",

                "com.learnaws.app.sapc02",

                "com.learnaws.app.dopc02",            

                "com.learnaws.app.soac02",

                "com.learnaws.app.awsany"
                };
            }
        }

        public const string AnyExam = "AWS-ANY";
        /// <summary>
        /// Evaluated on every access from App.IsAWS; each value is a substring of the matching
        /// edition's "any" product id.
        /// </summary>
        public static string DefaultProduct => App.IsAWS ? "awsany" : "azany";

        /// <summary>
        /// Runs before the class is first used, so Ids is set before GetProductInfo reads it.
        /// App.IsAWS is read only here, so a later change does not switch the product list.
        /// </summary>
        static IAPService()
        {
            if (App.IsAWS) FillLearnAwsProducts(); else FillLearnAzureProducts();
        } 
	}
}
