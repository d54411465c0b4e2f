/*
 * Shows the videos from LearnStorage through one static view model shared by every instance, and
 * handles taps on its items. InitView copies the stored list into the view model on the main
 * thread and clears the busy flag that the constructor sets while the two lists differ. A tap
 * either toggles and saves a video's watched state, when premium access allows, or opens its URL
 * in a web page with playback parameters added.
 */
using MilaDor.Models;
using MilaDor.Services;
using System;
using System.Runtime.CompilerServices;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MilaDor.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class VideosTabView : ContentView
	{
        public static VideosTabViewModel ViewModel { get; } = new VideosTabViewModel();

		public VideosTabView()
		{
			InitializeComponent();
			this.BindingContext = ViewModel; // on ContentView level to use ViewModel in the app
            // This is a reference comparison, so the view stays busy until LoadVideos has assigned
            // the exact list object held by storage.
            ViewModel.IsBusy = ViewModel.Videos != LearnStorage.Videos;
        }

        [HandleExceptionsAlert]
        public static void InitView()
        {
            LoadVideos();
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        static void LoadVideos()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                ViewModel.Videos = LearnStorage.Videos;
                ViewModel.IsBusy = false;
            });
        }

        [HandleExceptionsAlert(true)]
        void MarkAsWatched_Tapped(object sender, EventArgs e)
        {
            MarkAsWatched(sender, e);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        void MarkAsWatched(object sender, EventArgs e)
        {
            if (!PremiumAccess.CanTrackProgressInVideos())
            {
                return;
            }

            // A tapped element whose binding context is not a Video is ignored.
            if (!((sender as BindableObject).BindingContext is Video video))
            {
                return;
            }

            video.IsWatched = !video.IsWatched;
            LearnStorage.UpdateProgress(video);
        }

        [HandleExceptionsAlert(true)]
        void VideoBlock_Tapped(object sender, EventArgs e)
        {
            OpenVideo(sender, e);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        void OpenVideo(object sender, EventArgs e)
        {
            Video video = (sender as BindableObject).BindingContext as Video;
            string url = video.URL;

            if (Device.RuntimePlatform == Device.iOS)
            {
                url = video.URL.Replace("watch?", "watch_popup?");
            }

            // These are joined with '&', so they extend the query string the URL already has.
            url += "&autoplay=1&controls=0&fs=0&modestbranding=0&rel=0";

            WebPage.Show(url, video.Title, true);
        }
    }
}
