/*
 * Holds the bindable state for a page that shows web content: a web source and its URL text, a
 * back path, and flags for the progress indicator, full-screen mode, the top panel and the close
 * button. Each setter returns early on an equal value, so a change notification is raised only on
 * real changes. Title and open-external visibility are derived from the progress flag and a
 * premium check whose result is cached in a static field. SetProgressVisible is the public way to
 * change progress, and in full-screen mode it also switches the top panel and close button.
 */
using System;
using MilaDor.ViewModels;
using Xamarin.Forms;
using MilaDor.Services;
using Xamarin.Essentials;
using Device = Xamarin.Forms.Device;

namespace MilaDor.Views
{
    public class WebPageViewModel : ViewModelBase
    {
        /// <summary>
        /// Static, so all instances share one premium result once it has been computed.
        /// </summary>
        private static bool? _hasPremium;
        private WebViewSource _webViewSource;
        private string _url;
        private string _backPath;
        private bool _isProgressVisible;
        private bool _isFullScreen;
        /// <summary>
        /// Starts true, so the top panel shows until something hides it.
        /// </summary>
        private bool _isTopPanelVisible = true;
        private bool _isCloseButtonVisible;

        /// <summary>
        /// Setting this does not update UrlAsString; the two are kept separately.
        /// </summary>
        public WebViewSource Url
        {
            get => _webViewSource;
            set
            {
                if (Equals(_webViewSource, value)) return;
                _webViewSource = value;
                OnPropertyChanged(nameof(Url));
            }
        }
        public string UrlAsString
        {
            get => _url;
            set
            {
                if (string.Equals(_url, value, StringComparison.Ordinal)) return;
                _url = value;
                OnPropertyChanged(nameof(UrlAsString));
            }
        }
        public string BackPath
        {
            get => _backPath;
            set
            {
                if (string.Equals(_backPath, value, StringComparison.Ordinal)) return;
                _backPath = value;
                OnPropertyChanged(nameof(BackPath));
            }
        }

        public bool IsProgressVisible
        {
            get => _isProgressVisible;
            // Private setter; outside code goes through SetProgressVisible. The two computed
            // properties are notified too because both read this value.
            private set
            {
                if (_isProgressVisible == value) return;
                _isProgressVisible = value;
                OnPropertyChanged(nameof(IsTitleVisible));
                OnPropertyChanged(nameof(IsOpenExternalVisible));
                OnPropertyChanged(nameof(IsProgressVisible));
            }
        }

        public bool IsTitleVisible => !IsProgressVisible;

        public bool? HasPremium
        {
            get
            {
                try
                {
                    // ??= calls the check only while the cache is null. If it throws, false is
                    // returned and nothing is cached, so the next read calls the check again.
                    return _hasPremium ??= PremiumAccess.HasPremiumAccess();
                }
                catch
                {
                    return false;
                }
            }
        }
        /// <summary>
        /// Needs HasPremium to be exactly true; false or null hides the button.
        /// </summary>
        public bool IsOpenExternalVisible => !IsProgressVisible && HasPremium == true;

        public bool IsFullScreen
        {
            get => _isFullScreen;
            set
            {
                if (_isFullScreen == value) return;
                _isFullScreen = value;
                OnPropertyChanged(nameof(IsFullScreen));
            }
        }
        public bool IsTopPanelVisible
        {
            get => _isTopPanelVisible;
            set
            {
                if (_isTopPanelVisible == value) return;
                _isTopPanelVisible = value;
                OnPropertyChanged(nameof(IsTopPanelVisible));
            }
        }
        public bool IsCloseButtonVisible
        {
            get => _isCloseButtonVisible;
            set
            {
                if (_isCloseButtonVisible == value) return;
                _isCloseButtonVisible = value;
                OnPropertyChanged(nameof(IsCloseButtonVisible));
            }
        }

        /// <summary>
        /// Outside full screen only progress changes. In full screen, visible=true shows the top
        /// panel and hides the close button, and visible=false does the reverse.
        /// </summary>
        public void SetProgressVisible(bool visible)
        {
            IsProgressVisible = visible;
            if (IsFullScreen)
            {
                IsTopPanelVisible = visible;
                IsCloseButtonVisible = !visible;
            }
        }
    }
}
