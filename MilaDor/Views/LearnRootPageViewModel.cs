/*
 * Holds the bindable state of a page with three tabs, a play box, a logo, a header stripe colour,
 * a plan flag and a discount label. Each setter returns early when the new value equals the stored
 * one, so OnPropertyChanged fires only on a real change. Tab taps arrive through TabTappedCommand
 * with the tab index as parameter. SwitchTab clears all three visibility flags, runs the matching
 * entry of _tabSwitchers to raise one, then calls the static InitView of that tab's view.
 */
using System;
using System.Collections.Generic;
using MilaDor.ViewModels;
using MilaDor.Views;
using Xamarin.Forms;
using MilaDor.Controls;
using System.Threading.Tasks;
using System.Windows.Input;
using MilaDor.Services;

namespace MilaDor.Views
{
    public class LearnRootPageViewModel : ViewModelBase
    {
        private bool _isShowPlayBox;
        private string _prepareLabel;
        private ImageSource _logoImage;
        private bool _isFreePlan;
        private bool _tab1Visible;
        private bool _tab2Visible;
        private bool _tab3Visible;
        private Color _rootHeaderStripeColor;
        private ICommand _tabTappedCommand;
        /// <summary>
        /// Shown until DiscountPercent is set; the ordinal check in the setter means only a
        /// differing string raises a change.
        /// </summary>
        private string _discountPercent = "-50%";

        public bool IsShowPlayBox
        {
            get => _isShowPlayBox;
            set
            {
                if (_isShowPlayBox == value)
                {
                    return;
                }
                _isShowPlayBox = value;
                OnPropertyChanged(nameof(IsShowPlayBox));
            }
        }
        public bool IsFreePlan
        {
            get => _isFreePlan;
            set
            {
                if (_isFreePlan == value)
                {
                    return;
                }
                _isFreePlan = value;
                OnPropertyChanged(nameof(IsFreePlan));
            }
        }
        public string PrepareLabel
        {
            get => _prepareLabel;

            set
            {
                // The static string.Equals treats two nulls as equal, and the ordinal comparison
                // makes a case-only difference count as a change.
                if (string.Equals(_prepareLabel, value, StringComparison.Ordinal))
                {
                    return;
                }
                _prepareLabel = value;
                OnPropertyChanged(nameof(PrepareLabel));
            }
        }
        public ImageSource LogoImage
        {
            get => _logoImage;

            set
            {
                // The static object.Equals copes with null on either side, so setting null raises
                // a change only if a logo was stored.
                if (Equals(_logoImage, value))
                {
                    return;
                }
                _logoImage = value;
                OnPropertyChanged(nameof(LogoImage));
            }
        }
        public Color RootHeaderStripeColor
        {
            get => _rootHeaderStripeColor;

            set
            {
                if (_rootHeaderStripeColor == value)
                {
                    return;
                }
                _rootHeaderStripeColor = value;
                OnPropertyChanged(nameof(RootHeaderStripeColor));
            }
        }
        public string DiscountPercent
        {
            get => _discountPercent;
            set
            {
                if (string.Equals(_discountPercent, value, StringComparison.Ordinal))
                {
                    return;
                }
                _discountPercent = value;
                OnPropertyChanged(nameof(DiscountPercent));
            }
        }
        public bool Tab1Visible
        {
            get => _tab1Visible;
            set
            {
                if (_tab1Visible == value)
                {
                    return;
                }
                _tab1Visible = value;
                OnPropertyChanged(nameof(Tab1Visible));
            }
        }
        public bool Tab2Visible
        {
            get => _tab2Visible;
            set
            {
                if (_tab2Visible == value)
                {
                    return;
                }
                _tab2Visible = value;
                OnPropertyChanged(nameof(Tab2Visible));
            }
        }
        public bool Tab3Visible
        {
            get => _tab3Visible;
            set
            {
                if (_tab3Visible == value)
                {
                    return;
                }
                _tab3Visible = value;
                OnPropertyChanged(nameof(Tab3Visible));
            }
        }

        /// <summary>
        /// Position in this list is the tab index: entry 0 shows tab 1, entry 1 shows tab 2 and
        /// entry 2 shows tab 3.
        /// </summary>
        private List<Action> _tabSwitchers;

        public LearnRootPageViewModel() {
            // The field starts false, so this raises a change and makes tab 1 the starting tab.
            Tab1Visible = true;
            TabTappedCommand = new Command(obj => { SwitchTab(obj); });
            _tabSwitchers = new List<Action>() {
                () => { Tab1Visible = true; },
                () => { Tab2Visible = true; },
                () => { Tab3Visible = true; },
            };
        }

        private void SwitchTab(object obj)
        {
            // The parameter is read through its text, so a boxed 1 and the string "1" both give
            // index 1. A non-numeric value makes int.Parse throw before any flag changes.
            var index = int.Parse(obj.ToString());
            // Clearing all three first leaves exactly one tab visible after the switcher runs. An
            // index outside 0 to 2 throws at the list lookup after the flags are already cleared.
            Tab1Visible = false;
            Tab2Visible = false;
            Tab3Visible = false;
            _tabSwitchers[index].Invoke();
            // Tab 0 is initialised on the calling thread. Tabs 1 and 2 start on the thread pool
            // through Task.Run without being awaited, so SwitchTab returns before their InitView
            // finishes.
            if (index == 0)
                LearnMainView.InitView();
            if (index == 1)
                Task.Run(() => { VideosTabView.InitView(); });
            if (index == 2)
                Task.Run(() => { PracticeLabsTab.InitView(); });
        }

        public void SwitchToFirstTab() {
            // The boxed 0 turns into "0" and follows the same path as a tap on the first tab,
            // including its InitView call.
            SwitchTab(0);
        }
        public ICommand TabTappedCommand
        {
            get => _tabTappedCommand;
            set
            {
                if (Equals(_tabTappedCommand, value))
                {
                    return;
                }
                _tabTappedCommand = value;
                OnPropertyChanged(nameof(TabTappedCommand));
            }
        }
    }
}
