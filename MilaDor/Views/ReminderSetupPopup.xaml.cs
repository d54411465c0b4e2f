/*
 * Popup page where the user picks a reminder period and time, backed by a ReminderViewModel. Show
 * builds the page, keeps it in a static field, calls LoadFromDb and pushes it. OK saves, schedules
 * reminders and closes; Close only closes, and both close through Hide.
 */
using System;
using System.Threading.Tasks;
using MilaDor.Services;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MilaDor.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ReminderSetupPopup : PopupPage
    {
        public static ReminderSetupPopup _activePopup;

        private ReminderViewModel viewModel;

        public ReminderViewModel ViewModel
        {
            get => viewModel;
            set
            {
                // Setting an equal view model again skips both the assignment and the change
                // notification.
                if (Object.Equals(viewModel, value))
                    return;

                viewModel = value;
                OnPropertyChanged();
            }
        }

        public ReminderSetupPopup()
        {
            InitializeComponent();

            // One instance serves as both binding context and ViewModel, so XAML bindings and
            // code-behind share it.
            BindingContext = ViewModel = new ReminderViewModel();
        }

        [HandleExceptionsAlert(true)]
        public static void Show()
        {
            _activePopup = new ReminderSetupPopup();

            // Loading happens before the push so the page opens already filled in.
            _activePopup.ViewModel.LoadFromDb();

            PopupNavigation.Instance.PushAsync(_activePopup);
        }

        async Task Hide()
        {
            try
            {
                // PopAllAsync closes every popup on the stack, not only this one; an empty stack
                // is skipped.
                if (PopupNavigation.Instance.PopupStack.Count > 0)
                    await PopupNavigation.Instance.PopAllAsync();
            }
            catch (Exception ex)
            {
                App.Error("Unable to close popup - " + ex.Message, "Oops!", "OK", ex);
            }
        }

        async void OkButton_Tapped(object sender, EventArgs e)
        {
            try
            {
                ViewModel.SaveChangesToDb();

                // The picker index is cast straight to Period, so the picker's item order must
                // match the enum's values.
                await ReminderService.ScheduleReminders((ReminderService.Period)ViewModel.PickerSelectedIndex, ViewModel.RemindTime);

                // The popup closes only if saving and scheduling succeed; after an exception it
                // stays open.
                await Hide();
            }
            catch (Exception ex)
            {
                App.Error($"Unable to schedule reminders - {ex.Message}", "Oops!", "OK", ex);
            }
        }

        async void Close_Clicked(object sender, EventArgs e)
        {
            // Closing this way discards edits, since nothing is saved.
            await Hide();
        }
    }
}
