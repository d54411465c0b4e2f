using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using MilaDor.Services;
using MilaDor.Services.IAPService;
using Microsoft.AppCenter.Crashes;
using Rg.Plugins.Popup.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static AC;
using static MilaDor.Services.PlatformDelegates;

namespace MilaDor.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BuyExamPopup : Rg.Plugins.Popup.Pages.PopupPage
    {
        public static BuyExamPopup _activePopup;
        private ProductInfo _selectedProduct = new ProductInfo();
        private ProductInfo _oneExamProduct = new ProductInfo();
        private ProductInfo _allExamsProduct = new ProductInfo();
        private ProductInfo _maxPriceProduct = new ProductInfo();
        private PaymentTrackingData _trackingData = new PaymentTrackingData();
        private bool _gotoMainOnSuccess = false;
        private bool _isAllExamsOnly = false;

        public BuyExamViewModel ViewModel { get; }

        //============================================================
        public BuyExamPopup()
        {
            InitializeComponent();

            BindingContext = ViewModel = new BuyExamViewModel();
        }

        //============================================================
        [HandleExceptions]
        protected override void OnAppearing()
        {
            Xamarin.Forms.Device.BeginInvokeOnMainThread(async () =>
            {
                await FillPrices();
            });
        }

        //============================================================
        public static async Task InitPrices()
        {
            await GetProductInfos(isShowOfflinePopup:false);
        }

        //============================================================
        private static async Task<List<ProductInfo>> GetProductInfos(bool isShowOfflinePopup = false)
        {
            var products = await App.IapService.GetProductInfo();
            if (products == null || products.Count == 0)
            {
                var userProfile = await MilaDor.Services.UserProfileService.GetFromDatabase();
                // The network dialog is skipped only when the call comes from Show and the stored
                // profile has AreDetailsVisible set to false. A null profile still shows the
                // dialog, and so do all InitPrices calls.
                if (!(isShowOfflinePopup && userProfile?.AreDetailsVisible == false))
                {
                    if (await App.Confirm("Oops", "There is a problem with your network connection or the Google Play service is temporarily unavailable.\nWould you like to try again?", "Retry", "Cancel"))
                    {
                        // Try again
                        products = await GetProductInfos();
                    }
                }
            }

            // Exam codes valid also for IPad if exists in list (except AWS)
            var examCodes = CertificationProvider.GetAvailableExamNames();
            // On iOS, only the combined product and the products whose id contains an available
            // exam code are kept. AWS is removed from the codes first, so AWS products survive
            // only when their id also contains "All-exams".
            if (Xamarin.Forms.Device.RuntimePlatform == Xamarin.Forms.Device.iOS)
            {
                examCodes.Remove("AWS");
                // The null-conditional keeps a null list null instead of throwing when no products
                // were loaded.
                products = products?.Where(p => p.ProductId.Contains("All-exams") || examCodes.Any(c => p.ProductId.Contains(c))).ToList();
            }

            return products;
        }

        //============================================================
        public static async Task Show(PremiumFeature premiumFeature, bool gotoMainOnSuccess = false, bool allExamsOnly = false)
        {
            // Any open popup is closed first, so at most one purchase popup is pushed.
            Hide();

            var popup = new BuyExamPopup
            {
                _gotoMainOnSuccess = gotoMainOnSuccess,
                _isAllExamsOnly = allExamsOnly || ShowAllExamsOnly
            };

            // This must run before SetActiveTab. With one or fewer available certificates it
            // forces _isAllExamsOnly to true, and SetActiveTab then reads that updated flag.
            popup.InitDiscountView(popup._isAllExamsOnly);

            App.LogActivity($"{App.UserProfile.Name} hit payment popup from feature '{FeatureToString(premiumFeature)}'");

            var products = await GetProductInfos(isShowOfflinePopup: true);
            // If there are no products, the popup is never pushed, and the caller gets no signal
            // beyond an early return.
            if (products == null || products.Count == 0)
            {
                return;
            }

            // Any id without "All" counts as the single-exam product. The combined product must
            // contain "All-". Either can be null if no id matches.
            popup._oneExamProduct = products.FirstOrDefault(p => !p.ProductId.Contains("All"));
            popup._allExamsProduct = products.FirstOrDefault(p => p.ProductId.Contains("All-"));
            // The higher-priced of the two products by PriceAmountMicros. For example, 9990000
            // beats 4990000.
            popup._maxPriceProduct = new List<ProductInfo> { popup._oneExamProduct, popup._allExamsProduct }.OrderByDescending(p => p.PriceAmountMicros).First();

            popup._trackingData = new PaymentTrackingData() { FeatureSource = FeatureToString(premiumFeature) };

            popup.SetActiveTab(popup._isAllExamsOnly);

            var popupNavigation = PopupNavigation.Instance;
            // The popup was just created, so this guards against a double push only if the same
            // instance is already on the stack.
            if (!popupNavigation.PopupStack.Contains(popup))
            {
                await popupNavigation.PushAsync(popup);
            }
        }

        //============================================================
        [HandleExceptions]
        private void InitDiscountView(bool allExams)
        {
            if (ShowAllExamsOnly)
            {
                ButtonsPanel.IsVisible = false;
                AllExamsTab.IsVisible = true;
            }
            else
            {
                var availableExams = CertificationProvider.GetAvailableCertificates(false).Count;
                if (availableExams <= 1)
                {
                    OnlyExamDiscountLabel.IsVisible = false;
                    AllExamsDiscountLabel.IsVisible = false;

                    _isAllExamsOnly = true;
                    ButtonsPanel.IsVisible = false;
                    AllExamsTab.IsVisible = true;
                }
                else
                {
                    var discount = $"{SaveConstants.ALL_TO_ONE_PAYMENTS_RATIO} Exams";
                    OnlyExamDiscountLabel.IsVisible = !allExams;
                    OnlyExamDiscountLabel.Text = "SAVE" + Environment.NewLine + discount;
                    AllExamsDiscountLabel.IsVisible = allExams;
                    AllExamsDiscountLabel.Text = "SAVE" + Environment.NewLine + discount;
                    ButtonsPanel.IsVisible = true;
                    AllExamsTab.IsVisible = false;
                }

                if (Device.RuntimePlatform == Device.iOS)
                {
                    AllExamsTab.IsVisible = false;
                }
            }
        }

        //============================================================
        [HandleExceptions]
        private void SetActiveTab(bool isAllExams)
        {
            _selectedProduct = isAllExams ? _allExamsProduct : _oneExamProduct;
            // Trailing zero cents are dropped for display. For example, "$9.00" becomes "$9" and
            // "9,00 €" becomes "9 €".
            PaymentButton.Text = $"{AppResources.Purchase} {_selectedProduct.Price.Replace(".00", "").Replace(",00", "")}";

            if (Device.RuntimePlatform == Device.iOS)
            {
                // On iOS the combined product keeps its full price string, while a single exam
                // gets the shortened form.
                var priceText = _selectedProduct.ProductId.Contains("All") ? _selectedProduct.Price : _selectedProduct.Price.Replace(".00", "").Replace(",00", "");
                ButtonIosPrice.Text = $"(The cost is {priceText})";
            }

            _buttonOnly.IsChecked = !isAllExams;
            _buttonAllExams.IsChecked = isAllExams;
        }

        //============================================================
        private static string FeatureToString(PremiumFeature premiumFeature)
        {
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
                    // Any feature not listed here throws, and this is reached from Show before
                    // products are loaded.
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
                _activePopup = null;
                if (PopupNavigation.Instance.PopupStack.Count != 0)
                {
                    // PopAllAsync is not awaited, so only exceptions thrown synchronously reach
                    // the catch below. Use HideAsync when the caller must wait for the popup to
                    // close.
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
            // The static reference is cleared even when the stack is empty.
            _activePopup = null;
            if (PopupNavigation.Instance.PopupStack.Count != 0)
            {
                try
                {
                    await PopupNavigation.Instance.PopAllAsync();
                }
                catch (Exception ex)
                {
                    Crashes.TrackError(ex);
                }
            }
        }

        //============================================================
        protected override bool OnBackgroundClicked()
        {
            // A dismissal by tapping outside is reported with its own close action before the
            // popup is removed.
            _trackingData.CloseAction = "Background Clicked";
            TrackPayment(_trackingData);
            Hide();

            return base.OnBackgroundClicked();
        }

        //============================================================
        private async Task FillPrices()
        {
            // Get available exams
            var availableExams = CertificationProvider.GetAvailableCertificates(false);
            // With no available certificates there is nothing to sell, so the popup closes itself.
            if (availableExams.Count == 0)
            {
                await HideAsync();
                return;
            }

            // A null product here means the matching id was missing from the store list. The popup
            // then closes instead of showing an empty price.
            _selectedProduct = _isAllExamsOnly ? _allExamsProduct : _oneExamProduct;

            if (_selectedProduct != null)
            {
                PaymentButton.Text = $"{AppResources.Purchase} {_selectedProduct.Price.Replace(".00", "").Replace(",00", "")}";
            }
            else
            {
                await HideAsync();
            }
        }

        //============================================================
        private ProductInfo GetInAppPurchaseByExamAndCountry(List<ProductInfo> products, string examName)
        {
            try
            {
                var ips = products.Where(p => p.ProductId.Contains(examName)).ToList();
                // The "AWS-ANY" ids are narrowed to those ending with the key or its ".2" variant.
                // On iOS the key becomes "AWS-ANY.ios". The first filter still used the unsuffixed
                // name.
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

                // Throwing here falls through to the catch below, which throws again from First
                // when nothing matches.
                if (ips.Count == 0)
                {
                    throw new InvalidOperationException();
                }

                var firstIp = ips[0];
                if (ips.Count == 1)
                {
                    return firstIp;
                }

                // A ".2" product is the alternative listing. It is returned only for users
                // detected as being in the US.
                var secondIp = ips.FirstOrDefault(p => p.ProductId.EndsWith(".2"));
                if (secondIp == null || firstIp == secondIp)
                {
                    return firstIp;
                }

                var countryInfo = GetLanguageAndCountry();
                var countryFromLanguage = countryInfo?.Country;
                var countryFromRegion = RegionInfo.CurrentRegion?.TwoLetterISORegionName;
                var countryFromCountryCode = countryInfo?.CountryCode;
                // The US is detected from any of three sources: the device region, the country
                // code, or the country name from the language.
                if (countryFromRegion == "US" || countryFromCountryCode == "US" || countryFromLanguage == "United States")
                {
                    return secondIp;
                }

                return firstIp;
            }
            catch
            {
                // In the fallback, examName may already carry the ".ios" suffix.
                return products.First(p => p.ProductId.Contains(examName));
            }
        }

        //============================================================
        private async Task ProcessPayment()
        {
            if (_selectedProduct == null)
            {
                return;
            }

            string response;
            // When offline, the store is not called. The close button is moved back to its origin
            // and the offline panel stays visible, because auto-hide is turned off.
            if (MachineStatus.IsOfflineOrBadInternet(out response))
            {
                await PopupCloseButton.TranslateTo(0, 0);
                AutoHideOffline = false;
                PopupOfflinePanel.IsVisible = true;

                return;
            }

            // Both price and currency code are captured before payment for tracking, for example
            // "$9.99 USD".
            var priceString = $"{_selectedProduct.Price} {_selectedProduct.PriceCurrencyCode}";
            PurchaseResult paymentResult = await App.IapService.PayToExam(_selectedProduct);
            switch (paymentResult)
            {
                case PurchaseResult.Success:
                    FillTrackingData(_selectedProduct, paymentResult, priceString, true);

                    // The popup is closed on the main thread before any navigation to the main
                    // page.
                    await Xamarin.Forms.Device.InvokeOnMainThreadAsync(async () =>
                    {
                        await HideAsync();
                    });

                    // The app switches to the main page only when requested, when the main page is
                    // not already shown, and when there is at most one modal page.
                    if (_gotoMainOnSuccess && !(Application.Current as App).MainPageIsShown && (Application.Current.MainPage.Navigation.ModalStack.Count <= 1))
                    {
                        await Xamarin.Forms.Device.InvokeOnMainThreadAsync(() =>
                        {
                            (Application.Current as App).ShowMainPage();
                        });
                    }

                    break;
                case PurchaseResult.Failed:
                    FillTrackingData(_selectedProduct, paymentResult, priceString, false);
                    App.Error("Payment failed", "Purchase Error", "OK");
                    break;
                case PurchaseResult.Restored:
                    FillTrackingData(_selectedProduct, paymentResult, priceString, true);
                    // A restored purchase refreshes licenses before the popup closes.
                    await UpdateLicenses(true);
                    await HideAsync();
                    break;
                case PurchaseResult.NotPurchased:
                    // This exception surfaces in Pay_Clicked as the "Unable to process purchase"
                    // alert.
                    throw new MilaDorException("You have to buy it first");
            }
        }

        //============================================================
        [HandleExceptions]
        private void FillTrackingData(ProductInfo productInfo, PurchaseResult result, string price, bool isSuccess)
        {
            // NotPurchased never reaches here from ProcessPayment, which throws on it first. Other
            // results are recorded by their enum name.
            var type = result == PurchaseResult.NotPurchased ? "New Purchase" : result.ToString();
            _trackingData.CloseAction = $"OnPayment{(isSuccess ? "Success" : "Failure")}";
            _trackingData.PaymentType = type;
            _trackingData.PriceString = price;
            // Only the text before the first parenthesis is kept. For example, "One exam (Exam
            // App)" becomes "One exam".
            _trackingData.ProductName = productInfo.Title.Split('(').First().TrimEnd();
            _trackingData.ProductId = productInfo.ProductId;

            LogPayment(_trackingData);
        }

        //============================================================
        [HandleExceptions]
        private void LogPayment(PaymentTrackingData trackingData)
        {
            AC.TrackPayment(trackingData);

            // Every outcome is tracked, but only successes are written to the activity and
            // purchase logs.
            if (trackingData.CloseAction == "OnPaymentSuccess")
            {
                var logString = $"{trackingData.PaymentType}, closed by {trackingData.CloseAction}, tab '{trackingData.Tab}', user '{App.UserProfile.Name}', product '{trackingData.ProductName}', feature '{trackingData.FeatureSource}'";
                App.LogActivity(logString);
                App.LogBuy(logString);
            }
        }

        //============================================================
        private async void Pay_Clicked(object sender, EventArgs e)
        {
            // The visibility of the plan tabs is saved so the finally block can restore it after
            // the tabs are hidden during payment.
            var isPlansTabVisible = ViewModel.IsPlansTabsVisible;
            try
            {
                ViewModel.IsBusy = true;
                ViewModel.IsPlansTabsVisible = false;

                await ProcessPayment();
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
            // Plan taps are ignored while a payment is in progress.
            if (ViewModel.IsBusy)
            {
                return;
            }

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
                // A failure to open the terms link is shown only in debug builds and is silent
                // otherwise.
                if (App.IsDebug)
                {
                    App.Alert(ex.Message, "Information", "OK");
                }
            }
        }
    }
}
