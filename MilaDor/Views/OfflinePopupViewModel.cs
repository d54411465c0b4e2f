/*
 * Tracks device connectivity for an offline popup, exposing IsConnected and a user-facing Message
 * that raise change notifications only when their values change. CheckInternetAccess reads
 * Connectivity.NetworkAccess, sets both properties from it, and returns the connection state.
 */
using MilaDor.ViewModels;
using Xamarin.Essentials;

namespace MilaDor.Views
{
    public class OfflinePopupViewModel : ViewModelBase
    {
        public bool IsConnected
        {
            get => _isConnected;

            private set
            {
                if (_isConnected == value)
                    return;

                _isConnected = value;
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// Starts true, so a first check that finds Internet raises no notification.
        /// </summary>
        private bool _isConnected = true;

		public string Message 
        { 
            get => _message;

			set
			{
				// Ordinal comparison makes the check exact and case-sensitive; setting null over
				// null also returns early without notifying.
				if (string.Equals(_message, value, System.StringComparison.Ordinal))
					return;

				_message = value;
				OnPropertyChanged();
			}
		}
		private string _message = "You're offline now";


        public bool CheckInternetAccess()
		{
            // Every case except Internet reports disconnected. The setter notifies only when the
            // value actually changes.
            IsConnected = Connectivity.NetworkAccess == NetworkAccess.Internet;

            switch (Connectivity.NetworkAccess)
			{
				case NetworkAccess.Internet:
					// Message is left unchanged when online, so it keeps the text from the last
					// non-Internet check.
					break;
				case NetworkAccess.ConstrainedInternet:
					Message = "Limited Internet access";
					break;
				case NetworkAccess.Local:
                    Message = "Please connect to the Internet";
					break; 
                case NetworkAccess.Unknown:
                case NetworkAccess.None:
					Message = "You're offline now";
					break;
				default:
					Message = "Unknown network access type";
                    break;
			}

			return IsConnected;
		} 
    }
}
