/*
 * Code-behind for a Xamarin.Forms progress page whose state lives in one static view model shared
 * by every instance and bound as the page's BindingContext. Each time the page appears it
 * refreshes the premium flag, theme colour and statistics, then passes the passed-quiz total and
 * the active exam string to AC.TrackProgress. The two tab buttons switch between overall and
 * per-section views by flipping view-model flags and swapping the buttons' colours. Other handlers
 * navigate to exam selection or to the exams tab with a purchase popup.
 */
using System;
using System.ComponentModel;
using MilaDor.APIClient;
using MilaDor.Models;
using MilaDor.Services;
using MilaDor.ViewModels;
using System.Runtime.CompilerServices;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MilaDor.Views
{
    [DesignTimeVisible(true)]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProgressRootPage : ContentPage
    {
        public static ProgressRootPage Instance { get; private set; }

        /// <summary>
        /// Static, so stats and tab flags persist across page instances and stay reachable without
        /// a page reference.
        /// </summary>
        public static ProgressViewModel ViewModel { get; set; } = new ProgressViewModel();
        
        
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        protected override void OnAppearing() {
            base.OnAppearing();
            ViewModel.IsShowGetPremium = !PremiumAccess.HasPremiumAccess();
            ViewModel.MainColor = Theme.MainColor;
            ViewModel.SetContentStats();
            ViewModel.SetExamStats();
            ViewModel.CalculateQuizzesPassed();

            // Runs after CalculateQuizzesPassed so that TrackProgress reads the freshly computed
            // TotalQuizzesPassed.
            TrackProgress();
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        static void TrackProgress() {
            AC.TrackProgress(ViewModel.TotalQuizzesPassed, StorageUsers.ActiveExamStr, false);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        static void ButtonLogout_OnClicked(object sender, EventArgs e) {
            Theme.UpdateStatusBarDefault();
            AppShell.Goto<ChooseExamPage>(null);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void UpdateTabsUI(bool isOverall) {
            // The two flags are always opposite. The active tab's button is filled with the theme
            // colour and white text, and the other is inverted; for example, isOverall false fills
            // the per-section button.
            ViewModel.IsOverallTabActive = isOverall;
            ViewModel.IsSectionsTabActive = !isOverall;

            if (!isOverall) {
                _buttonPerSection.BackgroundColor = _buttonPerSection.BorderColor = Theme.MainColor;
                _buttonPerSection.TextColor = Color.White;

                _buttonOverall.BackgroundColor = _buttonOverall.BorderColor = Color.White;
                _buttonOverall.TextColor = Theme.MainColor;
            } else {
                _buttonOverall.BackgroundColor = _buttonOverall.BorderColor = Theme.MainColor;
                _buttonOverall.TextColor = Color.White;

                _buttonPerSection.BackgroundColor = _buttonPerSection.BorderColor = Color.White;
                _buttonPerSection.TextColor = Theme.MainColor;
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        void TabButton_OnClicked(object sender, EventArgs e) {
            // Any sender other than _buttonOverall selects the sections tab.
            if (sender == _buttonOverall)
                UpdateTabsUI(true);
            else
                UpdateTabsUI(false);
        }

        public ProgressRootPage()
        {
            InitializeComponent();
            // Each construction overwrites Instance, so it refers to the most recently created
            // page.
            Instance = this;

            this.BindingContext = ViewModel;

            Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SetUseSafeArea(this.On<Xamarin.Forms.PlatformConfiguration.iOS>(), true);
        }

        [HandleExceptionsAlert]

        public static void ChangeExam_Clicked(object sender, EventArgs e)
        {
            ButtonLogout_OnClicked(sender, e);
        }

        private async void BecomePremium_Clicked(object sender, EventArgs e)
        {
            try
            {
                // Navigation runs before the popup is awaited, and the empty catch discards
                // exceptions from either step.
                AppShell.GotoMain("//main/exams");
                await BuyExamPopup.Show(PremiumFeature.ProgressTracker);
            }
            catch { }
        }

        [HandleExceptionsAlert]
        private void TabButton_Clicked(object sender, EventArgs e)
        {
            // Same tab selection as TabButton_OnClicked, written as a single boolean comparison.
            UpdateTabsUI(sender == _buttonOverall);
        }

        internal void SetDemoStats()
        {
            bool debug = App.IsDebug;
        }
    }
}
