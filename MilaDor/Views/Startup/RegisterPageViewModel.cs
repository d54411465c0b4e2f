/*
 * Holds the email, full name and password entered on a registration screen as bindable properties,
 * each raising a change notification only when its value actually differs by ordinal comparison.
 * ResetFields clears all three through the setters so bound views refresh, and OtherAppName picks
 * a label from App.IsAWS.
 */
using System;
using Xamarin.Forms;

namespace MilaDor.Views.Startup
{
    public class RegisterPageViewModel : MilaDor.ViewModels.ViewModelBase

    {
        public string Email
        {
            get => email;
            set
            {
                if (string.Equals(this.email, value, System.StringComparison.Ordinal))
                    return;
                this.email = value;
                
                OnPropertyChanged();
            }
        }
        
        public string FullName
        {
            get => fullName;
            set
            {
                if(string.Equals(this.fullName, value, System.StringComparison.Ordinal))
                    return;
                this.fullName = value;
                OnPropertyChanged();
            }
        }
        public string Password
        {
            get => password;
            set
            {
                if (string.Equals(this.password, value, System.StringComparison.Ordinal))
                    return;
                this.password = value;

                OnPropertyChanged();
            }
        }
        private string email;
        private string fullName;
        private string password;
        public string OtherAppName
        {
            get
            {
                
                // Recomputed on every read, with no backing field or notification, so a binding
                // won't refresh on its own if App.IsAWS changes.
                if (!App.IsAWS)
                {
                    return "Learn AWS";
                }

                return "Learn Azure";
            }
        }

        internal void ResetFields()
        {
           // The chained assignment runs right to left, Password then FullName then Email, and
           // only fields not already empty raise PropertyChanged.
           Email = FullName = Password = string.Empty;
        }
    }
}
