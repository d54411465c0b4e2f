/*
 * Keeps a local SQLite list of received push notifications and manages the tags this device is
 * subscribed to for pushes. Incoming notifications come in two ways: as an iOS JSON payload, or as
 * loose Android fields. Both get a type from TitleToType, are matched against stored rows by text,
 * type and url, and are then inserted or updated. The notifications view is then refreshed on the
 * main thread. For subscriptions, the tag list is built from the user segment, an optional test
 * tag, the normalized email and the app segment name. It is sent with the token saved in
 * Preferences, which SavePushNotificationsUserSegmentToDB must have stored beforehand, and the
 * segment is then recorded on the profile so EnsureUserSegmentSetForPushes can skip a later call
 * while nothing has changed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Environment = System.Environment;
using Xamarin.Forms;

using MilaDor.APIClient;
using MilaDor.DAL;


using SQLite;

using Xamarin.Essentials;
using MilaDor.Services;
using Newtonsoft.Json;

namespace MilaDor.Models
{
    public class StorageNotifications
    {
        /// <summary>
        /// Shared instance; the add-notification methods are instance members, while the segment
        /// and tag helpers are static.
        /// </summary>
        public static StorageNotifications Instance { get; } = new StorageNotifications();

        /// <summary>
        /// Sample payloads in the iOS shape; AddTestNotification runs the update sample through
        /// AddNotification_iOS.
        /// </summary>
        public const string TestPayload_NewIssue = "{\"aps\":  { \"alert\": { \"title\": \"New Issue\", \"body\": \"Issue #30 has been released!\",}, \"url\": \"30\" } }";
        public const string TestPayload_Update = "{\"aps\":  { \"alert\": { \"title\": \"Update\", \"body\": \"New Masterclass out now! Recognising & Managing Rheumatology; with Alex Sample\",}, \"url\": \"https://example.com\" } }";



        /// <summary>
        /// Json.NET target for the iOS payload; lower-case property names match the JSON keys, and
        /// the pre-created Aps and Alert objects stay in place when those keys are absent, so
        /// reading alert.title yields null rather than throwing.
        /// </summary>
        public class Payload_iOS
        {
            public Aps aps { get; set; } = new Aps();
            public class Aps
            {
                public string url { get; set; }

                public Alert alert { get; set; } = new Alert();
                public class Alert
                {
                    public string title { get; set; }
                    public string body { get; set; }
                    public string subtitle { get; set; }
                }
            }
        }

        /// <summary>
        /// Android payload shape with flat message, type and url fields under data.
        /// </summary>
        public class Payload_Android
        {
            public Data data { get; set; } = new Data();
            public class Data
            {
                public string message { get; set; }
                public string type { get; set; }
                public string url { get; set; }

            }
        }

        /// <summary>
        /// Maps a title to a notification type, case-insensitively: blank gives "update", anything
        /// containing "new" gives "new_issue", anything containing "bonus" gives "bonus", and other
        /// titles are returned lower-cased. The "new" test runs first, so "New Bonus" becomes
        /// "new_issue", and "Update" becomes "update".
        /// </summary>
        string TitleToType(string title)
        {
            if (string.IsNullOrWhiteSpace(title))
            {
                return "update";
            }

            if (title.ToLower().Contains("new"))
            {
                return "new_issue";
            }
            
            if (title.ToLower().Contains("bonus"))
            {
                return "bonus";
            }

            if (string.IsNullOrWhiteSpace(title))
            {
                return "update";
            }

            return title.ToLower();
        }

		[HandleExceptions]
		public void AddNotification_iOS(string payload, bool onclick)
		{
            var data = JsonConvert.DeserializeObject<Payload_iOS>(payload);
            var type = TitleToType(data.aps.alert.title);
            var text = data.aps.alert.body;
            var url = data.aps.url; //issue_id if type is Issue, url to website otherwise

            // True for "new_issue" and for any lower-cased title that contains "issue".
            var ISSUE = type.ToLower().Contains("issue");

            Logger.Debug($"type: {type}\r\ntext: {text}\r\nurl: {url}\r\nissue: {ISSUE}");

            int? issue_id = null;
            // Only a numeric url becomes the issue id: "30" gives 30, while a website url leaves
            // issue_id null.
            if (ISSUE && Int32.TryParse(url, out var num))
            {
                issue_id = num;
            }

            // A notification counts as a duplicate when text, type and url all match; a match is
            // refreshed in place instead of being stored twice.
            var notification = MainRepository.Notifications.FirstOrDefault(n => n.text == text
                && n.type == type
                && n.url == url
            );
            // Candidate row, marked new and stamped with the current time; it is inserted as-is,
            // or used as the source of values for the existing row.
            var item = new MainRepository.DbNotification
            {
                type = type,
                text = text,
                issue_id = issue_id,
                url = url,
                published_date = DateTime.Now,
                is_new = true

            };


            if (notification == null)
            {
                MainRepository._DB.Insert(item);
            }
            else
            {
                // The predicate leaves out the id property and null values from the mapping, so
                // the stored row keeps its key and a null issue_id does not overwrite a stored
                // one; the row is then saved.
                ObjectHelpers.Map(notification, item, (value, name) => (name != nameof(MainRepository.DbNotification.id) && value != null));
                MainRepository._DB.Update(notification);
            }

            // The view model reload is queued on the UI thread; when the notification was opened
            // by a tap, the recent-notification handler runs after the reload.
            Device.BeginInvokeOnMainThread(() => {
                MilaDor.Views.NotificationsView.ViewModel.ReloadNotifications();
                if (onclick)
                {
                    MilaDor.Views.NotificationsView.ViewModel.OnRecentNotificationTapped();
                }
            });
        }

        /// <summary>
        /// Same store-and-refresh flow as the iOS path, but with fields given directly; the type
        /// argument still passes through TitleToType, so "bonus" stays "bonus" and a blank type
        /// becomes "update".
        /// </summary>
        public void AddNotification_Android(string text, string type, string url, bool clicked)
        {
            type = this.TitleToType(type);

            var ISSUE = type.ToLower().Contains("issue");

            Logger.Debug($"type: {type}\r\ntext: {text}\r\nurl: {url}\r\nissue: {ISSUE}");

            int? issue_id = null;
            if (ISSUE && Int32.TryParse(url, out var num))
            {
                issue_id = num;
            }

            var notification = MainRepository.Notifications.FirstOrDefault(n => n.text == text
                && n.type == type
                && n.url == url
            );
            var item = new MainRepository.DbNotification
            {
                type = type,
                text = text,
                issue_id = issue_id,
                url = url,
                published_date = DateTime.Now,
                is_new = true

            };

            if ( notification == null )
            {
                MainRepository._DB.Insert(item);
            }
            else
            {
                ObjectHelpers.Map(notification, item, (value, name) => (name != nameof(MainRepository.DbNotification.id) && value != null));
                MainRepository._DB.Update(notification);
            }

            Device.BeginInvokeOnMainThread(() => {
                MilaDor.Views.NotificationsView.ViewModel.ReloadNotifications();
                if (clicked)
                {
                    MilaDor.Views.NotificationsView.ViewModel.OnRecentNotificationTapped();
                }
            });
        }

        public void AddTestNotification()
        {
            var data = JsonConvert.DeserializeObject<Payload_iOS>(TestPayload_Update);
            // A fresh GUID in the url makes the text/type/url match fail, so every test call
            // inserts a new row.
            data.aps.url = $"https://google.com?q={Guid.NewGuid().ToString()}";
            var payload = JsonConvert.SerializeObject(data);
            AddNotification_iOS(payload, false);
        }

		#region Segments

		/// <summary>
		/// Registers the device's push tags and returns false after logging if any step throws,
		/// including a missing token.
		/// </summary>
		public static bool UpdatePushNotificationSegment(UserSegment userSegment, bool addTest = false)
		{
			try
			{
				Logger.Log("ENTER: UpdatePushNotificationSegment");

				var notificationService = DependencyService.Get<INotificationHelper>();
				var token = Preferences.Get("notificationtoken", "");
				if (string.IsNullOrEmpty(token))
				{
					throw new Exception("NO NOTIFICATION TOKEN SAVED: UpdatePushNotificationGroupsAsync");
				}

				var tags = new List<string>();
				var segmentGroup = userSegment.ToString();

				tags.Add(segmentGroup);

				// Test tag precedence: the fixed email list first, then "test_" plus the segment
				// name when addTest is set, then "test_free" in debug builds.
				var testTag = GetPushTestTagByEmail();
				if (addTest && string.IsNullOrEmpty(testTag))
				{
					testTag = $"test_{segmentGroup}";
				}

				if (App.IsDebug && string.IsNullOrEmpty(testTag))
				{
					testTag = "test_free";
				}

				if (!string.IsNullOrWhiteSpace(testTag))
				{
					tags.Add(testTag);
				}
				else
				{
					if (addTest)
					{
						tags.Add($"test_{segmentGroup}");
					}
				}

				if (!string.IsNullOrEmpty(App.UserEmail))
				{
					// Email tags are sanitized first; an invalid email gives the fixed tag
					// "unknown@email".
					var emailTag = NormalizeEmailForPushTag(App.UserEmail);
					tags.Add(emailTag);
				}

				// Final tag order: segment, optional test tag, optional email tag, app segment
				// name.
				tags.Add(App.PushSegmentName);

				Logger.Log($"UPDATING notification SUBSCRIPTION tag to user segment {segmentGroup}");
				notificationService.UpdateToken(token, tags.ToArray());

				// The segment is recorded only after UpdateToken returns, so a failed registration
				// does not mark the profile as synced.
				SavePushNotificationsUserSegmentToDB(segmentGroup);

				return true;
			}
			catch (Exception ex)
			{
				Logger.Error($"UPDATING push notifications ERROR - UpdatePushNotificationGroupsAsync - {ex.Message}");
				return false;
			}
			finally
			{
				Logger.Log("EXIT: UpdatePushNotificationSegment");
			}
		}

		/// <summary>
		/// Saves a non-empty token to Preferences, sets the push segment on the profile, and sets
		/// the app segment only while it is still null. With no profile, only the token is saved.
		/// </summary>
		[HandleExceptions]
		public static void SavePushNotificationsUserSegmentToDB(string userSegment, string token = null)
		{
			var profile = StorageUsers.Me;

			if (profile == null)
			{
				Logger.Error("SavePushNotificationsUserSegmentToDB WARNING: PROFILE not set");
			}

			if (!string.IsNullOrEmpty(token))
			{
				Preferences.Set("notificationtoken", token ?? "");
				Logger.Log($"SavePushNotificationsUserSegmentToDB: PUSH NOTIFICATIONS TOKEN SET TO ({token})");
			}

			if (!string.IsNullOrEmpty(userSegment) && profile != null)
			{
				profile.push_notifications_segment = userSegment;
				MainRepository._DB.Update(profile);
				Logger.Log($"SavePushNotificationsUserSegmentToDB: PUSH NOTIFICATIONS USER SEGMENT set to [{userSegment}]");
			}

			if (profile != null && profile.app_push_notification_segment == null)
			{
				profile.app_push_notification_segment = App.PushSegmentName;
				MainRepository._DB.Update(profile);
				Logger.Log($"SavePushNotificationsUserSegmentToDB: PUSH NOTIFICATIONS APP SEGMENT set to [{App.PushSegmentName}]");
			}

		}

        /// <summary>
        /// Re-registers push tags when the current segment differs from the one stored on the
        /// profile, or when no app segment has been recorded yet; on iOS this runs only when
        /// checkIOS is true. The result and the email are then passed to
        /// AC.TrackPushNotificationUserSegment.
        /// </summary>
        [HandleExceptions]
        public static void EnsureUserSegmentSetForPushes(bool checkIOS = false)
		{

			//iOS IS NOT PROCESSED FOR THIS!
			if (Device.RuntimePlatform == Device.iOS && checkIOS == false)
				return;

			var userSegment = StorageUsers.GetUserPushSegment();
			var lastPushSegment = StorageUsers.Me?.push_notifications_segment;
			
			// With no profile, lastPushSegment is null, so the comparison fails and registration
			// runs.
			if (userSegment.ToString() == lastPushSegment && StorageUsers.Me?.app_push_notification_segment != null)
			{
				Logger.Debug($"Push-Notifications User Segment Synced: {userSegment}");
				return;
			}

			var success = UpdatePushNotificationSegment(userSegment);
			Logger.Log($"[EnsureUserSegmentSetForPushes]: Push-Notifications User Set: {userSegment}: {success}");

            AC.TrackPushNotificationUserSegment(userSegment.ToString(), success, App.UserEmail);

        }

		#endregion

		public static string NormalizeEmailForPushTag(string email)
		{
			try
			{
				if (string.IsNullOrEmpty(email) || email.Length >= 120)
					throw new Exception(email);

				var allowedChars = new char[] { '_', '@', '#', '.', ':', '-' };
				var tempStr = "";
				foreach (var c in email)
				{
					if (char.IsLetterOrDigit(c) || Array.IndexOf(allowedChars, c) >= 0)
					{
						tempStr += c.ToString();
					}
					else
					{
						tempStr += "_";
					}
				}

				return tempStr;
			}
			catch (Exception ex)
			{
				Logger.Error($"Incorrect email for push tag - {email}", ex);
				return $"unknown@email";
			}
		}

		/// <summary>
		/// Maps a fixed set of account emails to push test tags, checked in the order free,
		/// paid_all, paid; any other email, or a blank one, gives null.
		/// </summary>
		public static string GetPushTestTagByEmail()
		{

			if (string.IsNullOrWhiteSpace(App.UserEmail))
			{
				Logger.Log($"GetPushTestTagByEmail: email is empty");
				return null;
			}

			var isTest_free =
				App.UserEmail == "free.tester@mail.example"
				|| App.UserEmail == "1@app.example";

			var isTest_paid =
				App.UserEmail == "qa4@app.example"
				|| App.UserEmail == "paid.tester@mail.example"
				;

			var isTest_paid_aws =
				App.UserEmail == "t1@app.example";

			if (isTest_free)
			{
				Logger.Log($"GetPushTestTagByEmail: {App.UserEmail} registered as test_free");
				return "test_free";
			}

			if (isTest_paid)
			{
				Logger.Log($"GetPushTestTagByEmail: {App.UserEmail} registered as test_paid_all");
				return "test_paid_all";
			}

            if (isTest_paid_aws)
            {
                Logger.Log($"GetPushTestTagByEmail: {App.UserEmail} registered as test_paid");
                return "test_paid";
            }

            return null;
		}

    }
}
