/*
 * Holds the profile screen's bindable state: name, email, plan, header color, label text and
 * whether notifications are allowed. Each setter does nothing on an equal value and otherwise
 * raises change events. Computed properties have no backing field, so the setters they depend on
 * raise events for them as well. SetupNotifications reads the platform's notification permission
 * into IsNotificationsEnabled. EnsureRemindersSetup may open the reminder popup.
 */
using System;
using System.Threading.Tasks;
using MilaDor.Models;
using MilaDor.Services;
using MilaDor.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace MilaDor.Views
{
    public class ProfileViewModel : ViewModelBase
    {
        private string _name;
        private string _email;
        private string _plan;
        private bool _isFreePlan;
        private string _prepareLabel;
        private Color _headerColor;
        private bool _isNotificationsEnabled;

        public string Name
        {
            get => _name;
            set
            {
                // Ordinal comparison counts case-only edits as changes. Two nulls compare equal,
                // so clearing an already empty name raises no event.
                if (string.Equals(_name, value, StringComparison.Ordinal)) { return; }

                _name = value;
                OnPropertyChanged(nameof(Name));
            }
        }

        public string Email
        {
            get => _email;
            set
            {
                if (string.Equals(_email, value, StringComparison.Ordinal)) { return; }

                _email = value;
                OnPropertyChanged(nameof(Email));
            }
        }

        public string Plan
        {
            get => _plan;
            set
            {
                if (string.Equals(_plan, value, StringComparison.Ordinal)) { return; }

                _plan = value;
                OnPropertyChanged(nameof(Plan));
            }
        }

        public bool IsFreePlan
        {
            get => _isFreePlan;
            set
            {
                if (_isFreePlan == value) { return; }

                _isFreePlan = value;
                // IsPremiumPlan is derived from this field, so it must be announced here or bound
                // views keep showing the old plan.
                OnPropertyChanged(nameof(IsPremiumPlan));
                OnPropertyChanged(nameof(IsFreePlan));
            }
        }

        public bool IsPremiumPlan => !IsFreePlan;

        public string Version => Utils.GetVersionString();

        public string PrepareLabel
        {
            get => _prepareLabel;
            set
            {
                if (string.Equals(_prepareLabel, value, StringComparison.Ordinal)) { return; }

                _prepareLabel = value;
                OnPropertyChanged(nameof(PrepareLabel));
            }
        }

        public Color HeaderColor
        {
            get => _headerColor;
            set
            {
                // Color is compared by value, so assigning the same color again does not trigger a
                // UI refresh.
                if (_headerColor == value) { return; }

                _headerColor = value;
                OnPropertyChanged(nameof(HeaderColor));
            }
        }

        public bool IsNotificationsEnabled
        {
            get => _isNotificationsEnabled;
            set
            {
                if (_isNotificationsEnabled == value) { return; }

                _isNotificationsEnabled = value;
                // Both the disabled flag and the settings text are computed from this field, so
                // every change announces all three.
                OnPropertyChanged(nameof(IsNotificationsDisabled));
                OnPropertyChanged(nameof(NotificationsSettingsStr));
                OnPropertyChanged(nameof(IsNotificationsEnabled));
            }
        }

        public bool IsNotificationsDisabled => !IsNotificationsEnabled;

        public string NotificationsSettingsStr => IsNotificationsEnabled ? "Reminders enabled" : "Enable Notifications ⚠\uFE0F";

        /// <summary>
        /// Shows the opposite product: when App.IsAWS is true the label offers Azure, otherwise
        /// AWS.
        /// </summary>
        public string GetLearnAppText => App.IsAWS ? "Try Learn Azure" : "Try Learn AWS";

        public bool IsLogsVisible => App.IsDebug;

        public bool IsLogoutVisible => App.IsDebug;

        internal async Task SetupNotifications()
        {
            try
            {
                // Android awaits the local notification center, while other platforms use the
                // synchronous PlatformDelegates check. Assigning through the property also updates
                // the dependent bindings.
                IsNotificationsEnabled = Device.RuntimePlatform == Device.Android ? await LocalNotificationCenter.Current.AreNotificationsEnabled() : PlatformDelegates.CheckNotifications();
            }
            catch (Exception ex)
            {
                AsyncErrorHandler.HandleException(ex);
                // The error is reported first and then rethrown, so the caller still sees the
                // failure.
                throw;
            }
        }

        internal void EnsureRemindersSetup()
        {
            try
            {
                if (StorageUsers.IsTimeToShowReminderPopup())
                {
                    ReminderSetupPopup.Show();
                }
            }
            catch (Exception ex)
            {
                // The error is only logged and not rethrown, so a reminder problem does not
                // interrupt the caller.
                Services.Logger.Error("Unable to setup reminders - " + ex.Message, ex);
            }
        }
    }
}
