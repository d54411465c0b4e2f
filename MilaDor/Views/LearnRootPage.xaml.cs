/*
 * Binds the page to one static view model shared by every instance, and on each appearance runs
 * two one-time setup steps, scheduling motivational reminders and the critical version check,
 * before initializing the learn view. Other code can block or unblock the page through its bridge
 * interface, which toggles busy and enabled state on the main thread.
 */
using MilaDor.Controls;
using MilaDor.Models;
using MilaDor.Services;
using System;
using System.ComponentModel;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

namespace MilaDor.Views
{
  [DesignTimeVisible(true)]
  [XamlCompilation(XamlCompilationOptions.Compile)]
  public partial class LearnRootPage : ContentPage, IUIBridge
  {
    #region PRIVATE FIELDS

    /// <summary>
    /// Static, so these flags outlive any one page and each setup step runs at most once per app
    /// process, even when the page is recreated.
    /// </summary>
    private static bool _isCriticalVersionChecked;
    private static bool _isPushNotsScheduled;
    private static LearnRootPage _instance;

    #endregion PRIVATE FIELDS

    #region PUBLIC CONSTRUCTORS

    public LearnRootPage()
    {
      InitializeComponent();

      _instance = this;
      BindingContext = ViewModel;

      On<iOS>().SetUseSafeArea(true);
    }

    private void Header_Tapped(object sender, EventArgs e) =>
      NotificationViewModel.Instance.IsNotificationsVisible = false;

    #endregion PUBLIC CONSTRUCTORS

    #region PUBLIC PROPERTIES

    public static LearnRootPageViewModel ViewModel { get; } = new LearnRootPageViewModel();

    #endregion PUBLIC PROPERTIES

    #region PROTECTED METHODS

    protected override async void OnAppearing()
    {
      base.OnAppearing();

      if (!_isPushNotsScheduled)
      {
        await ReminderService.ScheduleMotivationalNotifications();
        _isPushNotsScheduled = true;
      }

      if (!_isCriticalVersionChecked)
      {
        StorageUsers.EnsureCriticalVersionUpdated();
        _isCriticalVersionChecked = true;
      }

      LearnMainView.InitView();
    }

    #endregion PROTECTED METHODS

    #region IUIBridge IMPLEMENTATION

    void IUIBridge.BlockContent()
    {
      // Queued onto the main thread so background callers can block the page; the page stays
      // disabled until UnblockContent runs.
      Device.BeginInvokeOnMainThread(() =>
      {
        IsBusy = true;
        IsEnabled = false;
      });
    }

    void IUIBridge.UnblockContent()
    {
      Device.BeginInvokeOnMainThread(() =>
      {
        IsBusy = false;
        IsEnabled = true;
      });
    }

    #endregion IUIBridge IMPLEMENTATION
  }
}
