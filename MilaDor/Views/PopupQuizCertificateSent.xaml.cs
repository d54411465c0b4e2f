/*
 * Shows this popup through the Rg.Plugins.Popup navigation stack and keeps the shown instance in a
 * static field until the OK handler clears it and closes every open popup.
 */
using System;
using MilaDor.ViewModels;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms.Xaml;

namespace MilaDor.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class PopupQuizCertificateSent : PopupPage
	{
		public static PopupQuizCertificateSent _activePopup = null;

		public PopupQuizCertificateSent()
		{
			InitializeComponent();
		}

		public static void Show()
		{
			_activePopup = new PopupQuizCertificateSent();
			// PushAsync is not awaited, so Show returns before the popup is on screen.
			Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(_activePopup);
		}

		private void OkButton_Tapped(object sender, EventArgs e)
		{
			_activePopup = null;

			// Returns early when no popup is on the stack, so PopAllAsync is only called with
			// something to remove.
			if(Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack.Count == 0)
			{
				return;
			}

			// Pops every popup on the stack, not just this one.
			Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAllAsync();
		}

		private void ImageButton_Clicked(object sender, EventArgs e)
		{

		}
	}
}
