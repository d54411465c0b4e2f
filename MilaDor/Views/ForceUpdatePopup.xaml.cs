/*
 * Shows one modal update prompt, with a static field guarding against opening it twice. Show
 * pushes it onto the popup stack, and Hide clears the guard and pops every popup on that stack,
 * not only this one. Both buttons end in Hide.
 */
using System;
using System.Threading.Tasks;
using MilaDor.Services;
using MilaDor.Views;
using Rg.Plugins.Popup.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MilaDor.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ForceUpdatePopup
    {
        public static ForceUpdatePopup _activePopup;
        public ForceUpdatePopup()
        {
            InitializeComponent();
        }

        public static async Task Show()
        {
            try
            {
                // A second call while one is open does nothing until Hide resets the field.
                if (_activePopup != null) return;

                _activePopup = new ForceUpdatePopup();
                await PopupNavigation.Instance.PushAsync(_activePopup);
            }
            catch (Exception ex)
            {
                Logger.Error("Unable to open update popup", ex);
            }
        }

        public static void Hide()
        {
            try
            {
                // Cleared first, so a later Show can open a fresh popup even if popping fails
                // below.
                _activePopup = null;

                if (PopupNavigation.Instance.PopupStack.Count == 0) return;

                PopupNavigation.Instance.PopAllAsync(true);

            }
            catch
            {
                //ignore
            }
        }

        async void UpdateButton_Clicked(object sender, EventArgs e)
        {
            try
            {
                // When the launcher cannot open the link, the user is shown the link text to visit
                // by hand.
                if (!await Launcher.TryOpenAsync(App.StoreUrl))
                    App.Error(
                        $"Unable to open app store.\nPlease go to {App.StoreUrl} for update",
                        "Oops!");
            }
            catch (Exception ex)
            {
                Logger.Error("Unable to open app store", ex);
            }
            finally // cancel this popup
            {
                // Runs whether the store opened, was refused or threw.
                Hide();
            }
        }

        private void CloseButton_Clicked(object s, EventArgs e)
        {
            Hide();
        }
    }
}
