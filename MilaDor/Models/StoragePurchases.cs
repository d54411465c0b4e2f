/*
 * Keeps in-app purchase records in the local SQLite table in step with the server's payment
 * records. A new store purchase is written locally with a flag that says whether the server
 * already has it. SyncPurchasesWithServer imports server payments that are missing locally.
 * EnsurePaymentSavedOnServer resends one row still flagged as unsent and then sets the flag.
 * EnsureConsumableAcknowledged asks the store to consume one unconsumed purchase per call. The
 * local and server save methods clear PremiumAccess cache flags before writing.
 */
using SQLite;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using LearnAzureBackend;
using LearnAzureBackend.Models;
using LearnAzureBackend.Responses;
using MilaDor.DAL;
using MilaDor.Services;
using Newtonsoft.Json;

namespace MilaDor.Models
{
    public abstract class StoragePurchases
    {
        #region PRIVATE Methods 

        /// <summary>
        /// Exam is "AWS-ANY" for products that cover any exam, otherwise the active exam. If
        /// InsertRetry reports failure, an error naming the user's email is shown and nothing else
        /// is written.
        /// </summary>
        internal static void SavePurchaseInLocalDb(IAPService.PurchaseResult purchaseResult, IAPService.ProductInfo productInfo, bool isSavedOnServer)
        {
            Logger.Log("Saving NEW PAYMENT to local database...");

            PremiumAccess.ResetCacheFlags();

            if (!MainRepository.InsertRetry(new MainRepository.DbPurchase()
            {
                purchase_id = purchaseResult.PurchaseId,
                token = purchaseResult.Token,
                state = purchaseResult.State.ToString(),
                purchase_result_json = JsonConvert.SerializeObject(purchaseResult),
                product_info_json = JsonConvert.SerializeObject(productInfo),
                was_consumed = purchaseResult.WasConsumed,
                is_subscription = purchaseResult.IsSubscription,
                product_id = purchaseResult.PurchaseObject.ProductId,
                price = purchaseResult.Price,
                is_saved_on_server = isSavedOnServer,
                exam = productInfo.IsAnyExam ? "AWS-ANY" : StorageUsers.ActiveExamStr
            }))
            {
                App.Error($"Unable to save purchase in local database for {StorageUsers.Me.email}");
                return;
            }

            Logger.Log("NEW PAYMENT successfully saved in local database!");
        }

        /// <summary>
        /// Local rows are matched to server payments by product id only, so a server payment whose
        /// product already exists locally is skipped even if its other fields differ. Only the last
        /// insert error is kept and reported once, after the loop.
        /// </summary>
        internal static void SyncPurchasesWithServer(List<Payment> serverPayments)
        {
            // An empty server list returns before the local table is read.
            if (!serverPayments.Any())
                return;

            var localPayments = MainRepository.LocalPurchases.ToList();

            string error = null;
            var newPayments = false;
            foreach (var serverPayment in serverPayments)
            {
                var localPayment = localPayments.FirstOrDefault(p => p.product_id == serverPayment.ProductId);
                if (localPayment == null)
                {
                    newPayments = true;
                    var sqliterr = MainRepository.SafeInsert(new MainRepository.DbPurchase()
                    {
                        purchase_id = serverPayment.PurchaseId,
                        token = serverPayment.PurchaseToken,
                        state = serverPayment.PurchaseState,
                        purchase_result_json = serverPayment.PurchaseResultJson ?? "",
                        product_info_json = serverPayment.ProductInfoJson ?? "",
                        was_consumed = serverPayment.WasConsumed,
                        is_subscription = serverPayment.IsSubscription,
                        product_id = serverPayment.ProductId,
                        price = serverPayment.Price,
                        email = serverPayment.Email,
                        exam = serverPayment.ExamName,
                        is_saved_on_server = true
                    });
                    if (sqliterr != null)
                    {
                        error = sqliterr;
                    }
                }
            }
            if (error != null)
            {
                App.Error($"{error}");
            }
            else if (newPayments)
            {
                Logger.Log("Payments succesfully synced between server and local database...");
            }
        }

        /// <summary>
        /// Resends at most one unsent purchase for the exam per call; further unsent rows need more
        /// calls.
        /// </summary>
        [HandleExceptions]
        public static void EnsurePaymentSavedOnServer(string examName)
        {
            var localPurchase1 = MainRepository.LocalPurchases.FirstOrDefault(p => p.exam == examName && p.is_saved_on_server == false);
            if (localPurchase1 == null)
                return;

            Logger.Log($"EnsurePaymentSavedOnServer for {examName}...");

            PlatformDelegates.GetLanguageAndCountry();

            var purchaseResult = JsonConvert.DeserializeObject<IAPService.PurchaseResult>(localPurchase1.purchase_result_json);
            var productInfo = JsonConvert.DeserializeObject<IAPService.ProductInfo>(localPurchase1.product_info_json);
            // Errors are not shown here; a failed upload leaves the row flagged unsent for a later
            // retry.
            var success = SavePurchaseOnServer(purchaseResult, productInfo, false);
            if (success)
            {
                // Marks the first unsynced purchase for this exam, the row just sent.
                SetPurchaseSavedOnServer(examName);
                Logger.Log("EnsurePaymentSavedOnServer - done");
            }
        }

        /// <summary>
        /// Throws when no unsent purchase exists for the exam; the attribute turns the exception
        /// into an alert.
        /// </summary>
        [HandleExceptionsAlert(true)]
        internal static void SetPurchaseSavedOnServer(string activeExam)
        {
            var localPurchase = MainRepository.LocalPurchases.FirstOrDefault(p => p.exam == activeExam && p.is_saved_on_server == false);
            if (localPurchase == null)
            {
                throw new Exception($"{activeExam} purchase not found in local database. Try to restart the app to pull purchases from server.");
            }

            localPurchase.is_saved_on_server = true;
            MainRepository.UpdateRetryAsync(localPurchase);
        }

        /// <summary>
        /// Handles only the first unconsumed purchase per call. A false result is thrown and
        /// logged, so the row stays unconsumed and is tried again next time.
        /// </summary>
        public static async Task EnsureConsumableAcknowledged()
        {
            try
            {
                var p = MainRepository.LocalPurchases.FirstOrDefault(purchase => purchase.was_consumed == false);
                if (p != null)
                {
                    var consumed = await IAPService.ConsumePurchaseAsync(p.product_id, p.token);
                    if (consumed == true)
                    {
                        App.AlertDebug($"IAPService.ConsumePurchaseAsync returns TRUE");
                        p.was_consumed = true;
                        MainRepository._DB.Update(p);
                    }
                    else
                    {
                        throw new Exception("unexpected error");
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Unable to consume purchase", ex);
            }
        }

        

        

        /// <summary>
        /// Sends the purchase to the backend and returns true only when the response exists and
        /// IsSuccess is true; otherwise the response message, or a fallback text, becomes the
        /// exception message.
        /// </summary>
        public static bool SavePurchaseOnServer(IAPService.PurchaseResult purchase, IAPService.ProductInfo productInfo, bool showError = true)
        {
            try
            {
                Logger.Log("Saving NEW PAYMENT on server database...");

                PremiumAccess.ResetCacheFlags();

                PaymentResponse result = null;
                result = ApiService.NewPayment(purchase, productInfo);
                if (result == null || result.IsSuccess != true)
                    throw new Exception(result?.Message ?? "error on backend side");

                Logger.Log("NEW PAYMENT succesfully saved on server!");

                

                //Re-add the device in case it was deleted and developer cannot spot where it comes from
                if (!result.IsDeviceExists)
                {
                    ApiService.NewDevice();
                }

                

                return true;
            }
            catch (Exception ex)
            {
                // With showError false, as in EnsurePaymentSavedOnServer, failures are reported
                // only by the false return value.
                if (showError)
                {
                    App.Error($"Unable to save payment info on server - {ex.Message}.\r\n\r\nPlease restart the app.");
                }
                return false;
            }
        }
        #endregion PRIVATE Methods
    }
}
