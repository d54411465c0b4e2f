/*
 * Sells exam access through in-app purchases in a popup that offers either the single active exam
 * or all exams. ShowAsync creates one popup at a time, stores it in _activePopup, pushes it, loads
 * prices and selects the all-exams tab. Prices come from a static product cache filled by
 * GetProductInfos, and FillPrices matches products to the discount id and the active exam name.
 * The tab buttons switch _selectedProduct, and Pay_Clicked buys it through BuyPremiumCommand,
 * which saves, logs and tracks the result, unlocks content and closes the popup.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using MilaDor.Services;
using static MilaDor.Services.PremiumAccess;
using MilaDor.Models;
using System.Text;
using static MilaDor.Services.IAPService;
using Microsoft.AppCenter.Crashes;
using Rg.Plugins.Popup.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static MilaDor.AC;
using static MilaDor.Services.PlatformDelegates;

namespace MilaDor.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BuyExamPopup : Rg.Plugins.Popup.Pages.PopupPage
    {
        /// <summary>
        /// The popup currently shown; ShowAsync checks it against the popup stack to avoid opening
        /// a second one, and Hide and HideAsync clear it.
        /// </summary>
        public static BuyExamPopup _activePopup;
        /// <summary>
        /// The product Pay buys; FillPrices and SetActiveTab point it at either _allExamsProduct or
        /// _oneExamProduct.
        /// </summary>
        private ProductInfo _selectedProduct = new ProductInfo();
        private ProductInfo _oneExamProduct = new ProductInfo();
        private ProductInfo _allExamsProduct = new ProductInfo();
        /// <summary>
        /// Supplies the crossed-out price in the discount view; stays null when no product id
        /// contains the max-price substring.
        /// </summary>
        private ProductInfo _maxPriceProduct = new ProductInfo();
        /// <summary>
        /// Collects the close action and checkout outcome, sent through TrackPayment on a
        /// background tap and after each purchase attempt.
        /// </summary>
        private PaymentTrackingData _trackingData = new PaymentTrackingData();
        private bool _gotoMainOnSuccess = false;
        /// <summary>
        /// When true, FillPrices stops before resolving the single-exam product, so _oneExamProduct
        /// stays an empty ProductInfo.
        /// </summary>
        private bool _isAllExamsOnly = false;

        public BuyExamViewModel ViewModel { get; }

        //============================================================
        public BuyExamPopup()
        {
            InitializeComponent();

            // The same view model instance is both exposed and bound, so XAML bindings and
            // code-behind change the same values.
            BindingContext = ViewModel = new BuyExamViewModel();
        }

        //============================================================
        [HandleExceptions]
        protected override void OnAppearing()
        {
            // ShowAsync also awaits FillPrices after pushing, so prices are filled twice; once the
            // cache holds products, the second call reads the cached list.
            Xamarin.Forms.Device.BeginInvokeOnMainThread(async () =>
            {
                await FillPrices();
            });
        }

        //============================================================
        public static async Task InitPrices()
        {
            // Warms the static cache without an offline popup; the returned list is discarded here
            // but stays in _cachedProductInfo.
            await GetProductInfos(isShowOfflinePopup:false);
        }

        //============================================================
        public static Task Show(PremiumFeature premiumFeature, bool gotoMainOnSuccess = false, bool allExamsOnly = false)
        {
            // The argument order differs from ShowAsync, where allExamsOnly comes before
            // gotoMainOnSuccess, so this positional call must keep the swap.
            return ShowAsync(premiumFeature, allExamsOnly, gotoMainOnSuccess);
        }

        //============================================================
        private static string FeatureToString(PremiumFeature premiumFeature)
        {
            // Gives the feature text shown in the popup; an unlisted feature throws
            // ArgumentException, which ShowAsync catches and reports as "Unable to open popup".
            switch (premiumFeature)
            {
                case PremiumFeature.ExamSimulator:
                    return "exam simulator";
                case PremiumFeature.ProgressTracker:
                    return "progress tracker";
                case PremiumFeature.Quizzes:
                    return "knowledge validation quizzes";
                case PremiumFeature.Profile:
                    return "unlimited access";
                default:
                    throw new ArgumentException(nameof(premiumFeature));
            }
        }

        //============================================================
        public static void ShowInUiThread(PremiumFeature premiumFeature)
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                await Show(premiumFeature);
            });
        }

        //============================================================
        public static void Hide()
        {
            try
            {
                // Clearing the reference first lets ShowAsync open a new popup even while the pop
                // below is still running.
                _activePopup = null;
                if (PopupNavigation.Instance.PopupStack.Count != 0)
                {
                    // The pop is started but not awaited and its errors are swallowed; HideAsync
                    // is the awaited form that reports errors.
                    PopupNavigation.Instance.PopAllAsync();
                }
            }
            catch
            {
                // Ignore exception on logic error
            }
        }

        //============================================================
        public static async Task HideAsync()
        {
            _activePopup = null;
            if (PopupNavigation.Instance.PopupStack.Count != 0)
            {
                try
                {
                    await PopupNavigation.Instance.PopAllAsync();
                }
                catch (Exception ex)
                {
                    // Errors go to App Center crash tracking instead of propagating, so the close
                    // button handler does not throw.
                    Crashes.TrackError(ex);
                }
            }
        }

        //============================================================
        protected override bool OnBackgroundClicked()
        {
            // A background tap records its close reason and sends the tracking data before hiding.
            _trackingData.CloseAction = "Background Clicked";
            TrackPayment(_trackingData);
            Hide();

            return base.OnBackgroundClicked();
        }

        //============================================================
        private ProductInfo GetInAppPurchaseByExamAndCountry(List<ProductInfo> products, string examName)
        {
            try
            {
                // Products are matched by substring of their id, so one exam name can match
                // several products.
                var ips = products.Where(p => p.ProductId.Contains(examName)).ToList();
                // For "AWS-ANY" the list is narrowed to ids ending with the name or name plus
                // ".2"; on iOS the name first gets ".ios", so "AWS-ANY.ios" and "AWS-ANY.ios.2"
                // match. If nothing ends that way, the substring matches are kept.
                if (examName == "AWS-ANY")
                {
                    if (Device.RuntimePlatform == Device.iOS)
                    {
                        examName += ".ios";
                    }

                    var awsMatches = ips.Where(p => p.ProductId.EndsWith(examName) || p.ProductId.EndsWith(examName + ".2"));
                    if (awsMatches.Any())
                    {
                        ips = awsMatches.ToList();
                    }
                }

                if (ips.Count == 0)
                {
                    // With no match, the catch repeats the substring search with First, which
                    // finds nothing either and throws InvalidOperationException; FillPrices shows
                    // its generic "Unable to find" message for it.
                    throw new InvalidOperationException();
                }

                var firstIp = ips[0];
                if (ips.Count == 1)
                {
                    return firstIp;
                }

                // A ".2" product is the alternative for US users. With ids "a.clfc01" and
                // "a.clfc01.2", US users get the ".2" one and others the first. If the first match
                // already ends in ".2", it is returned for everyone.
                var secondIp = ips.FirstOrDefault(p => p.ProductId.EndsWith(".2"));
                if (secondIp == null || firstIp == secondIp)
                {
                    return firstIp;
                }

                var countryInfo = GetLanguageAndCountry();
                var countryFromLanguage = countryInfo?.Country;
                var countryFromRegion = RegionInfo.CurrentRegion?.TwoLetterISORegionName;
                var countryFromCountryCode = countryInfo?.CountryCode;
                // Any one of the region, country code or language country counting as the United
                // States is enough to pick the ".2" product.
                if (countryFromRegion == "US" || countryFromCountryCode == "US" || countryFromLanguage == "United States")
                {
                    return secondIp;
                }

                return firstIp;
            }
            catch
            {
                return products.First(p => p.ProductId.Contains(examName));
            }
        }

        //============================================================
        private async void Pay_Clicked(object sender, EventArgs e)
        {
            // Tabs are hidden during the purchase so the selected product cannot change
            // mid-purchase; the previous visibility is restored in finally along with IsBusy.
            var isPlansTabVisible = ViewModel.IsPlansTabsVisible;
            try
            {
                ViewModel.IsBusy = true;
                ViewModel.IsPlansTabsVisible = false;

                await BuyPremiumCommand();
            }
            catch (Exception ex)
            {
                App.Error($"Unable to process purchase - {ex.Message}", "Oops!", "OK");
            }
            finally
            {
                ViewModel.IsBusy = false;
                ViewModel.IsPlansTabsVisible = isPlansTabVisible;
            }
        }

        //============================================================
        [HandleExceptionsAlert]
        private void PlanButton_Clicked(object sender, EventArgs e)
        {
            // IsBusy is set by Pay_Clicked, so this button does nothing while a purchase runs.
            if (ViewModel.IsBusy)
            {
                return;
            }

            // The close action is only stored in _trackingData; this handler does not send it.
            _trackingData.CloseAction = "Purchased Another Exam";
            Hide();
        }

        //============================================================
        private async void Close_Clicked(object sender, EventArgs e)
        {
            await HideAsync();
        }

        //============================================================
        private async void ToC_Tapped(object sender, EventArgs e)
        {
            try
            {
                await Xamarin.Essentials.Launcher.OpenAsync(App.TocUrl);
            }
            catch (Exception ex)
            {
                // Link launch failures are shown only in debug builds and are otherwise ignored.
                if (App.IsDebug)
                {
                    App.Alert(ex.Message, "Information", "OK");
                }
            }
        }

        /// <summary>
        /// Shared by every popup instance; an empty or null cache counts as not loaded, so the next
        /// call fetches again.
        /// </summary>
        static List<IAPService.ProductInfo> _cachedProductInfo = new List<IAPService.ProductInfo>();

        static async Task<List<IAPService.ProductInfo>> GetProductInfos(bool isShowOfflinePopup) {
            // The connectivity check comes before the cache, so even cached prices are unavailable
            // offline and null is returned.
            if(!OfflinePopup.CheckInternet(isShowOfflinePopup))
                return null;

            if(_cachedProductInfo != null && _cachedProductInfo.Count > 0)
                return _cachedProductInfo;

            // On UWP an empty list is returned without caching, which FillPrices then reports as
            // no purchases found.
            if(Device.RuntimePlatform == Device.UWP)
                return new List<IAPService.ProductInfo>();

            _cachedProductInfo = await IAPService.GetProductInfo();
            return _cachedProductInfo;
        }

        public static async Task InitPricesCache() {
            try {
                // When offline, GetProductInfos returns null and the cache becomes null; the null
                // check in GetProductInfos then makes the next call fetch again.
                _cachedProductInfo = await GetProductInfos(false);
            } catch(Exception exc) {
                Logger.Error("Unable to load products info and prices", exc);
            }
        }

        public static async Task ShowAsync(PremiumFeature premiumFeature, bool allExamsOnly = false, bool gotoMainOnSuccess = false) {
            try {
                // Returns without showing anything if the active popup is still on the popup
                // stack.
                if(_activePopup != null && PopupNavigation.Instance.PopupStack.Contains(_activePopup))
                    return;

                if(!OfflinePopup.CheckInternet(true))
                    return;

                var popup = new BuyExamPopup();
                popup.ViewModel.FeatureString = FeatureToString(premiumFeature);
                // Restricting to all exams hides the plan tabs and starts on the all-exams tab.
                popup.ViewModel.IsPlansTabsVisible = !allExamsOnly;
                popup._isAllExamsOnly = allExamsOnly;
                popup.ViewModel.ActiveExamName = StorageUsers.ActiveExamStr;
                popup.ViewModel.IsAllExamsTabActive = allExamsOnly;
                popup._gotoMainOnSuccess = gotoMainOnSuccess;

                _activePopup = popup;

                await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(_activePopup);
                // Prices are filled before SetActiveTab so the all-exams product is resolved when
                // the tab reads its price; SetActiveTab(true) selects the all-exams tab in every
                // case.
                await _activePopup.FillPrices();
                popup.SetActiveTab(true);
                popup = null;
            } catch(Exception exc) {
                App.Error("Unable to open popup - " + exc.Message);
            }
        }

        async Task FillPrices() {
            try {
                ViewModel.IsBusy = true;

                var productInfo = await GetProductInfos(true);
                if(productInfo == null || productInfo.Count == 0)
                    throw new ArgumentException("Could not connect to app store or no in-app purchases found");

                var discountProduct = Discounts.GetDiscountProduct();
                var anyMaxSubstr = Discounts.GetDiscountMaxPriceProduct();

                // The all-exams product is picked by the current discount product id, so a
                // discount changes which product is sold; it starts as the selected product.
                _selectedProduct = _allExamsProduct = GetInAppPurchaseByExamAndCountry(productInfo, discountProduct);
                _maxPriceProduct = productInfo.FirstOrDefault(p => p.ProductId.Contains(anyMaxSubstr));
                ViewModel.Price = _selectedProduct?.LocalizedPrice ?? "No connection with store";

                if(_isAllExamsOnly)
                    return;

                // The active exam is lowercased and stripped of hyphens to match product ids;
                // "CLF-C02" becomes "clfc02", which is then sold as the "clfc01" product.
                var productName = StorageUsers.ActiveExamStr.Replace("-", "").ToLower();
                if(productName == "clfc02")
                    productName = "clfc01";

                _oneExamProduct = GetInAppPurchaseByExamAndCountry(productInfo, productName);
            }
            catch(ArgumentException exc) {
                await App.ErrorAsync(exc.Message, "Oops!", "OK", exc);
            }
            catch(Exception exc) {
                await App.ErrorAsync(
                    $"Unable to find correct In-App purchase. Try again later.", "Oops!", "OK", exc
                );
            }
            finally { ViewModel.IsBusy = false; }
        }

        void ScrollToBottom() {
            Device.BeginInvokeOnMainThread(async () => {
                try {
                    // Android scrolls by the panel's height; other platforms wait 10 ms and then
                    // scroll to the panel's end. Scroll errors are ignored.
                    if(Device.RuntimePlatform == Device.Android) {
                        await _rootScroll.ScrollToAsync(0d, _rootPanel.Height, true);
                        return;
                    }

                    await Task.Delay(10);
                    await _rootScroll.ScrollToAsync(_rootPanel, ScrollToPosition.End, true);
                } catch {

                }
            });
        }

        void InitDiscountView(bool allExams) {
            // The crossed-out price and "Best Offer" header appear only on the all-exams tab when
            // a discount exists; "$100" is used when no max-price product was found.
            var isShowDiscount = allExams && Discounts.HasDiscount();
            ViewModel.MaxPrice = _maxPriceProduct?.LocalizedPrice ?? "$100";
            ViewModel.IsShowMaxPrice = isShowDiscount;
            ViewModel.Header = isShowDiscount ? "Best Offer" : "Upgrade Now!";
        }

        /// <summary>
        /// Marks the active tab by swapping the two buttons' colors and switches the selected
        /// product and displayed price to match.
        /// </summary>
        void SetActiveTab(bool isAllExams) {
            ViewModel.IsAllExamsTabActive = isAllExams;
            if(isAllExams) {
                InitDiscountView(true);
                _buttonAllExams.BackgroundColor = _buttonAllExams.BorderColor = Theme.MainColor;
                _buttonAllExams.TextColor = Color.White;
                _buttonOnly.BackgroundColor = _buttonOnly.BorderColor = Color.White;
                _buttonOnly.TextColor = Theme.MainColor;
                _selectedProduct = _allExamsProduct;
                ViewModel.Price = _selectedProduct.LocalizedPrice;
                return;
            }

            InitDiscountView(false);
            _buttonOnly.BackgroundColor = _buttonOnly.BorderColor = Theme.MainColor;
            _buttonOnly.TextColor = Color.White;
            _buttonAllExams.BackgroundColor = _buttonAllExams.BorderColor = Color.White;
            _buttonAllExams.TextColor = Theme.MainColor;
            _selectedProduct = _oneExamProduct;
            ViewModel.Price = _selectedProduct.LocalizedPrice;
        }

        void FillTrackingData(
            IAPService.ProductInfo productInfo, IAPService.PurchaseResult result, 
            string price, bool isSuccess
        ) {
            // A failed checkout records payment state "Unknown"; the time is UTC and the country
            // is the region's display name.
            _trackingData.CheckoutResult = isSuccess ? "Success" : "Error";
            _trackingData.CheckoutResultMessage = result.ErrorMessage ?? "";
            _trackingData.Currency = productInfo.BillingProductObj?.CurrencyCode ?? "";
            _trackingData.LocalizedPrice = price;
            _trackingData.ProductId = productInfo.ProductId;
            _trackingData.PaymentState = isSuccess ? result.State.ToString() : "Unknown";
            _trackingData.Time = DateTime.Now.ToUniversalTime().ToString();
            _trackingData.Country = System.Globalization.RegionInfo.CurrentRegion.DisplayName;
            _trackingData.CloseAction = "Checkout";
        }

        void LogPayment(AC.PaymentTrackingData trackingData) {
            var props = trackingData.ToPropsList();
            // The user's email is added to the logged properties, one "name = value" line each.
            props.Add(("Email", StorageUsers.Me.email));

            var payStr = new StringBuilder();
            payStr.AppendLine("NEW PAYMENT ATTEMPT: ");
            foreach(var prop in props)
                payStr.AppendLine($"\t{prop.Item1} = {prop.Item2}");

            payStr.AppendLine();
            Logger.Log(payStr.ToString(), level: "INFO");
        }

        void OnTabButtonClicked(object sender, EventArgs e) {
            // Only the single-exam button selects that tab; any other sender selects all exams.
            if((Button)sender == _buttonOnly) {
                SetActiveTab(false);
                return;
            }

            SetActiveTab(true);
        }

        async Task BuyPremiumCommand() {
            // The price is captured before buying so the result and tracking show the price
            // offered when the purchase began.
            var localizedPrice = _selectedProduct.LocalizedPrice;

            await StoragePurchases.EnsureConsumableAcknowledged();

            var result = await IAPService.MakePurchase(_selectedProduct);

            result.Price = localizedPrice;
            if(result.HasError) {
                if(result.IsShowError)
                    await App.AlertAsync(result.ErrorMessage, "Oops!", "OK");
            } else {
                // The server save result is passed to the local save, so the local record reflects
                // whether the server accepted the purchase.
                ResetCacheFlags();

                var isSaved = StoragePurchases.SavePurchaseOnServer(result, _selectedProduct, true);
                StoragePurchases.SavePurchaseInLocalDb(result, _selectedProduct, isSaved);

                if(Device.RuntimePlatform == Device.Android)
                    await App.AlertAsync("Thank you for purchase!", "Well done!", "You're welcome");
            }

            // Tracking and logging run for both successful and failed purchases.
            var isSuccess = !result.HasError;

            FillTrackingData(_selectedProduct, result, localizedPrice, isSuccess);
            LogPayment(_trackingData);
            AC.TrackPayment(_trackingData);

            // On success, tests are unlocked, notifications and push segment are updated, and the
            // popup closes before any navigation to the main exams page.
            if(isSuccess) {
                LearnStorage.UnlockTests();
                Theme.OnExamBought();

                await Discounts.CancelPreviousVersionNotifications();

                StorageNotifications.EnsureUserSegmentSetForPushes(true);

                await HideAsync();

                if(_gotoMainOnSuccess)
                    AppShell.GotoMain("//main/exams", false);
            }
        }
    }
}
