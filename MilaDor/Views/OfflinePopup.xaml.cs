/*
 * Shows a popup over the app whenever the view model reports no internet access and removes it
 * once access returns, plus a view model that edits the current user's reminder time and interval.
 * All popup state is static: Init subscribes once to connectivity changes, each change re-runs
 * CheckInternet, and CheckInternet calls Show or Hide, which keep at most one tracked popup in
 * _activePopup. ReminderViewModel copies two fields of StorageUsers.Me into bindable properties
 * and writes them back through the repository.
 */
using MilaDor.DAL;
using MilaDor.Services;
using MilaDor.ViewModels;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Xamarin.Essentials;
using Xamarin.Forms.Xaml;

namespace MilaDor.Views {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OfflinePopup : Rg.Plugins.Popup.Pages.PopupPage {
        #region Variables
        /// <summary>
        /// Shared by every popup instance, so each new popup binds to the same state.
        /// </summary>
        public static OfflinePopupViewModel ViewModel { get; } = new OfflinePopupViewModel();
        /// <summary>
        /// Guards Init so the connectivity handler is attached only once; otherwise repeated calls
        /// would run CheckInternet several times per change.
        /// </summary>
        public static bool _isInitialized = false;
        public static OfflinePopup _activePopup = null;
        #endregion
        #region Ctor
        public OfflinePopup() {
            InitializeComponent();
            this.BindingContext = ViewModel;
        }
        #endregion
        #region Init and etc
        private static void Connectivity_ConnectivityChanged(object sender, ConnectivityChangedEventArgs e) {
            Logger.Log($"NETWORK CONNECTION CHANGED:\r\n\t{e.ToString()}", null, "INFO");
            CheckInternet();
        }
        public static void Init() {
            if (_isInitialized) return;
            _isInitialized = true;
            Connectivity.ConnectivityChanged += Connectivity_ConnectivityChanged;
            CheckInternet();
        }
        #endregion
        #region Methods
        /// <summary>
        /// Returns whether access is available; passing false only checks, leaving any popup as it
        /// is when offline, while an online result always hides it.
        /// </summary>
        public static bool CheckInternet(bool isShowPopup = true) {
            if (!ViewModel.CheckInternetAccess()) {
                if (isShowPopup)
                    Show();
                return false;
            }
            Hide();
            return true;
        }
        public static void Show() {
            // An existing popup is dismissed before a fresh one is pushed, so popups are replaced
            // rather than stacked.
            if (_activePopup != null) Hide();
            _activePopup = new OfflinePopup();
            PopupNavigation.Instance.PushAsync(_activePopup, true);
        }
        public static void Hide() {
            if (_activePopup == null) return;
            try {
                // Cleared first so the tracked popup is forgotten even if popping throws.
                _activePopup = null;
                if (PopupNavigation.Instance.PopupStack.Count == 0) return;
                // Pops every popup on the stack, not only this one.
                PopupNavigation.Instance.PopAllAsync(true);
            } catch (Exception e) {
                Logger.Error("UndoPopup.Hide exception", e);
            }
        }
        #endregion
        #region RUNTIME
        /// <summary>
        /// Tapping lets the user dismiss the popup; the next connectivity change shows it again if
        /// still offline.
        /// </summary>
        private void Popup_Tapped(object sender, EventArgs e) {
            try {
                Hide();
            } catch (Exception ex) {
                Logger.Error("OfflinePopup.Popup_Tapped exception", ex);
            }
        }
        #endregion
    }
    public class ReminderViewModel : ViewModelBase {
        #region Vars
        private List<string> pickerItems;
        public List<string> PickerItems {
            get => pickerItems;
            set {
                // List equality here is by reference, so reassigning the same list raises no
                // change notification.
                if (Equals(pickerItems, value)) return;
                pickerItems = value;
                OnPropertyChanged();
            }
        }
        private int pickerSelectedIndex;
        public int PickerSelectedIndex {
            get => pickerSelectedIndex;
            set {
                if (pickerSelectedIndex == value) return;
                pickerSelectedIndex = value;
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// Default when the user has no stored reminder: the time of day when the view model was
        /// created.
        /// </summary>
        private TimeSpan remindTime = DateTime.Now.TimeOfDay;
        public TimeSpan RemindTime {
            get => remindTime;
            set {
                if (TimeSpan.Equals(remindTime, value)) return;
                remindTime = value;
                OnPropertyChanged();
            }
        }
        #endregion
        #region Ctor
        public ReminderViewModel() {
            PickerItems = ReminderService.PeriodOptions;
        }
        #endregion
        #region Methods
        [HandleExceptionsAlert]
        public void LoadFromDb() {
            LoadFromDbInternal();
        }
        [HandleExceptionsAlert]
        public void SaveChangesToDb() {
            SaveChangesToDbInternal();
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        void LoadFromDbInternal() {
            // With no stored time, the interval is not loaded either, so the index stays 0.
            if (!Models.StorageUsers.Me.reminder_time.HasValue) return;
            RemindTime = Models.StorageUsers.Me.reminder_time.Value;
            // The stored interval is used directly as the picker index into PeriodOptions.
            PickerSelectedIndex = Models.StorageUsers.Me.reminder_days_interval;
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        void SaveChangesToDbInternal() {
            Models.StorageUsers.Me.reminder_time = RemindTime;
            Models.StorageUsers.Me.reminder_days_interval = PickerSelectedIndex;
            // Persists both fields of the current user record in one update.
            MainRepository._DB.Update(Models.StorageUsers.Me);
        }
        #endregion
    }
}
