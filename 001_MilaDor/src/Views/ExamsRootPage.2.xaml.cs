using MilaDor.Controls;
using MilaDor.Services;
using System;
using System.ComponentModel;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

namespace MilaDor.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [DesignTimeVisible(true)]
    public partial class ExamsRootPage : ContentPage, IUIBridge
    {
        /// <summary>
        /// Shared across instances, so the bindings see one view-model state even if the page is
        /// rebuilt.
        /// </summary>
        public static ExamsRootPageViewModel ViewModel { get; set; } = new ExamsRootPageViewModel();

        public static bool TriggerShowPopupOnExamPassed { get; set; }
        public static bool TriggerShowPopupOnTestPassed { get; set; }

        bool _isDiscountsEvaluated;
        public bool IsDiscountsEvaluated
        {
            get => _isDiscountsEvaluated;
            private set
            {
                if (_isDiscountsEvaluated == value)
                    return;

                _isDiscountsEvaluated = value;
                OnPropertyChanged(nameof(IsDiscountsEvaluated));
            }
        }

        static ExamsRootPage _instance;
        double _lastScrollPositionY;
        int _pageAppearing;
        bool _buyPopupShown;

        public ExamsRootPage()
        {
            InitializeComponent();

            // The newest constructed page replaces any earlier one in _instance.
            _instance = this;
            BindingContext = ViewModel;

            On<iOS>().SetUseSafeArea(true);
        }



        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // Each trigger is cleared before awaiting, so a second OnAppearing during the await
            // does not track the same pass twice.
            if (TriggerShowPopupOnExamPassed)
            {
                TriggerShowPopupOnExamPassed = false;

                await ShareAndReviewAsker.Instance.TrackExamPassed();
            }

            if (TriggerShowPopupOnTestPassed)
            {
                TriggerShowPopupOnTestPassed = false;

                await ShareAndReviewAsker.Instance.TrackTestPassed();
            }

            // The buy prompt runs at most once per page instance: after the fourth appearance,
            // _buyPopupShown stays true, so the counter is never checked again. The
            // TriggerShowPopupOnTestPassed test is always false here, having been cleared above.
            if (!_buyPopupShown && ++_pageAppearing >= 4 && !TriggerShowPopupOnTestPassed)
            {
                _pageAppearing = 0;
                _buyPopupShown = true;

                if (!PremiumAccess.HasPremiumAccess())
                    await BuyExamPopup.Show(PremiumFeature.Profile, false, false);
            }

            QuizListView.InitView();
        }

        void IUIBridge.BlockContent()
        {
            // Marshalled to the main thread because IsBusy and IsEnabled drive the UI and callers
            // may run on a background thread.
            Device.BeginInvokeOnMainThread(() =>
            {
                IsBusy = true;
                IsEnabled = false;
            });
        }

        void IUIBridge.UnblockContent()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                IsBusy = false;
                IsEnabled = true;
            });
        }
    }
}
