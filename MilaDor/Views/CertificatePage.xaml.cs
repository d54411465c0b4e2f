/*
 * Drives the certificate screen: one static view model, shared by every instance of the page, is
 * bound as its context and filled by InitPage with exam name, theme colour and premium state.
 * InitPage locks sharing each time it runs and, when online, loads the certificate image on a
 * background task. Share_Clicked offers the saved certificate file through the platform share
 * sheet only while sharing is unlocked and the file exists. The other handlers collapse expanders,
 * open the upgrade or exam pages, and send back navigation to the exams tab.
 */
using System;
using System.Threading.Tasks;

using Xamarin.Essentials;
using Xamarin.Forms;

using MilaDor.Models;
using MilaDor.Services;

namespace MilaDor.Views
{
    public partial class CertificatePage : ContentPage, IBackButtonHandler
    {
        /// <summary>
        /// Static, so values set by InitPage are kept across page instances and seen by each of
        /// them.
        /// </summary>
        public static CertificateViewModel ViewModel { get; private set; } = new CertificateViewModel();
        public CertificatePage()
        {
            InitializeComponent();
            BindingContext = ViewModel;
        }
        public static void InitPage()
        {
            ViewModel.ExamSimulation = StorageUsers.ActiveExamStr + " exam simulation";
            ViewModel.InAppStr = App.AppName + " app.";
            ViewModel.ExamName = StorageUsers.ActiveExamStr;
            // Simply the negation of HasPremiumAccess.
            ViewModel.IsFreeUser = PremiumAccess.HasPremiumAccess() ? false : true;
            ViewModel.MainColor = Theme.MainColor;
            // Sharing starts locked on every init; Share_Clicked refuses while this stays true.
            ViewModel.IsShareLocked = true;

            // Offline, the image load is skipped and IsBusy is not set here.
            if (!MilaDor.Views.OfflinePopup.CheckInternet(true))
                return;

            // Busy only while the image is fetched; SetCertificateImage clears it.
            ViewModel.IsBusy = true;

            // Runs off the UI thread, so InitPage returns before the image is ready.
            Task.Run(() =>
            {
                ViewModel.SetCertificateImage();
            });
        }
        async void Share_Clicked(object s, EventArgs e)
        {
            try
            {
                // The early returns below still pass through finally, so IsBusy is cleared on
                // every path.
                ViewModel.IsBusy = true;
                if (ViewModel.IsShareLocked)
                {
                    App.Alert("Pass the exam to save & share the certificate");
                    return;
                }
                if (!System.IO.File.Exists(ViewModel.CertificateFilePath))
                {
                    App.Alert("Certificate file not found. Try again later or contact support.");
                    return;
                }
                await Share.RequestAsync(new ShareFileRequest
                {
                    File = new ShareFile(ViewModel.CertificateFilePath)
                });
            }
            catch (Exception ex)
            {
                App.Error("Unable to share certificate - " + ex.Message);
                return;
            }
            finally { ViewModel.IsBusy = false; }
        }
        async void Upgrade_Clicked(object s, EventArgs e)
        {
            await BuyExamPopup.Show(PremiumFeature.Profile);
        }
        async void PassExam_Clicked(object s, EventArgs e)
        {
            await ExamsMainView.OpenStartExamPage(true);
        }
        void Expander1_Tapped(object s, EventArgs e)
        {
            ViewModel.IsExpanded1 = false;
        }
        void Expander2_Tapped(object s, EventArgs e)
        {
            ViewModel.IsExpanded2 = false;
        }
        void Expander3_Tapped(object s, EventArgs e)
        {
            ViewModel.IsExpanded3 = false;
        }
        void Expander4_Tapped(object s, EventArgs e)
        {
            ViewModel.IsExpanded4 = false;
        }
        void BackButton_Clicked(object s, EventArgs e)
        {
            AppShell.GotoMain("//main/exams", false);
        }
        void IBackButtonHandler.Back()
        {
            // Reuses the on-screen back handler; its sender and args are not read.
            BackButton_Clicked(this, null);
        }
    }
}
