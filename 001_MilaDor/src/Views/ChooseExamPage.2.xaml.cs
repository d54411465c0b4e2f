using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using MilaDor.Models;
using MilaDor.Services;
using LearnAzureApp.Views.Startup;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MilaDor.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ChooseExamPage : ContentPage
	{
		public static ChooseExamViewModel ViewModel { get; } = new ChooseExamViewModel();

		private bool _isNotificationsShown;
		private bool _isPushTagChecked;

		public ChooseExamPage ()
		{
			InitializeComponent ();
			BindingContext = ViewModel;

			// Short screens and devices before iPhone X get a smaller top margin than the XAML
			// default.
			if (Utils.IsScreenHeightLess(800) || !Utils.IsIPhoneXorLater()) {
				_rootPanel.Margin = Device.RuntimePlatform == Device.Android ? new Thickness(0, 20, 0, 0)
				                                                             : new Thickness(0, 50, 0, 0);
			}
		}

		[HandleExceptionsAlert]
		protected override void OnAppearing()
		{
			base.OnAppearing();
			PremiumAccess.ResetCacheFlags();
			// Clearing the selection on each appearance keeps the shared static view model from
			// carrying a tick back from a previous visit.
			ViewModel.Exams.ForEach(e => e.IsSelected = false);
			Task.Run(() => { return BuyExamPopup.InitPrices(); });

			// Pushes are segmented once per page instance, but on every appearance in debug
			// builds.
			if (!_isPushTagChecked || App.IsDebug) {
				_isPushTagChecked = true;
				StorageNotifications.EnsureUserSegmentSetForPushes();
			}
		}

		public static async Task InitActiveExam(string examCodeName)
		{
			try {
				// Backend sync runs only on the first choice after launch; later calls just switch
				// the active exam and theme.
				if (!ApiService.SyncedWithBackend) {
					ViewModel.IsBusy = true;
					await ApiService.OnAppLaunch(false);
					AC.SetUserId(StorageUsers.Me.email);
				}
				
				StorageUsers.SetActiveExam(examCodeName);
				Theme.SwitchTheme(StorageUsers.ActiveExam);

				AC.TrackChooseExam(examCodeName);
				LearnStorage.IsLoaded = false;
			} catch (Exception ex) {
				await App.ErrorAsync($"Unable to initialize choose exam page - {ex.Message}",
				                     "Oops!", "OK", ex);
			} finally {
				ViewModel.IsBusy = false;
			}
		}

		[HandleExceptions]
		private void ChooseYourExam_Tapped(object sender, EventArgs e)
		{
			AppShell.Goto<WelcomePage>();
		}

		public async void ContinueButton_Clicked(object sender, EventArgs e)
		{
			try {
				if (!ViewModel.IsContinueEnabled) return;
				if (!OfflinePopup.CheckInternet(true) && !PremiumAccess.HasPremiumAccess()) {
					await App.AlertAsync("Try again when internet connection appeared. " + Environment.NewLine +
					                      "NOTE: offline access to the app is available for Premium Users", "Information", "OK");
					return;
				}
				
				ViewModel.IsBusy = true;
				// Returning here with IsBusy already set is safe: the finally block clears it on
				// every exit path, including this one.
				var activeExam = ViewModel.Exams.FirstOrDefault(ex => ex.IsSelected);
				if(activeExam == null) return;

				await InitActiveExam(activeExam.CodeName);
				await Task.Run(() => { StoragePurchases.EnsurePaymentSavedOnServer(activeExam.CodeName); });

				// On iOS the permission popup is shown at most once per page instance; that tap
				// ends there, and the next Continue tap goes on to the loader.
				if (Device.RuntimePlatform == Device.iOS && 
					!_isNotificationsShown && 
					!PlatformDelegates.CheckNotifications()) {
					
					await EnableNotificationsPopup.Show();
					_isNotificationsShown = true;
					return;
				}
				
				await LoadingContentPopup.Show("Loading...");
				AppShell.Goto<LoadLibraryPage>();
			} catch (Exception ex) {
				App.Error($"Unable to go to next page - {ex.Message}", "Oops!", "OK", null);
			} finally {
				ViewModel.IsBusy = false;
			}
		}

		private async void Exam_Tapped(object sender, EventArgs args)
		{
			try {
				var tappedBindingConext = (sender as BindableObject)?.BindingContext as ChooseExamViewModel.Exam;

				// Coming-soon exams are never selectable; tapping one shows a release notice or
				// the purchase popup instead.
				if (tappedBindingConext.IsComingSoon) {
					if (PremiumAccess.IsBoughtAllExams()) {
						await App.AlertAsync($"You will have access to {tappedBindingConext.CodeName} exam once it will be released." +
						                     "\nPlease wait.", "Congratulations!", "OK");
					} else {
						await BuyExamPopup.Show(PremiumFeature.Profile, false, true);
					}
				} else {
					foreach (var exam in ViewModel.Exams) {
						if (ReferenceEquals(exam, tappedBindingConext)) {

							if (!tappedBindingConext.IsComingSoon) {
								// Tapping the selected exam again clears it, so no exam may be
								// selected and Continue is disabled again.
								exam.IsSelected = !exam.IsSelected;
							}
						} else {
							exam.IsSelected = false;
						}
					}

					// Continue is enabled only while some exam is selected; ContinueButton_Clicked
					// returns early otherwise.
					ViewModel.IsContinueEnabled = ViewModel.Exams.Any(e => e.IsSelected);
				}
			} catch (Exception ex) {
				await App.ErrorAsync("Unable to select exam\n" + ex.Message, "Oops!", "OK", ex);
			}
		}
	}
}
