/*
 * Reports a fixed discount state: no discount, zero percent, and the IAPService default product
 * for both product queries. The method with an effect reads the pending local notifications and,
 * if ID 1001 is queued, cancels IDs 1000 through 1004 and logs the result; any exception is logged
 * and swallowed.
 */
namespace MilaDor.Services
{
    using MilaDor.DAL;




    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;

    using Xamarin.Essentials;
    using Xamarin.Forms;


    public static class Discounts
    {
        /// <summary>
        /// Values 500 to 506 do not overlap the IDs 1000 to 1004 that are cancelled below.
        /// </summary>
        public enum Days
        {
            Day0 = 500,
            Day1 = 501,
            Day3 = 502,
            Day5 = 503,
            Day7 = 504,
            Day9 = 505,
            Day11 = 506,
        }

        internal static void EvaluateTodayDiscount()
        {

        }
        internal static string GetDiscountMaxPriceProduct()
        {
            return IAPService.DefaultProduct;
        }
        internal static int GetDiscountPercent()
        {
            return 0;
        }

        internal static string GetDiscountProduct()
        {
            return IAPService.DefaultProduct;
        }
        internal static bool HasDiscount()
        {
            return false;
        }

        public static async Task CancelPreviousVersionNotifications()
        {
            try
            {
                var notifications = await LocalNotificationCenter.Current.GetPendingNotificationList();

                // Only a pending 1001 starts the cancel, so 1000 or 1002 to 1004 queued without it
                // stay pending.
                if (notifications.Any(nr => nr.NotificationId == 1001))
                {
                    var discountIDsList = new List<int>();
                    // Builds 1000 + i for i from 0 to 4, giving 1000, 1001, 1002, 1003 and 1004,
                    // so the ID checked above is among them.
                    for (int i = 0; i < 5; i++)
                    {
                        discountIDsList.Add(1000 + i);
                    }

                    var res = LocalNotificationCenter.Current.Cancel(discountIDsList.ToArray());
                    Logger.Log("Discount Push-Notifications CANCELLED: " + res.ToString().ToUpper());
                }
            }
            catch (Exception ex)
            {
                // The exception is not rethrown, so a caller awaiting this task sees it complete
                // normally.
                Logger.Error(msg: "", ex: ex);
            }
        }

        internal static void SetCurrentDiscountDay(Discounts.Days notificationId)
        {

        }
    }
}
