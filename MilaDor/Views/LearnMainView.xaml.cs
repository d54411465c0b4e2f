using System;
using System.Linq;
using MilaDor.DAL;
using MilaDor.Models;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.Xaml;

namespace MilaDor.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class LearnMainView : ContentView
	{
		public static LearnMainView Instance;

		public static LearnMainTabViewModel ViewModel { get; } = new LearnMainTabViewModel();

		public LearnMainView()
		{
			InitializeComponent();
			BindingContext = ViewModel;
			Instance = this;
		}

		[HandleExceptions]
		public static void InitView()
		{
			ViewModel.Init();

			Device.BeginInvokeOnMainThread(() => { NotifyUserIfExamChanged(); });
		}

		/// <summary>
		///     Notification about exam structure changes
		/// </summary>
		[HandleExceptions]
		static void NotifyUserIfExamChanged()
		{
			if (StorageUsers.ActiveExam != 900) return;

			if (StorageUsers.Me?.is_exam_changed_popup_shown >= 1) return;

#if !DEBUG
				if (MainRepository.LocalTestsPassed.Any(e => e.exam_number == 900))
			{
				App.Alert(
					"AZ-900 exam structure has been updated by Microsoft" +
					" and then in " + App.AppName + " app." + Environment.NewLine +
					"This change may affect your progress in particular tests." + Environment.NewLine +
					"Please review new exam structure.", "Information", "Ok, I understand");
				}
#endif

			StorageUsers.UpdateExamChangedPopup();
		}

		internal static void OnTestComplete(Category testCategory)
		{
			foreach (var section in ViewModel.Sections)
			foreach (var cat in section.Categories)
				cat.UpdateUI();
		}

		[HandleExceptionsAlert]
		void Category_Tapped(object sender, EventArgs e)
		{
			var clickedCategory = (sender as BindableObject).BindingContext as Category;

			AC.TrackClickCategory(clickedCategory.TitleAndNumber, StorageUsers.ActiveExamStr);

			DocsPage.InitPage(clickedCategory);

			AppShell.Goto<DocsPage>();
		}
	}
}
