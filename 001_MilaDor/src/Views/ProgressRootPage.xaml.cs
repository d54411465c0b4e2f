using System;
using System.ComponentModel;
using MilaDor.APIClient;
using MilaDor.APIClient.UserData;
using MilaDor.DAL.Repos;
using MilaDor.Services;
using MilaDor.Views.ProgressSubPages;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MilaDor.Views
{
    [DesignTimeVisible(true)]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProgressRootPage : ContentPage
    {
        /// <summary>
        /// Set by each constructor run, so it refers to the most recently created page, not
        /// necessarily the one on screen.
        /// </summary>
        public static ProgressRootPage Instance { get; private set; }

        public ProgressRootPage()
        {
            InitializeComponent();
            Instance = this;

            this.BindingContext = ViewModel;

            Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SetUseSafeArea(this.On<Xamarin.Forms.PlatformConfiguration.iOS>(), true);
        }

        [HandleExceptionsAlert(true)]
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Runs on every appearance, so each return to this page is recorded as a separate
            // visit.
            TrackProgress();
        }

        [HandleExceptions]
        private void TrackProgress()
        {
            ExamsRepository.GetInstance().TrackProgressView();
        }

        [HandleExceptionsAlert]

        public static void ChangeExam_Clicked(object sender, EventArgs e)
        {
            ExamSelectionPopup.ShowUI();
        }

        /// <summary>
        /// Any failure during navigation or the premium popup is swallowed, so the tap silently
        /// does nothing.
        /// </summary>
        private async void BecomePremium_Clicked(object sender, EventArgs e)
        {
            try
            {
                // Navigates to the exams route first, so the premium offer appears over that page
                // rather than over progress.
                AppShell.GotoMain("//main/exams");
                await BuyExamPopup.Show(PremiumFeature.ProgressTracker);
            }
            catch { }
        }

        [HandleExceptionsAlert(true)]
        public void UpdateTabsUI(bool isOverall)
        {

            // Both branches clear the content before fading, so the old subpage is never visible
            // during the 20 ms fade.
            if (isOverall)
            {
                _scroll.Content = null;
                _buttonOverall.BackgroundColor = (Color)AppStyle.GetColor(AppStyle.ColorType.LightTabsSelected);
                _buttonPerSection.BackgroundColor = (Color)AppStyle.GetColor(AppStyle.ColorType.TabUnselectedCell);
                _buttonOverall.TextColor = AppStyle.WhiteColor;
                _buttonPerSection.TextColor = AppStyle.SectionColors[0];
                AnimationHelper.FadeIn(20, _scroll, () =>
                {
                    // A new subpage is built on every tab switch, so its state is not kept between
                    // switches.
                    _scroll.Content = new OverallPage();
                    AnimationHelper.FadeOut(500, _scroll, () => { });
                });
            }
            else
            {
                _scroll.Content = null;
                _buttonPerSection.BackgroundColor = (Color)AppStyle.GetColor(AppStyle.ColorType.LightTabsSelected);
                _buttonOverall.BackgroundColor = (Color)AppStyle.GetColor(AppStyle.ColorType.TabUnselectedCell);
                _buttonOverall.TextColor = AppStyle.SectionColors[0];
                _buttonPerSection.TextColor = AppStyle.WhiteColor;

                AnimationHelper.FadeIn(20, _scroll, () =>
                {
                    _scroll.Content = new PerSectionPage();
                    AnimationHelper.FadeOut(500, _scroll, () => { });
                });
            }
        }


        [HandleExceptionsAlert]
        private void TabButton_Clicked(object sender, EventArgs e)
        {
            // Any sender other than the overall button selects the per-section view.
            UpdateTabsUI(sender == _buttonOverall);
        }

        internal void SetDemoStats()
        {
            bool debug = App.IsDebug;
        }
    }
}
