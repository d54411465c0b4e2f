/*
 * Holds the bindable state for an exam purchase screen: price text, header, feature text, plan-tab
 * visibility and which plan tab is selected. Each setter ignores unchanged values and raises
 * change notifications, including for the read-only properties derived from it, so bindings to
 * PriceTime, IsOneExamTabActive and TintColor refresh. ExamsCount reads the exam list held by
 * ChooseExamPage.ViewModel.
 */
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Essentials;
using MilaDor.Models;

namespace MilaDor.Views
{
  public class BuyExamViewModel : ViewModels.ViewModelBase
  {
    /// <summary>
    /// The "Loading..." placeholder is also compared in PriceTime, so changing this text means
    /// changing that check too.
    /// </summary>
    string _Price = "Loading...";

    public string ExamName { get => StorageUsers.ActiveExamStr; }
    public string Price { get => _Price;
      set
      {
        if (string.Equals(_Price, value))
          return;
        _Price = value;
        // PriceTime has no setter and depends on Price, so it must be notified here; for example,
        // setting "$9.99" makes PriceTime return "/ lifetime".
        OnPropertyChanged(nameof(PriceTime));
        OnPropertyChanged(nameof(Price));
      }
    }

    public string PriceTime
    {
      get
      {
        // The suffix stays hidden until a real price replaces the placeholder.
        if (Price == "Loading...")
          return "";

        return "/ lifetime";
      }
    }

    string _ActiveExamName;

    public string ActiveExamName
    {
      get => _ActiveExamName;
      set
      {
        if (string.Equals(_ActiveExamName, value))
          return;
        _ActiveExamName = value;
        OnPropertyChanged(nameof(ActiveExamName));
      }
    }

    string _MaxPrice = "Loading...";
    public string MaxPrice
    {
      get { return _MaxPrice; }
      set
      {
        if (string.Equals(_MaxPrice, value))
          return;
        _MaxPrice = value;
        OnPropertyChanged(nameof(MaxPrice));
      }
    }

    bool _IsShowMaxPrice;

    public bool IsShowMaxPrice
    {
      get { return _IsShowMaxPrice; }
      set
      {
        if (_IsShowMaxPrice == value)
          return;
        _IsShowMaxPrice = value;
        OnPropertyChanged(nameof(IsShowMaxPrice));
      }
    }

    string _Header = "Upgrade Now!";

    public string Header
    {
      get { return _Header; }
      set
      {
        if (string.Equals(_Header, value))
          return;
        _Header = value;
        OnPropertyChanged(nameof(Header));
      }
    }

    string _FeatureString;

    public string FeatureString
    {
      get { return _FeatureString; }
      set
      {
        if (string.Equals(_FeatureString, value))
          return;
        _FeatureString = value;
        OnPropertyChanged(nameof(FeatureString));
      }
    }

    bool _IsPlansTabsVisible;

    public bool IsPlansTabsVisible
    {
      get { return _IsPlansTabsVisible; }
      set
      {
        if (_IsPlansTabsVisible == value)
          return;
        _IsPlansTabsVisible = value;
        OnPropertyChanged(nameof(IsPlansTabsVisible));
      }
    }

    bool _IsAllExamsTabActive = false;

    public bool IsAllExamsTabActive
    {
      get { return _IsAllExamsTabActive; }
      set
      {
        if (_IsAllExamsTabActive == value)
          return;
        _IsAllExamsTabActive = value;
        // IsOneExamTabActive and TintColor are computed from this flag, so these notifications are
        // the only way their bindings learn of a tab switch.
        OnPropertyChanged(nameof(IsOneExamTabActive));
        OnPropertyChanged(nameof(TintColor));
        OnPropertyChanged(nameof(IsAllExamsTabActive));
      }
    }

    public bool IsOneExamTabActive { get => !IsAllExamsTabActive; }

    public Color TintColor
    {
      get
      {
        if (IsAllExamsTabActive)
        {
          return Color.Black;

        }
        else
        {
          return Theme.MainColor;
        }
      }
    }

    public bool IsAWS { get => App.IsAWS; }

    /// <summary>
    /// Exactly one of IsAWS and IsAzure is true at any time.
    /// </summary>
    public bool IsAzure { get => !IsAWS; }

    public int ExamsCount
    {
      get
      {
        try
        {
          var viewModel = ChooseExamPage.ViewModel;
          // Only exams not flagged IsComingSoon are counted; a null view model or null list gives
          // null, which falls back to 7.
          var examsCount = viewModel?.Exams?.Count(e => !e.IsComingSoon);
          return (examsCount ?? 7);
        }
        catch
        {
          // Any exception while reading the list also yields the same fallback of 7.
          return 7;
        }
      }
    }
  }
}
