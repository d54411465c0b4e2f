/*
 * Shows and hides one loading popup through the Rg.Plugins.Popup navigation stack, with the static
 * _activePopup field as shared state. Show pushes a popup only while that field is null; Hide and
 * HideAsync clear it first and then pop.
 */
using System;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MilaDor.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoadingContentPopup : PopupPage
    {
        /// <summary>
        /// Non-null while a loading popup is up; it is the only guard against pushing a second one.
        /// </summary>
        public static LoadingContentPopup _activePopup;

        public LoadingContentPopup()
        {
            InitializeComponent();
        }

        public static async Task Show(string text = "Loading...")
        {
            try
            {
                if (_activePopup == null)
                {
                    _activePopup = new LoadingContentPopup();

                    await PopupNavigation.Instance.PushAsync(_activePopup);

                }
              
            }
            catch (Exception e)
            {
            }
        }

        public static void Hide()
        {
			try
			{
                if (_activePopup == null)
                {
                    return;
                }

                _activePopup = null;

				if (PopupNavigation.Instance.PopupStack.Count == 0)
                {
                    return;
                }

                // Pops every popup on the stack, not only the loading one; because the task is
                // discarded, failures after this point are not caught here.
                _ = PopupNavigation.Instance.PopAllAsync();
            }
			catch(Exception e) 
            {
            }
    
        }


        public static async Task HideAsync()
        {
            try
            {
                if (_activePopup == null)
                {
                    return;
                }

                _activePopup = null;

                if (PopupNavigation.Instance.PopupStack.Count == 0)
                {
                    return;
                }

                await PopupNavigation.Instance.PopAllAsync();
                
            }
            catch (Exception e)
            {
                // Unlike Hide, awaiting the pop lets its failures reach this handler and be
                // reported.
                await App.ErrorAsync("Unable to hide loading popup - " + e.Message);
            }
        }
    }
}
