/*
 * Binds the shared notification view model to a list, passes tapped items to its
 * NotificationTapped command, and marks new notifications as seen when they appear: the stored
 * record updates at once, while the on-screen flag clears about three seconds later.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MilaDor.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NotificationsView : ContentView
    {
        /// <summary>
        /// Every instance binds to this one shared view model, so all views show the same state.
        /// </summary>
        public static NotificationViewModel ViewModel => NotificationViewModel.Instance;

        public NotificationsView()
        {
            InitializeComponent ();
            BindingContext = ViewModel;
        }

        public static void InitView()
        {
        }

        private void ListView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            ViewModel.NotificationTapped?.Execute(e.Item);
        }

        [HandleExceptions]
        private void ListView_ItemAppearing(object sender, ItemVisibilityEventArgs e)
        {
            if (!(e.Item is NotificationItem notification) || !notification.IsNew)
                return;

            // Waiting on a background task keeps the UI responsive, and the flag change is posted
            // back to the main thread because bound properties update the UI.
            System.Threading.Tasks.Task.Run(() =>
            {
                System.Threading.Thread.Sleep(3000);

                Device.BeginInvokeOnMainThread(() =>
                {
                    try
                    {
                        notification.IsNew = false;
                        ViewModel.RaiseNotificationsOnPropertyChanged(null);
                    }
                    catch
                    {
                    }
                });
            });

            // This runs right away, so the stored record is marked seen even though the visible
            // flag is still set during the delay.
            if (notification.LocalNotification != null)
            {
                notification.LocalNotification.is_new = false;
                DAL.MainRepository._DB.Update(notification.LocalNotification);
            }
        }
    }
}
