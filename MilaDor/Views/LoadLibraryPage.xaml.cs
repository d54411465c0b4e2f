/*
 * Shows a loading popup while the page appears, makes sure local learning storage is loaded and
 * exam prices are fetched, then routes to the exams tab of the main shell. If anything escapes
 * that sequence, it routes to the exam chooser instead. DownloadAppContent does the loading: it
 * hides notifications first and finishes on the main thread with an optional callback and a popup
 * hide.
 */
using System;
using System.Threading.Tasks;
using MilaDor.Models;
using MilaDor.Services;
using Xamarin.Forms;

namespace MilaDor.Views
{
    public partial class LoadLibraryPage : ContentPage
    {
        public LoadLibraryPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Nothing awaits this async void method, so this try/catch is the only place its failures
        /// are handled.
        /// </summary>
        protected override async void OnAppearing()
        {
            try
            {
                base.OnAppearing();

                await LoadingContentPopup.Show("Loading library...");

                await DownloadAppContent(null, true);

                AppShell.GotoMain("//main/exams", true);
            }
            catch
            {
                AppShell.Goto<ChooseExamPage>();
            }
            finally
            {
                LoadingContentPopup.Hide();
            }
        }

        /// <summary>
        /// Loading happens only while LearnStorage is not loaded; when it already is, the method
        /// just hides notifications and returns without invoking onComplete.
        /// </summary>
        private async Task DownloadAppContent(Action onComplete = null, bool checkJsonLibrary = true)
        {
            // hide notification popup
            NotificationViewModel.Instance.IsNotificationsVisible = false;
            NotificationViewModel.Instance.RaiseNotificationsOnPropertyChanged();

            if (!LearnStorage.IsLoaded)
            {
                try
                {
                    // load learn storage
                    LearnStorage.Load();

                    // get prices in the background
                    await Task.Run(() => BuyExamPopup.InitPrices());
                }
                catch (UnauthorizedAccessException ex)
                {
                    // Access errors are only logged, and other errors show an error dialog.
                    // Neither is rethrown, so OnAppearing still goes on to the main exams route.
                    Logger.Error(ex, nameof(DownloadAppContent));
                }
                catch (Exception ex)
                {
                    App.Error("Unable to load exam. " + Environment.NewLine + ex.Message, "Oops!", "OK", ex);
                }
                finally
                {
                    // The callback and popup hide are posted to the main thread, so they may run
                    // after this method has returned, and any exception inside them is swallowed.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        try
                        {
                            onComplete?.Invoke();

                            // hide downloading content popup
                            LoadingContentPopup.Hide();
                        }
                        catch
                        {
                        }
                    });
                }
            }
        }
    }
}
