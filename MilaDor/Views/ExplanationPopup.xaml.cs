/*
 * Displays a text explanation in a popup that either of two handlers can close. Show builds a new
 * popup, stores it in a static field, sets the explanation on its view model and pushes it onto
 * the popup stack. Hide pops the whole stack and reports failures through App.Error.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using System.Xml.Schema;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MilaDor.Services;
using System.Runtime.CompilerServices;

namespace MilaDor.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ExplanationPopup : PopupPage
    {
        /// <summary>
        /// Holds the last popup created by Show; each call replaces it.
        /// </summary>
        public static ExplanationPopup _activePopup;

        private ExplanationViewModel _viewModel;

        public ExplanationViewModel ViewModel
        {
            get => _viewModel;
            set
            {
                // Skips reassignment and notification when the same view model is set again.
                if (Equals(_viewModel, value))
                {
                    return;
                }

                _viewModel = value;
                OnPropertyChanged("ViewModel");
            }
        }

        public ExplanationPopup() 
		{
			InitializeComponent();
            // One instance is both binding context and ViewModel, so the Explanation set in Show
            // reaches the bindings.
            BindingContext = ViewModel = new ExplanationViewModel();
		}

        [HandleExceptionsAlert(true)]
        public static void Show(string explanation)
        {   
            _activePopup = new ExplanationPopup();
            _activePopup.ViewModel.Explanation = explanation;
            // The push is not awaited, so Show returns before the popup appears.
            PopupNavigation.Instance.PushAsync(_activePopup);
       }

        private async Task Hide()
        {
            try
            {
                // PopAllAsync closes every open popup, not only this one; the count check skips it
                // when none are open.
                if (PopupNavigation.Instance.PopupStack.Count > 0)
                {
                    await PopupNavigation.Instance.PopAllAsync();
                }
            }
            catch (Exception e)
            {
                App.Error("Unable to close popup - " + e.Message, "Oops!", "OK", e);
            }
        }

        async void OkButton_Tapped(object sender, EventArgs e)
        {
            try
            {
                await Hide();
            }
            catch (Exception ex)
            {
                App.Error("Unable to close reminders - " + ex.Message, "Oops!", "OK", ex);
            }
        }

        async void Close_Clicked(object sender, EventArgs e)
        {
            // Hide already reports its own failures, so this handler adds no catch.
            await Hide();
        }
    }
}
