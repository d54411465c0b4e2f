/*
 * A tab view that lists practice labs through one static view model shared by every instance. The
 * constructor binds that model and marks it busy, and the static InitView later copies the labs
 * from LearnStorage on the main thread and clears the busy flag. Taps either toggle a lab's done
 * state and save it, or open the lab's URL in a web page.
 */
using System;
using System.Runtime.CompilerServices;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MilaDor.Models;
using MilaDor.Services;

namespace MilaDor.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class PracticeLabsTab : ContentView
	{
        public PracticeLabsTab()
		{
			InitializeComponent ();
            // Busy stays true until InitView runs, since only LoadPracticeLabs clears it.
            BindingContext = ViewModel;
            ViewModel.IsBusy = true;
        }

        [HandleExceptionsAlert]
        public static void InitView()
        {
            LoadPracticeLabs();
        }

		[HandleExceptionsAlert(true)]
		private void MarkAsDone_Tapped(object sender, EventArgs e)
		{
			ToggleLabDone(sender, e);
		}

		[HandleExceptionsAlert(true)]
		private void PracticeLabLink_Tapped(object sender, EventArgs e)
		{
			OpenPracticeLab(sender, e);
		}

		public static PracticeLabViewModel ViewModel { get; } = new PracticeLabViewModel();

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void LoadPracticeLabs()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                ViewModel.PracticeLabs = LearnStorage.PracticeLabs;
                ViewModel.IsBusy = false;
            });
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private void ToggleLabDone(object sender, EventArgs e)
        {
            // Without progress-tracking access the tap does nothing and no progress is saved.
            if (!PremiumAccess.CanTrackProgressInLabs())
                return;

			// The tapped element's binding context is the lab; any other context ends the toggle.
			var lab = (sender as BindableObject).BindingContext as PracticeLab;
			if (lab == null)
				return;

			lab.IsDone = !lab.IsDone;
			LearnStorage.UpdateProgress(lab);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private void OpenPracticeLab(object sender, EventArgs e)
		{
			var lab = (sender as BindableObject).BindingContext as PracticeLab;
			WebPage.Show(lab.URL, lab.Title, false);
		}
	}
}
