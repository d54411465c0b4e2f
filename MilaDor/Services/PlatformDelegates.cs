/*
 * Lets shared code call platform-specific functions by name. Each platform registers a
 * Func<object, object> under a string key, and the static wrappers call it and cast the result. An
 * unregistered name makes CallDelegate return null, which the bool wrappers turn into false and
 * the other wrappers pass on as null.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace MilaDor.Services
{
    public abstract class PlatformDelegates
    {
        /// <summary>
        /// Static table shared by all callers, keyed by delegate name.
        /// </summary>
        private static Dictionary<string, Func<object, object>> _platformDelegates = new Dictionary<string, Func<object, object>>();

        /// <summary>
        /// The first registration for a name wins, and later ones with the same name are ignored.
        /// </summary>
        public static void RegisterDelegate(string name, Func<object, object> func)
        {
            if (!_platformDelegates.ContainsKey(name))
            {
                _platformDelegates[name] = func;
            }
        }

        /// <summary>
        /// The data argument is passed through untouched, for example openSettings for
        /// AllowNotifications.
        /// </summary>
        public static object CallDelegate(string name, object data = null)
        {
            if (_platformDelegates.ContainsKey(name))
            {
                return _platformDelegates[name](data);
            }
            return null;
        }

		/// <summary>
		/// Both null and false from the delegate give false. Only an explicit true gives true.
		/// </summary>
		[HandleExceptionsAlert]
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static bool CheckNotifications() => (bool?)CallDelegate("CheckNotifications") == true;

        [HandleExceptionsAlert]
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool AllowNotifications(bool openSettings = false)
            => (bool?)CallDelegate("AllowNotifications", openSettings) == true;

        [HandleExceptionsAlert]
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static AppleAccount SignInWithApple()
            => (AppleAccount)CallDelegate("SignInWithApple");

        /// <summary>
        /// A delegate that throws or returns a non-string yields null.
        /// </summary>
        public static string GetDeviceId()
        {
            try 
            {
                return (string)CallDelegate("GetDeviceId", null);
            }
            catch {
                return null;
            }
        }

        public static System.Globalization.CultureInfo GetCurrentCultureInfo()
        {
            try {
                return (System.Globalization.CultureInfo)CallDelegate("GetCurrentCultureInfo", null);
            }catch(Exception ex)
            {
                return null;
            }
        }
        /// <summary>
        /// A missing delegate returns null, because casting null does not throw. A new empty Locale
        /// is returned only when the delegate throws or returns another type.
        /// </summary>
        public static Locale GetLanguageAndCountry()
        {
            try
            {
                return (Locale)CallDelegate("GetLanguageAndCountry", null);
            }
            catch (Exception ex)
            {
                return new Locale();
            }
        }

        public class Locale
        {
            public string Language { get; set; }
            public string Country { get; set; }
            public string CountryCode { get; set; }
        }
    }

}
