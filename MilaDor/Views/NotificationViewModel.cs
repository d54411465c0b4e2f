/*
 * Backs a notification bell and its list. NotificationItem wraps one stored notification row and
 * exposes display values derived from it: an icon and header color chosen by type, a relative
 * publish time and a highlight for unread items. NotificationViewModel is one shared instance that
 * holds the list and reloads the newest rows from MainRepository when the bell opens. Its badge
 * text and font size come from how many items are flagged new. Tapping an item clears that flag in
 * memory and in the database, closes the list and opens the item's URL on the main thread.
 */
using System;
using System.Linq;
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;
using MilaDor.DAL;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace MilaDor.Views
{
    /// <summary>
    /// One notification as shown in the list. Each setter returns early when the value is
    /// unchanged, so re-assigning the same data raises no change events.
    /// </summary>
    public class NotificationItem : ViewModels.ViewModelBase
    {
        #region Type Constants
        /// <summary>
        /// The constant names differ from their string values (TypeNewVersion holds "new_issue").
        /// Icon and HeaderColor match Type against these strings exactly, so any other spelling or
        /// case falls to their default branch.
        /// </summary>
        public const string TypeNewVersion = "new_issue";
        public const string TypeUpdate = "update";
        public const string TypeBonus = "bonus";
        public const string TypeBlog = "blog";
        public const string TypeComment = "comment";
        public const string TypeInfographic = "infographic";
        #endregion Type Constants

        #region Text
        private string _text;
        public string Text
        {
            get => _text;
            set
            {
                if (string.Equals(_text, value))
                {
                    return;
                }

                _text = value;
                OnPropertyChanged();
            }
        } 
        #endregion Text

        #region Type
        private string _type;

        /// <summary>
        /// Icon, HeaderColor and TypeAsStr are computed from Type and have no setters, so this
        /// setter raises their change events as well as its own.
        /// </summary>
        public string Type
        {
            get => _type;
            set
            {
                if (string.Equals(_type, value))
                {
                    return;
                }

                _type = value;
                OnPropertyChanged(nameof(TypeAsStr));
                OnPropertyChanged(nameof(Icon));
                OnPropertyChanged(nameof(HeaderColor));
                OnPropertyChanged();
            }
        }

        //uppercase, with underscores replaced
        public string TypeAsStr => Type?.ToUpperInvariant().Replace('_', ' ');
        #endregion Type
        
        #region Url
        private string _url;

        public string Url
        {
            get => _url;
            set
            {
                if (string.Equals(_url, value))
                {
                    return;
                }

                _url = value;
                OnPropertyChanged();
            }
        }
        #endregion Url
        
        #region IssueNumber
        private int? _issueNumber;

        public int? IssueNumber
        {
            get => _issueNumber;
            set
            {
                if (_issueNumber == value)
                {
                    return;
                }

                _issueNumber = value;
                OnPropertyChanged();
            }
        }
        #endregion IssueNumber
        
        #region PublishedDate
        private DateTime? _publishedDate;

        public DateTime? PublishedDate
        {
            get => _publishedDate;
            set
            {
                if (_publishedDate == value)
                {
                    return;
                }

                _publishedDate = value;
                OnPropertyChanged(nameof(PublishedDateAsStr));
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// A missing date shows as "Just now" rather than an empty label. Otherwise the text comes
        /// from Utils.GetTimeAgo.
        /// </summary>
        public string PublishedDateAsStr => PublishedDate.HasValue ? Utils.GetTimeAgo(PublishedDate.Value) : "Just now";
        #endregion PublishedDate

        #region IsNew
        private bool _isNew = false;

        /// <summary>
        /// Drives BackgroundColor, so toggling it also re-raises that property to update the row
        /// highlight.
        /// </summary>
        public bool IsNew
        {
            get => _isNew;
            set
            {
                if (_isNew == value)
                {
                    return;
                }

                _isNew = value;
                OnPropertyChanged(nameof(BackgroundColor));
                OnPropertyChanged();
            }
        }
        #endregion IsNew

        #region BackgroundColor
        /// <summary>
        /// Unread items get a tinted background and read items get none.
        /// </summary>
        public Color BackgroundColor => IsNew ? Color.FromHex("#225694AE") : Color.Transparent;
        #endregion BackgroundColor
        
        #region LocalNotification
        private MainRepository.DbNotification _localNotification;

        /// <summary>
        /// The stored row this item was built from, kept so a tap can write the read state back.
        /// The setter is private and is only assigned through FromLocalNotification. Items built
        /// directly, such as sample ones, leave it null.
        /// </summary>
        public MainRepository.DbNotification LocalNotification
        {
            get => _localNotification;
            private set
            {
                if (Equals(_localNotification, value))
                {
                    return;
                }

                _localNotification = value;
                OnPropertyChanged();
            }
        }
        #endregion LocalNotification

        #region Icon
        /// <summary>
        /// The returned string is converted to an image name through ImageSource's implicit
        /// conversion. An unknown or null Type logs an error on every read and yields an empty
        /// source.
        /// </summary>
        public ImageSource Icon
        {
            get
            {
                switch (Type)
                {
                    case TypeNewVersion: 
                        return "notification_issue";
                    case TypeUpdate: 
                        return "notificaiton_update";
                    case TypeBonus: 
                        return "notification_bonus";
                    case TypeBlog: 
                        return "notification_blog";
                    case TypeComment: 
                        return "notification_comment";
                    case TypeInfographic: 
                        return "notification_chart";
                    default:
                        Services.Logger.Error("Unknown notification type - "+Type);
                        return "";
                }
            }
        }
        #endregion Icon

        #region HeaderColor
        /// <summary>
        /// Uses the same type mapping as Icon. Unknown types log an error and fall back to black.
        /// </summary>
        public Color HeaderColor
        {
            get
            {
                switch (Type)
                {
                    case TypeNewVersion: 
                        return Color.FromHex("#F09C2D");
                    case TypeUpdate: 
                        return Color.FromHex("#409A5B");
                    case TypeBonus: 
                        return Color.FromHex("#3BB4B5");
                    case TypeBlog: 
                        return Color.FromHex("#1C77C3");
                    case TypeComment: 
                        return Color.FromHex("#A270B9");
                    case TypeInfographic: 
                        return Color.FromHex("#B74562");
                    default:
                        Services.Logger.Error("Unknown notification type - "+Type);
                        return Color.Black;
                }
            }
        }
        #endregion HeaderColor

        /// <summary>
        /// The object initializer runs each public setter in order, so every change event fires
        /// during construction. A null row throws NullReferenceException.
        /// </summary>
        public static NotificationItem FromLocalNotification(MainRepository.DbNotification n) => new NotificationItem
        {
            Text = n.text,
            Type = n.type,
            Url = n.url,
            PublishedDate = n.published_date,
            IsNew = n.is_new,
            IssueNumber = n.issue_id,
            LocalNotification = n
        };
    }

    public class NotificationViewModel : ViewModels.ViewModelBase
    {
        /// <summary>
        /// A single shared instance. The constructor is private, so every caller binds to and
        /// mutates this same list.
        /// </summary>
        public static NotificationViewModel Instance { get; } = new NotificationViewModel();

        private ObservableCollection<NotificationItem> _notifications = new ObservableCollection<NotificationItem>();

        /// <summary>
        /// Replacing the collection re-raises every dependent count property, because bindings on
        /// the old collection would not see the new one.
        /// </summary>
        public ObservableCollection<NotificationItem> Notifications { get => _notifications;
            set
            {
                if (Equals(_notifications, value))
                {
                    return;
                }

                _notifications = value;
                OnPropertyChanged(nameof(Count));
                OnPropertyChanged(nameof(NotificationCountText));
                OnPropertyChanged(nameof(NotificationsCountFontSize));
                OnPropertyChanged(nameof(HasNotifications));
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Counts only items flagged new, not the whole list. Bindings update only when the
        /// RaiseNotificationsOnPropertyChanged helper or the Notifications setter raises it,
        /// because item flag changes do not propagate here.
        /// </summary>
        public int Count => Notifications.Count(n => n.IsNew);

        public bool HasNotifications => Notifications.Any(n => n.IsNew);

        /// <summary>
        /// Caps the badge at two characters. A count of 12 shows "9+" and a count of 3 shows "3".
        /// </summary>
        public string NotificationCountText => Count>=10? "9+":Count.ToString();

        /// <summary>
        /// Switches to the smaller named size at the same 10-item threshold at which the text
        /// becomes "9+", so the wider text fits the badge.
        /// </summary>
        public double NotificationsCountFontSize => Count >= 10 ? 
            Device.GetNamedSize(NamedSize.Micro, typeof(Label)) : 
            Device.GetNamedSize(NamedSize.Small, typeof(Label));
        

        /// <summary>
        /// Both commands are created once in the constructor. NotificationTapped receives the
        /// tapped item as its command parameter.
        /// </summary>
        public Command BellTapped { get; }
        public Command NotificationTapped { get; }

        private bool _isNotificationsVisible;
        /// <summary>
        /// Also drives IsNotificationsHidden and BellIcon, so both are re-raised alongside it.
        /// </summary>
        public bool IsNotificationsVisible
        {
            get => _isNotificationsVisible;
            set
            {
                if (_isNotificationsVisible == value)
                {
                    return;
                }

                _isNotificationsVisible = value;
                OnPropertyChanged(nameof(IsNotificationsHidden));
                OnPropertyChanged(nameof(BellIcon));
                OnPropertyChanged(); //IsNotificationsVisible
            }
        }

        public bool IsNotificationsHidden => !IsNotificationsVisible;

        public ImageSource BellIcon => IsNotificationsVisible ? "bell_active" : "bell";


        private NotificationViewModel()
        {
            BellTapped = new Command(OnBellTapped);
            NotificationTapped = new Command(OnNotificationTapped);
        }

        /// <summary>
        /// Appends the newest stored row by published_date. It does not check whether that row is
        /// already in the list, so calling it twice adds the same row twice. An empty table returns
        /// before any sorting.
        /// </summary>
        public void AddLastNotificationFromDB()
        {
            if (!MainRepository.Notifications.Any())
            {
                return;
            }

            var dbNotification = MainRepository.Notifications.OrderByDescending(n => n.published_date).FirstOrDefault();
            if(dbNotification == null)
            {
                return;
            }

            var lastNotification = NotificationItem.FromLocalNotification(dbNotification);
            AddNotification(lastNotification);
        }

        /// <summary>
        /// Forces the item to new regardless of its stored state. It is appended at the end, while
        /// ReloadNotifications orders the list newest first.
        /// </summary>
        public void AddNotification(NotificationItem notification)
        {
            notification.IsNew = true;
            Notifications.Add(notification);
            // Adding to the ObservableCollection notifies the list but not the derived badge
            // properties, hence this explicit raise.
            RaiseNotificationsOnPropertyChanged();
        }

        public void ClearNotifications()
        {
            Notifications.Clear();
            RaiseNotificationsOnPropertyChanged();
        }
        
        [HandleExceptions]
        public void ReloadNotifications()
        {
            // The 20 newest rows, newest first; the store sorts and limits before they are read.
            Notifications =
                new ObservableCollection<NotificationItem>(
                    MainRepository
                        .Notifications
                        .OrderByDescending(n => n.published_date)
                        .Take(20)
                        .ToList()
                        .Select(n => NotificationItem.FromLocalNotification(n)) //convert to view models
                );
            
            RaiseNotificationsOnPropertyChanged();
        }

        /// <summary>
        /// Raises the badge-related properties. When an item is passed, it also calls that item's
        /// RaiseAllProperties so its own row bindings refresh.
        /// </summary>
        public void RaiseNotificationsOnPropertyChanged(NotificationItem notification = null)
        {
            OnPropertyChanged(nameof(HasNotifications));
            OnPropertyChanged(nameof(NotificationCountText));
            OnPropertyChanged(nameof(NotificationsCountFontSize));
            notification?.RaiseAllProperties();
        }

        /// <summary>
        /// Only opening the panel reloads from the store. Closing it leaves the current items
        /// untouched.
        /// </summary>
        public void OnBellTapped()
        {
            IsNotificationsVisible = !IsNotificationsVisible;
            if (IsNotificationsVisible)
            {
                ReloadNotifications();
            }
        }

        [HandleExceptions]
        public void OnRecentNotificationTapped()
        {
            // Takes the first item in list order. After a reload this is the newest row.
            var notification = Notifications.FirstOrDefault();
            if (notification != null)
            {
                OnNotificationTapped(notification);
            }
        }

        /// <summary>
        /// Runs through the NotificationTapped command. A parameter that is not a NotificationItem
        /// is ignored.
        /// </summary>
        async void OnNotificationTapped(object obj)
        {
            var notification = obj as NotificationItem;
            if(notification == null)
            {
                return;
            }

            // Clears the in-memory flag before the database write, so the row stops looking unread
            // even if the write below fails.
            notification.IsNew = false;

            //mark the message as read in the DB
            try
            {
                // Only items loaded from the store have a row to update. Items without one skip
                // straight to the UI refresh.
                if (notification.LocalNotification != null)
                {
                    notification.LocalNotification.is_new = false;
                    MainRepository._DB.Update(notification.LocalNotification);
                }

                // Refreshes the badge and the tapped row and closes the panel on the main thread,
                // because this method can continue off it after awaiting.
                await Device.InvokeOnMainThreadAsync(() =>
                {
                    RaiseNotificationsOnPropertyChanged(notification);
                    IsNotificationsVisible = false;
                });
            }
            catch
            {
                //ignored
            }

            //open URL
            Device.BeginInvokeOnMainThread(() =>
            {
                try
                {
                    if (!string.IsNullOrWhiteSpace(notification.Url) && notification.Url.Contains("://"))
                    {
                        Launcher.TryOpenAsync(notification.Url);
                    }
                }
                catch
                {
                    //ignored
                }
            });
        }

        #region WORKAROUND
        /// <summary>
        /// Index into the sample arrays below. It is reset to 0 when it reaches 6, so it stays
        /// within 0 to 5.
        /// </summary>
        int _randomNotificationCounter;
        /// <summary>
        /// Adds one sample notification per call, cycling through the six types in order. On the
        /// seventh call the counter resets and the first sample is used again. These items have no
        /// LocalNotification, so tapping one updates nothing in the database.
        /// </summary>
        public void AddRandomNotification()
        {
            var types = new[] { "new_issue", "update", "bonus", "blog", "comment", "infographic" };
            var texts = new[]
            {
                "April issue #29 is out NEW!\nClick here to read it",
                "Exciting News! - We have just launched a brand new project to boost your learning and complement the research reviews. As valued member of the app, we'd like to offer you an exclusive discount to this exciting new service.\nClick here to learn more and claim this offer",
                "You received a bonus review.\nClick here to read it",
                "New blog post published on the website.\n\nClick here to read it",
                "New comment published.\nClick here to view it",
                "New infographic published.\nClick here to view it"
            };

            // Offsets are taken from the current time at each call, so the same sample shows the
            // same relative age whenever it is added.
            var dates = new[]
            {
                DateTime.Now,
                DateTime.Now.AddMinutes(-5),
                DateTime.Now.AddHours(-3),
                DateTime.Now.AddDays(-4),
                DateTime.Now.AddDays(-23),
                DateTime.Now.AddMonths(-3)
            };

            var urls = new[]
            {
                "https://example.com",
                "https://example.com",
                "https://example.com",
                "https://example.com",
                "https://www.facebook.com/groups/000000000000000/",
                "https://example.com"
            };

            // The reset happens before indexing, so the counter value 6 left by the previous call
            // is never used as an index.
            if(_randomNotificationCounter == 6)
            {
                _randomNotificationCounter = 0;
            }

            var n = new NotificationItem
            {
                Type = types[_randomNotificationCounter],
                Text = texts[_randomNotificationCounter],
                PublishedDate = dates[_randomNotificationCounter],
                Url = urls[_randomNotificationCounter],
                IsNew = true
            };
            // Advances after the item is built, so the next call takes the next sample.
            _randomNotificationCounter++;


            AddNotification(n);
        }
        #endregion WORKAROUND
    }
}
