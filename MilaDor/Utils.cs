using System;
using System.Collections.Generic;
using MilaDor.Services;
using Newtonsoft.Json;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace MilaDor
{
    public static class Utils
    {
        private static readonly Random _random = new Random();

        public static string GetVersionString() => $"{AppInfo.VersionString} ({AppInfo.BuildString})";

        /// <summary>
        /// iPhone X and later phones are at least 812 points high.
        /// </summary>
        public static bool IsIPhoneXorLater() => Device.RuntimePlatform == Device.iOS && Sizing.HeightInPoints >= 812;

        public static bool IsScreenHeightLess(int height) => Sizing.HeightInPoints < height;

        /// <summary>
        /// Example: 75 gives "1 h 15 min", 40 gives "40 min".
        /// </summary>
        public static string GetMinutesAsString(int minutes)
        {
            if (minutes < 60)
                return $"{minutes} min";
            // 120 gives "2 h" and 61 gives "1 h 1 min".
            return minutes % 60 == 0 ? $"{minutes / 60} h" : $"{minutes / 60} h {minutes % 60} min";
        }

        public static string GetReadbleDate(DateTime date) => date.ToString("MMM d, yyyy");

        public static string GetReadbleTimeSpan(TimeSpan? span)
        {
            if (span == null)
                return "none";
            var value = span.Value;
            // 36 hours gives "1.5 day(s)" and 90 minutes gives "1.5 hour(s)". Under an hour, only
            // whole minutes are shown.
            if (value.TotalDays >= 1)
                return $"{value.TotalDays:0.#} day(s)";
            if (value.TotalHours >= 1)
                return $"{value.TotalHours:0.#} hour(s)";
            return $"{value.TotalMinutes:0} minute(s)";
        }

        public static string GetTimeAgo(DateTime date)
        {
            // The date is compared with local time, so it should be local. A date in the future
            // gives a negative span and shows "Just now".
            var ago = DateTime.Now - date;
            if (ago.TotalMinutes < 1)
                return "Just now";
            if (ago.TotalHours < 1)
                return $"{(int)ago.TotalMinutes} min ago";
            if (ago.TotalDays < 1)
                return $"{(int)ago.TotalHours} h ago";
            if (ago.TotalDays < 7)
                return $"{(int)ago.TotalDays} d ago";
            return GetReadbleDate(date);
        }

        /// <summary>
        /// Shuffles the list in place (Fisher-Yates).
        /// </summary>
        public static void Shuffle<T>(this List<T> list)
        {
            for (var i = list.Count - 1; i > 0; i--)
            {
                // Next(i + 1) returns 0 to i inclusive, so an element may stay where it is; this
                // keeps every order equally likely. Lists with zero or one item are left
                // unchanged.
                var j = _random.Next(i + 1);
                (list[i], list[j]) = (list[j], list[i]);
            }
        }

        public static string ToYesNo(this bool value) => value ? "Yes" : "No";

        /// <summary>
        /// Null when the object can't be serialized.
        /// </summary>
        public static string SafeAsJson(this object value)
        {
            try
            {
                return JsonConvert.SerializeObject(value);
            }
            catch (Exception ex)
            {
                Logger.Error(ex, nameof(SafeAsJson));
                return null;
            }
        }
    }
}
