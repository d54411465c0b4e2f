// Stand-in for Plugin.StoreReview (not served here; there is no app store on this machine): the
// review page that would open is printed.
using System;

namespace Plugin.StoreReview
{
    public class StoreReviewImplementation
    {
        public void OpenStoreReviewPage(string appId) => Console.WriteLine($"[store] review page {appId}");
    }

    public static class CrossStoreReview
    {
        public static StoreReviewImplementation Current { get; } = new StoreReviewImplementation();
    }
}
