/*
 * Drives a category's docs page: InitPage fills a shared static view model, and every page
 * instance binds to that object in its constructor, so the values set by InitPage appear on
 * whichever instance is shown. Tapping a topic opens its URL in a web page. The read toggle saves
 * progress. The quiz button either offers premium or starts a test. Close and back both return to
 * the library route.
 */
namespace MilaDor.Views
{
    using System;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;
    using MilaDor.Models;
    using MilaDor.Services;
    using MilaDor.APIClient;
    using System.Runtime.CompilerServices;
    using System.Diagnostics.CodeAnalysis;
    using System.ComponentModel;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DocsPage : ContentPage, IBackButtonHandler
    {
        /// <summary>
        /// Static so InitPage can set values without holding a page instance.
        /// </summary>
        public static DocsPageViewModel ViewModel { get; set; } = new DocsPageViewModel();

        public DocsPage()
        {
            InitializeComponent();

            BindingContext = ViewModel;
        }

        [HandleExceptions]
        public static void InitPage(Category category)
        {
            InitPageInternal(category);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        static void InitPageInternal(Category category)
        {
            ViewModel.Title = category.Title;
            // The null-conditional leaves SectionTitle null when GetSection returns no section.
            ViewModel.SectionTitle = LearnStorage.GetSection(category)?.Title;
            ViewModel.Category = category;
            ViewModel.HeaderColor = Theme.MainColor;
            // Locked categories turn the quiz button into a premium offer, and
            // TakeQuizButton_Clicked branches on the same flag.
            ViewModel.QuizButtonText = category.IsLocked ? "Get Premium" : "Take Quiz";
        }

        [HandleExceptions]
        void CloseButton_Clicked(object sender, EventArgs e)
        {
            CloseButtonInternal(sender, e);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        void CloseButtonInternal(object sender, EventArgs e)
        {
            AppShell.GotoMain("//main/library", false);
        }

        void Topic_Tapped(object sender, EventArgs e)
        {
            var topic = (sender as BindableObject).BindingContext as Topic;
            WebPage.Show(topic.URL,
                         topic.Title,
                         false);
        }

        [HandleExceptionsAlert(true)]
        void MarkAsRead_Tapped(object sender, EventArgs e)
        {
            MarkAsReadInternal(sender, e);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        void MarkAsReadInternal(object sender, EventArgs e)
        {
            // Without premium progress tracking the tap does nothing, so the read state stays
            // unchanged.
            if (!PremiumAccess.CanTrackProgressInDocs())
            {
                return;
            }

            var topic = (sender as BindableObject).BindingContext as Topic;
            if (topic == null)
            {
                return;
            }

            // A second tap marks the topic unread again, and each change is written to storage.
            topic.IsRead = !topic.IsRead;

            LearnStorage.UpdateProgress(topic);
        }

        async void TakeQuizButton_Clicked(object sender, EventArgs e)
        {
            try
            {
                // A locked category shows the purchase popup and stops. Otherwise the test page is
                // initialized with this category before navigating to it.
                if (ViewModel.Category.IsLocked)
                {
                    await BuyExamPopup.Show(PremiumFeature.Quizzes, true, false);
                    return;
                }
                StartTestPage.InitPage(ViewModel.Category, false, true);
                AppShell.Goto<StartTestPage>(null);
            }
            catch
            {

            }
        }

        [HandleExceptions]
        void IBackButtonHandler.Back()
        {
            BackInternal();
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        void BackInternal()
        {
            // Back reuses the close handler with null arguments, which CloseButtonInternal never
            // reads.
            CloseButton_Clicked(null, null);
        }
    }
}
