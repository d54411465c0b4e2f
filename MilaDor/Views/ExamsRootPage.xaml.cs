/*
 * Drives a two-tab page bound to one static view model shared by every page instance. Each time
 * the page appears, it reports passed exams and tests set through static one-shot flags, may offer
 * a purchase popup to users without premium access, and then calls QuizListView.InitView and
 * ExamsMainView.Init. Through IUIBridge, other code can block and unblock the page. Tab switching
 * goes from a command parameter, to a parsed index, to a list of visibility setters.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using MilaDor.ViewModels;
using Xamarin.Forms;
using MilaDor.Controls;
using MilaDor.Services;
using System.ComponentModel;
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
        /// Static, so a re-created page binds to the same object and keeps its tab state.
        /// </summary>
        public static ExamsRootPageViewModel ViewModel { get; set; } = new ExamsRootPageViewModel();

        /// <summary>
        /// One-shot flags set outside this page; OnAppearing clears each one before awaiting, so an
        /// appearance during that await does not track it again.
        /// </summary>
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
        /// <summary>
        /// Counts appearances toward the purchase popup; it stops counting once _buyPopupShown is
        /// true, because of short-circuit evaluation.
        /// </summary>
        int _pageAppearing;
        bool _buyPopupShown;

        public ExamsRootPage()
        {
            InitializeComponent();

            _instance = this;
            BindingContext = ViewModel;

            On<iOS>().SetUseSafeArea(true);
        }



        /// <summary>
        /// Order matters: passed-item tracking runs first, then the purchase check, and the two
        /// views are refreshed last, after every awaited popup has finished.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();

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

            // Example: appearances one to three only raise the counter to 1, 2 and 3. On the
            // fourth, the counter is reset and _buyPopupShown is set, so this page instance offers
            // the popup at most once.
            if (!_buyPopupShown && ++_pageAppearing >= 4 && !TriggerShowPopupOnTestPassed)
            {
                _pageAppearing = 0;
                // Set before the premium check, so a premium user is not checked again on later
                // appearances.
                _buyPopupShown = true;

                if (!PremiumAccess.HasPremiumAccess())
                    await BuyExamPopup.Show(PremiumFeature.Profile, false, false);
            }

            QuizListView.InitView();
            ExamsMainView.Init();
        }

        /// <summary>
        /// Wrapped in BeginInvokeOnMainThread so callers on any thread can use it. IsBusy shows the
        /// busy state and IsEnabled=false stops input until UnblockContent runs.
        /// </summary>
        void IUIBridge.BlockContent()
        {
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

    public class ExamsRootPageViewModel : ViewModelBase
    {
        
        public static bool TriggerShowPopupOnTestPassed { get; set; }
        private string _prepareLabel;

        public string PrepareLabel
        {
            get => _prepareLabel;
            set
            {
                if (string.Equals(_prepareLabel, value)) return;
                _prepareLabel = value;
                OnPropertyChanged();
            }
        }

        private ImageSource _logoImage;

        public ImageSource LogoImage
        {
            get => _logoImage;
            set
            {
                if (Equals(_logoImage, value)) return;
                _logoImage = value;
                OnPropertyChanged();
            }
        }

        private bool _isFreePlan = false;
        public bool IsFreePlan
        {
            get => _isFreePlan;
            set
            {
                if (_isFreePlan == value) return;
                _isFreePlan = value;
                OnPropertyChanged();
            }
        }

        private Color _rootHeaderStripeColor;
        public Color RootHeaderStripeColor
        {
            get => _rootHeaderStripeColor;

            set
            {
                if (_rootHeaderStripeColor == value)
                    return;
                _rootHeaderStripeColor = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Shown until code elsewhere sets a real value.
        /// </summary>
        private string _discountPercent = $"-50%";

        public string DiscountPercent
        {
            get => _discountPercent;
            set
            {
                if (string.Equals(_discountPercent, value)) return;
                _discountPercent = value;
                OnPropertyChanged();
            }
        }

        private bool _tab1Visible;

        public bool Tab1Visible
        {
            get => _tab1Visible;
            set
            {
                if (_tab1Visible == value) return;
                _tab1Visible = value;
                OnPropertyChanged();
            }
        }

        private bool _tab2Visible;

        public bool Tab2Visible
        {
            get => _tab2Visible;
            set
            {
                if (_tab2Visible == value) return;
                _tab2Visible = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The list index is the tab number. Entry 0 shows the first tab and entry 1 shows the
        /// second.
        /// </summary>
        private List<Action> _tabSwitchers;

        private static double? _lastScrollPositionY;

        public ExamsRootPageViewModel()
        {
            // The first tab is visible by default. Both setters raise change notifications, so the
            // bindings pick up the state.
            Tab1Visible = true;
            TabTappedCommand = new Command(obj =>
            {
                SwitchTab(obj);
            });
            _tabSwitchers = new List<Action>()
            {
                () =>
                {
                    Tab1Visible = true;
                },
                () =>
                {
                    Tab2Visible = true;
                },
            };
        }

        /// <summary>
        /// The parameter goes through ToString and int.Parse. Example: "1" hides both tabs, calls
        /// ExamsMainView.Init, then runs _tabSwitchers[1], which shows the second tab. Text that is
        /// not a number throws FormatException before anything changes. A number other than 0 or 1
        /// hides both tabs and then throws from the list indexer. A null parameter throws on
        /// ToString.
        /// </summary>
        private void SwitchTab(object obj)
        {
            var v = int.Parse(obj.ToString());
            // Both tabs are hidden first, so only the tab whose setter runs below stays visible.
            Tab1Visible = false;
            Tab2Visible = false;
            if (v == 0)
            {
                QuizListView.InitView();
            }

            if (v == 1)
            {
                ExamsMainView.Init();
            }
            
            _tabSwitchers[v].Invoke();
        }

        /// <summary>
        /// The boxed 0 becomes "0" through ToString, so it follows the same path as a tapped tab.
        /// </summary>
        public void SwitchToFirstTab()
        {
            SwitchTab(0);
        }

        private ICommand _tabTappedCommand;

        public ICommand TabTappedCommand
        {
            get => _tabTappedCommand;
            set
            {
                if (Equals(_tabTappedCommand, value)) return;
                _tabTappedCommand = value;
                OnPropertyChanged();
            }
        }
    }
}
