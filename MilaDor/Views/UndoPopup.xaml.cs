/*
 * Shows at most one undo popup at a time, tracked in the static _activePopup field that Show, Hide
 * and the auto-close timer all read. Show closes any open popup first, running its hide action,
 * then pushes a new one bound to the given view model and starts a one-shot timer. Tapping undo
 * runs the undo action and hides without the hide action, while the timer or a later Show hides
 * with it.
 */
using System;
using MilaDor.Services;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MilaDor.Views
{ 
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UndoPopup : Rg.Plugins.Popup.Pages.PopupPage
    {
        public static UndoPopup _activePopup;

        public IUndoPopupViewModel ViewModel => BindingContext as IUndoPopupViewModel;

        public UndoPopup()
        {
            InitializeComponent();
        }

        public static void Show(IUndoPopupViewModel viewModel)
        {

            if (_activePopup != null)
            {
                Hide(true);
            }

            var popup = new UndoPopup { BindingContext = viewModel };
            _activePopup = popup;
            PopupNavigation.Instance.PushAsync(_activePopup, true);

            // Seconds before auto-close: 10, or 3 on UWP.
            int timeToShow = 10;
            if (Device.RuntimePlatform == "UWP")
                timeToShow = 3;


            Device.StartTimer(TimeSpan.FromSeconds(timeToShow), () =>
            {
                // A popup replaced by a later Show leaves its timer pending, and comparing
                // references stops that timer from closing the newer popup.
                if (_activePopup != popup)
                {
                    Logger.Log("Timer triggered, another popup is active", null, "INFO");
                    return false;
                }
                Logger.Log($"Deleting popup - {popup.Id}", null, "INFO");
                Hide(true);
                return false;
            });
        }

        public static async void Hide(bool callOnHideAction)
        {
            if (_activePopup == null)
            {
                return;
            }

            try
            {
                if (callOnHideAction)
                    _activePopup.ViewModel?.OnHideAction?.Invoke();

                // Cleared before the await so a timer or Show arriving meanwhile sees no active
                // popup.
                _activePopup = null;
                if (PopupNavigation.Instance.PopupStack.Count == 0)
                {
                    return;
                }
                // Pops every popup on the stack, not only this one.
                await PopupNavigation.Instance.PopAllAsync(true);
            }
            catch (Exception e)
            {
                Logger.Error("UndoPopup.Hide exception", e);
            }
        }

        void UndoButton_Tapped(object sender, EventArgs e)
        {
            try
            {
                ViewModel?.UndoAction.Invoke();
                Hide(false);
            }
            catch (Exception exception)
            {
                Logger.Error("UndoPopup.UndoButton_Tapped exception", exception);
            }
        }

        public interface IUndoPopupViewModel
        {
            string UndoPopupText { get; set; }
            Action UndoAction { get; set; }
            Action OnHideAction { get; set; }
        }
    }
}
