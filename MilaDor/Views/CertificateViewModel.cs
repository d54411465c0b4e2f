using System;
using System.IO;
using MilaDor.APIClient;
using MilaDor.Models;
using MilaDor.Services;
using MilaDor.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace MilaDor.Views
{
    /// <summary>
    /// The certificate page's state. The image comes from the backend, drawn for the user's name,
    /// the exam and the date of the last passed exam at the Real level, and is kept in
    /// CertificateFilePath.
    /// </summary>
    public class CertificateViewModel : ViewModelBase
    {
        public string AppName => App.AppName;
        public string TechnologyName => App.TechnologyName;
        public string ProviderName => App.IsAWS ? "Amazon" : "Microsoft";

        /// <summary>
        /// Recomputed on every read from ActiveExamStr, so each exam keeps its own file; for AZ-900
        /// it is certificate_AZ-900.png in the app data folder.
        /// </summary>
        public string CertificateFilePath => Path.Combine(FileSystem.AppDataDirectory, $"certificate_{StorageUsers.ActiveExamStr}.png");

        private string _examSimulation;
        public string ExamSimulation { get => _examSimulation; set => SetProperty(ref _examSimulation, value); }

        private string _inAppStr;
        public string InAppStr { get => _inAppStr; set => SetProperty(ref _inAppStr, value); }

        private string _examName;
        public string ExamName { get => _examName; set => SetProperty(ref _examName, value); }

        private Color _mainColor;
        public Color MainColor
        {
            get => _mainColor;
            // ShareButtonColor is derived from both MainColor and IsShareLocked, so both setters
            // notify it.
            set => SetProperty(ref _mainColor, value, onChanged: () => OnPropertyChanged(nameof(ShareButtonColor)));
        }

        private bool _isFreeUser;
        public bool IsFreeUser
        {
            get => _isFreeUser;
            set => SetProperty(ref _isFreeUser, value, onChanged: () => OnPropertyChanged(nameof(IsPremiumUser)));
        }

        /// <summary>
        /// Refreshed through the onChanged callback in IsFreeUser's setter.
        /// </summary>
        public bool IsPremiumUser => !IsFreeUser;

        private bool _isShareLocked = true;
        public bool IsShareLocked
        {
            get => _isShareLocked;
            set => SetProperty(ref _isShareLocked, value, onChanged: () => OnPropertyChanged(nameof(ShareButtonColor)));
        }

        public Color ShareButtonColor => IsShareLocked ? Color.Gray : MainColor;

        private ImageSource _certificateImageSource;
        public ImageSource CertificateImageSource { get => _certificateImageSource; set => SetProperty(ref _certificateImageSource, value); }

        private bool _isExpanded1, _isExpanded2, _isExpanded3, _isExpanded4;
        public bool IsExpanded1 { get => _isExpanded1; set => SetProperty(ref _isExpanded1, value); }
        public bool IsExpanded2 { get => _isExpanded2; set => SetProperty(ref _isExpanded2, value); }
        public bool IsExpanded3 { get => _isExpanded3; set => SetProperty(ref _isExpanded3, value); }
        public bool IsExpanded4 { get => _isExpanded4; set => SetProperty(ref _isExpanded4, value); }

        /// <summary>
        /// Asks the backend for the certificate, stores it in CertificateFilePath and shows it.
        /// Sharing is unlocked for a premium user who passed the exam at the Real level; anyone
        /// else gets the certificate without a date.
        /// </summary>
        public void SetCertificateImage()
        {
            try
            {
                var lastPassed = QuestionsBank.GetLastPassed();
                var isPassed = lastPassed != null && QuestionsBank.GetExamModel(lastPassed.id).UserLevel == UserLevel.Real;
                // A passed exam is dated by its end time, falling back to its start time; with
                // neither, or when not passed, the date is null and the certificate comes without
                // one.
                var date = isPassed ? (lastPassed.end_time ?? lastPassed.start_time)?.ToString("yyyy-MM-dd") : null;

                // Called synchronously; InitPage runs this method on a worker thread so the page
                // is not held up.
                var image = Api.Instance.Certificate(StorageUsers.Me.email, StorageUsers.Me.full_name, ExamName, date);
                if (image == null)
                    throw new InvalidOperationException("No certificate received from the server.");
                // The response is Base64 text; a malformed string throws FormatException before
                // the write, so the catch below reports it and any earlier file stays as it was.
                File.WriteAllBytes(CertificateFilePath, Convert.FromBase64String(image));

                // Bound properties are changed on the main thread, since this method runs on a
                // worker thread.
                Device.BeginInvokeOnMainThread(() =>
                {
                    CertificateImageSource = ImageSource.FromFile(CertificateFilePath);
                    // On any failure above this is never reached, so sharing stays locked as
                    // InitPage left it.
                    IsShareLocked = IsFreeUser || !isPassed;
                });
            }
            catch (Exception ex)
            {
                App.Error("Unable to get the certificate - " + ex.Message, ex: ex);
            }
            finally
            {
                // Posted from finally, so the busy flag clears on the main thread after both
                // success and failure.
                Device.BeginInvokeOnMainThread(() => IsBusy = false);
            }
        }

        /// <summary>
        /// Deletes only the active exam's file, since the path follows ActiveExamStr.
        /// </summary>
        public void DeleteCertificateFile()
        {
            if (File.Exists(CertificateFilePath))
                File.Delete(CertificateFilePath);
        }
    }
}
