/*
 * Lists quiz categories through a view model held in a static property, so static methods can
 * reach it without a view instance. Tapping a category either shows a purchase popup when it is
 * locked, or records the quiz start and navigates to the start page.
 */
using System;
using MilaDor.Models;
using MilaDor.Services;
using Xamarin.Forms;

namespace MilaDor.Views
{
    public partial class QuizListView : ContentView
    {
        public static QuizzesTabViewModel ViewModel { get; private set; }

        public QuizListView()
        {
            InitializeComponent();
            // Each new view replaces the shared static view model, so the static methods act on
            // the most recently created one.
            this.BindingContext = ViewModel = new QuizzesTabViewModel();
        }

        [HandleExceptions]
        public static void InitView()
        {
            ViewModel?.Init();
        }

        internal static void OnTestComplete(Category testCategory)
        {
            // Refreshes every category in every section, whichever category was passed in.
            foreach(var section in ViewModel.Sections)
            {
                foreach(var category in section.Categories)
                {
                    category.UpdateUI();
                }
            }
        }

        private async void Quiz_Tapped(object sender, EventArgs e)
        {
            try
            {
                var category = (sender as BindableObject).BindingContext as Category;

                if(category.IsLocked)
                {
                    await BuyExamPopup.Show(PremiumFeature.Quizzes, true, false);
                    return;
                }

                AC.TrackStartQuiz(category.TitleAndNumber, StorageUsers.ActiveExamStr);

                StartTestPage.InitPage(category, true, false);
                AppShell.Goto<StartTestPage>();
            }
            catch(Exception err)
            {
                // Catching here keeps exceptions from escaping the async void handler and reports
                // them to the user instead.
                await App.ErrorAsync("Unable to start quiz", "Oops!", "OK", err);
            }
        }
    }
}
