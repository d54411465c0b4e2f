/*
 * Keeps one local user profile row in memory as Me and writes each change back with
 * MainRepository._DB.Update(Me). The static constructor loads the first stored profile, or inserts
 * a blank one if there is none, so the other members can use Me once the class is first touched.
 * Most public or internal entry points carry an exception-handling attribute and pass their
 * arguments to a private, aggressively inlined Internal method that changes Me and then saves it.
 * Read-only members use the same row to name the active exam, gate old app builds, time prompts,
 * pick a push segment and track the discount schedule.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using MilaDor.DAL;
using MilaDor.Services;
using static MilaDor.Services.Discounts;
using MilaDor.Views;
using LearnAzureBackend.Models;
using SQLite;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace MilaDor.Models
{
    public abstract class StorageUsers
    {
        /// <summary>
        /// Shared by every member. Changing a field here has no lasting effect until _DB.Update(Me)
        /// runs. InternalDeleteUserData replaces the instance with a new blank profile.
        /// </summary>
        public static MainRepository.DbUserProfile Me { get; set; }

        /// <summary>
        /// Yields 0 while Me is null, so callers can read it before a profile exists without a null
        /// check.
        /// </summary>
        public static int ActiveExam => Me?.active_exam ?? 0;

        /// <summary>
        /// Reverse of InternalSetActiveExam. Named constants are tested first, then 0 gives the
        /// placeholder, and any other code falls through to the AZ- form. For example, a stored
        /// code of 104 that matches none of the listed constants gives "AZ-104".
        /// </summary>
        public static string ActiveExamStr
        {
            get
            {
                if (ActiveExam == ExamModel.AI900)
                    return "AI-900";
                if (ActiveExam == ExamModel.AI102)
                    return "AI-102";
                if (ActiveExam == ExamModel.DP900)
                    return "DP-900";
                if (ActiveExam == ExamModel.DP203)
                    return "DP-203";
                if (ActiveExam == ExamModel.SC900)
                    return "SC-900";
                if (ActiveExam == ExamModel.CLFC02)
                    return "CLF-C02";
                if (ActiveExam == ExamModel.DVAC02)
                    return "DVA-C02";
                if (ActiveExam == ExamModel.SAAC03)
                    return "SAA-C03";
                if (ActiveExam == ExamModel.SOAC02)
                    return "SOA-C02";
                if (ActiveExam == ExamModel.DOPC02)
                    return "DOP-C02";
                if (ActiveExam == ExamModel.SAPC02)
                    return "SAP-C02";
                if (ActiveExam == 0)
                    return "<not available>";
                return "AZ-" + ActiveExam.ToString();
            }
        }

        // The login page's autofill: the stored user's credentials.
        public static string CurrentEmail => Me?.email;
        /// <summary>
        /// Like CurrentEmail, this returns null when no profile is loaded. The value comes from the
        /// stored row as it is.
        /// </summary>
        public static string CurrentPassword => Me?.password;

        /// <summary>
        /// Runs on first access to any member. After inserting a blank profile, it reads the table
        /// again so Me refers to the row as it is stored in the database.
        /// </summary>
        static StorageUsers()
        {
            Me = MainRepository.LocalUserProfiles.FirstOrDefault();
            if (Me == null)
            {
                MainRepository._DB.Insert(new MainRepository.DbUserProfile());
                Me = MainRepository.LocalUserProfiles.FirstOrDefault();
            }
        }

        #region User Settings

        /// <summary>
        /// Persists the new active exam. An unknown title throws inside the inner method before
        /// anything is saved.
        /// </summary>
        [HandleExceptionsAlert]
        public static void SetActiveExam(string examTitle)
        {
            InternalSetActiveExam(examTitle);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void InternalSetActiveExam(string examTitle)
        {
            // The "AZ-" test comes first, so any title containing that prefix is treated as
            // numeric: "AZ-104" becomes 104. A non-numeric remainder such as "AZ-XYZ" makes
            // int.Parse throw. The other titles must match exactly, case included.
            if (examTitle.Contains("AZ-"))
                Me.active_exam = int.Parse(examTitle.Replace("AZ-", ""));
            else if (examTitle == "AI-900")
                Me.active_exam = ExamModel.AI900;
            else if (examTitle == "AI-102")
                Me.active_exam = ExamModel.AI102;
            else if (examTitle == "DP-900")
                Me.active_exam = ExamModel.DP900;
            else if (examTitle == "DP-203")
                Me.active_exam = ExamModel.DP203;
            else if (examTitle == "SC-900")
                Me.active_exam = ExamModel.SC900;
            else if (examTitle == "CLF-C02")
                Me.active_exam = ExamModel.CLFC02;
            else if (examTitle == "DVA-C02")
                Me.active_exam = ExamModel.DVAC02;
            else if (examTitle == "SAA-C03")
                Me.active_exam = ExamModel.SAAC03;
            else if (examTitle == "SAP-C02")
                Me.active_exam = ExamModel.SAPC02;
            else if (examTitle == "DOP-C02")
                Me.active_exam = ExamModel.DOPC02;
            else if (examTitle == "SOA-C02")
                Me.active_exam = ExamModel.SOAC02;
            else
                throw new ArgumentException($"{examTitle} - unknown exam title");
            // Reached only when one of the branches above assigned a code, so a rejected title
            // leaves the stored row unchanged.
            MainRepository._DB.Update(Me);
        }

        //Holds how many user tests was passed before start counting in-app for specific ACTIVE exam
        private static bool _isProfileAlreadyUpdated;
        /// <summary>
        /// For the four AZ exams, the count of locally passed tests is taken once, stored on the
        /// profile and returned unchanged after that. Later passes do not raise it. Other exam
        /// codes are counted fresh from LocalTestsPassed on every call. Any failure, such as Me
        /// being null, yields int.MaxValue.
        /// </summary>
        public static int GetUserPassedTestsInPrevVersion(int examCode)
        {
            try
            {
                switch (examCode)
                {
                    case ExamModel.AZ900:
                        // The first call finds no stored value, so it counts, for example, 7
                        // passed AZ-900 tests, saves 7 and returns it. Later calls return 7 even
                        // after more tests are passed.
                        if (!Me.az900_user_passed_tests.HasValue)
                        {
                            Me.az900_user_passed_tests = MainRepository.LocalTestsPassed.Count(e => e.exam_number == examCode);
                            MainRepository._DB.Update(Me);
                        }
                        return Me.az900_user_passed_tests!.Value;
                    case ExamModel.AZ104:
                        if (!Me.az104_user_passed_tests.HasValue)
                        {
                            Me.az104_user_passed_tests = MainRepository.LocalTestsPassed.Count(e => e.exam_number == examCode);
                            MainRepository._DB.Update(Me);
                        }
                        return Me.az104_user_passed_tests!.Value;
                    case ExamModel.AZ204:
                        if (!Me.az204_user_passed_tests.HasValue)
                        {
                            Me.az204_user_passed_tests = MainRepository.LocalTestsPassed.Count(e => e.exam_number == examCode);
                            MainRepository._DB.Update(Me);
                        }
                        return Me.az204_user_passed_tests!.Value;
                    case ExamModel.AZ400:
                        if (!Me.az400_user_passed_tests.HasValue)
                        {
                            Me.az400_user_passed_tests = MainRepository.LocalTestsPassed.Count(e => e.exam_number == examCode);
                            MainRepository._DB.Update(Me);
                        }
                        return Me.az400_user_passed_tests!.Value;
                    default:
                        // Not cached, so this count follows every new passed test.
                        return MainRepository.LocalTestsPassed.Count(e => e.exam_number == examCode);
                }
            }
            catch (Exception)
            {
                // A huge count on failure rather than 0.
                return int.MaxValue;
            }
        }
        /// <summary>
        /// Debug builds skip the check and always return true. Otherwise, if any stored profile has
        /// a non-blank email, the user gets an alert and the method returns false. The caller
        /// should then stop registering or signing up a second account on this device.
        /// </summary>
        internal static async Task<bool> EnsureOneUserRegistered(bool onRegister)
        {
            if (App.IsDebug == false)
            {
                if (MainRepository.LocalUserProfiles.Any(p=> !string.IsNullOrWhiteSpace(p.email)))
                {
                    // The email shown comes from the first profile in the table, which need not be
                    // the one that matched the Any check above.
                    DAL.MainRepository.DbUserProfile profile = MainRepository.LocalUserProfiles.First();
                    var email = profile.email;
                    string message = $"You already registered with '{email}' email on this device." + Environment.NewLine;
                    if (onRegister)
                    {
                        // On registration, a profile with no login provider is sent to the
                        // password login. A profile with a provider is told to use that provider.
                        if (profile.login_provider == null)
                            message += "Please sign-in with it on Login page. There you can restore password if needed.";
                        else
                            message += $"Please sign-in with it using '{profile.login_provider}'";
                    }
                    else
                        message += "Please sign-in with it. You can also restore password if needed.";
                    await App.AlertAsync(message, "Information", "OK");
                    return false;
                }
            }
            return true;
        }

        //If registered user has old build version app, we instruct him to update it
        [HandleExceptions]
        public static bool EnsureCriticalVersionUpdated()
        {
            // Returns false only when the build is known to be older than the required one. Every
            // unknown or unparseable case returns true.
            return InternalEnsureCriticalVersionUpdated();
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static bool InternalEnsureCriticalVersionUpdated()
        {
            var profile = Me;
            bool iOS = Device.RuntimePlatform == Device.iOS;
            // Each platform has its own required build, so iOS and Android can be gated
            // separately.
            string criticalVersion = iOS ? profile.critical_version_ios : profile.critical_version_android;

            // A blank value means no requirement has been stored, for example before
            // InternalUpdateProfile received one from the server.
            if(string.IsNullOrWhiteSpace(criticalVersion)) //User is registered after this critical version check ability was implemented
                return true;

            //We use build string (App version number)
            if (int.TryParse(criticalVersion, out var criticalVersionNum) &&
                int.TryParse(Xamarin.Essentials.AppInfo.BuildString, out var currentVersion))
            {
                // A zero on either side is treated as bad data, and the user is let through.
                if (currentVersion == 0 || criticalVersionNum == 0) //We had an error somewhere - forward to home page
                    return true;

                // With a stored requirement of "120", builds 120 and 121 pass. Build 118 goes on
                // to the popup and returns false.
                if (currentVersion >= criticalVersionNum) //All good
                    return true;

                //Error - need to update build version
                Logger.Error($"User has lower build version than critical: {currentVersion}");

                // The popup is queued on the UI thread, so this method returns false before the
                // popup appears.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await ForceUpdatePopup.Show();
                });

                //Cannot update profile
                return false;
            }

            //Build version could not be parsed ok
            return true;
        }

        //Used on registration
        [HandleExceptions]
        internal static void UpdateProfile(Profile profile, LearnAzureBackend.Models.AppInfo appInfo) // We know that profile can be NULL
        {
            // A null profile returns before anything is written, so the stored row is left as it
            // was.
            if (profile == null)
                return;

            InternalUpdateProfile(profile, appInfo);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void InternalUpdateProfile(Profile profile, LearnAzureBackend.Models.AppInfo appInfo)
        {
            // Only non-blank incoming values overwrite local ones, and a ProfileId of 0 is
            // ignored. An empty field from the server never erases stored data.
            if (!string.IsNullOrWhiteSpace(profile.Email))
                Me.email = profile.Email;
            if (!string.IsNullOrWhiteSpace(profile.FullName))
                Me.full_name = profile.FullName;
            if (!string.IsNullOrWhiteSpace(profile.Password))
                Me.password = profile.Password;
            if (profile.ProfileId != 0)
                Me.profile_id = profile.ProfileId.ToString();
            // The backend in use decides which pair of required builds is copied. A null appInfo
            // leaves both stored builds unchanged because of the ?. checks. These values are what
            // InternalEnsureCriticalVersionUpdated compares against.
            if (App.IsAWS)
            {
                if (!string.IsNullOrEmpty(appInfo?.AwsAndroidRequiredVersion))
                    Me.critical_version_android = appInfo.AwsAndroidRequiredVersion;
                if (!string.IsNullOrEmpty(appInfo?.AwsIOSRequiredVersion))
                    Me.critical_version_ios = appInfo.AwsIOSRequiredVersion;
            }
            else
            {
                if (!string.IsNullOrEmpty(appInfo?.AzureAndroidRequiredVersion))
                    Me.critical_version_android = appInfo.AzureAndroidRequiredVersion;
                if (!string.IsNullOrEmpty(appInfo?.AzureiOSRequiredVersion))
                    Me.critical_version_ios = appInfo.AzureiOSRequiredVersion;
            }
            MainRepository._DB.Update(Me);
        }

        //Used on login
        [HandleExceptions]
        internal static void UpdateProfile(string email = null, string password = null, string token = null, string fullName = null,
            bool? isLoggedIn = null, string provider = null, string pictureUrl = null, string appleUserId = null)
        {
            // Every argument is optional, so callers pass only the fields that changed.
            InternalUpdateProfile(email, password, token, fullName, isLoggedIn, provider, pictureUrl, appleUserId);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void InternalUpdateProfile(string email = null, string password = null, string token = null, string fullName = null,
            bool? isLoggedIn = null, string provider = null, string pictureUrl = null, string appleUserId = null)
        {
            // Blank or null strings are skipped, so this overload cannot clear a stored string
            // field. isLoggedIn is the only value that can be set to false, since it is applied
            // whenever it has a value.
            if (!string.IsNullOrWhiteSpace(email))
                Me.email = email;
            if (!string.IsNullOrWhiteSpace(password))
                Me.password = password;
            if(!string.IsNullOrWhiteSpace(token))
                Me.token = token;
            if (!string.IsNullOrWhiteSpace(fullName))
                Me.full_name = fullName;
            if (!string.IsNullOrWhiteSpace(provider))
                Me.login_provider = provider;
            if (!string.IsNullOrWhiteSpace(pictureUrl))
                Me.picture_url = pictureUrl;
            if (!string.IsNullOrWhiteSpace(appleUserId))
                Me.apple_user_id = appleUserId;
            if (isLoggedIn.HasValue)
                Me.is_logged_in = isLoggedIn.Value;
            MainRepository._DB.Update(Me);
        }

        [HandleExceptionsAlert]
        internal static void SaveNotificationsEnabled()
        {
            InternalSaveNotificationsEnabled();
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void InternalSaveNotificationsEnabled()
        {
            // This only ever sets the flag to true. Nothing here turns notifications back off.
            Me.is_notifications_enabled = true;
            MainRepository._DB.Update(Me);
        }

        /// <summary>
        /// The order of checks matters. No email, or no purchases at all, gives free. Any purchase
        /// whose exam is "AWS-ANY" gives paid_all. Any other purchase gives paid.
        /// </summary>
        public static UserSegment GetUserPushSegment()
        {
            if (string.IsNullOrEmpty(Me?.email))
                return UserSegment.free;
            if(MainRepository.LocalPurchases.Any() == false)
                return UserSegment.free;
            if(MainRepository.LocalPurchases.Any(p=> p.exam == "AWS-ANY"))
                return UserSegment.paid_all;
            return UserSegment.paid;
        }
        public static bool GetUsingExternalBrowser()
        {
            try
            {
                // A null setting counts as false. The catch also covers Me being null.
                return Me.use_external_browser ?? false;
            }
            catch (Exception)
            {
                return false;
            }
        }

        [HandleExceptionsAlert]
        internal static void UpdateFeedbackTime(bool yes, int totalTests, bool isExam = false)
        {
            InternalUpdateFeedbackTime(yes, totalTests, isExam);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void InternalUpdateFeedbackTime(bool yes, int totalTests, bool isExam = false)
        {
            if (isExam)
            {
                // After an exam, "yes" moves the stored feedback time 10 days ahead and "no" sets
                // it to now. The test count is left alone here.
                Me.asked_for_feedback_time = yes ? DateTime.Now.AddDays(10) : DateTime.Now;
                //no need to update 'last_test_number_popup_shown', because this is popup when user finished exam
            }
            else
            {
                Me.last_test_number_popup_shown = totalTests;
                // After a practice test, the test count is recorded, and the time is moved 20 days
                // ahead for "yes" or 2 days ahead for "no".
                Me.asked_for_feedback_time = yes ? DateTime.Now.AddDays(20) : DateTime.Now.AddDays(2);
            }
            MainRepository._DB.Update(Me);
        }

        [HandleExceptionsAlert]
        internal static void UpdateShareTime(bool yes, int totalTests, bool isExam = false)
        {
            InternalUpdateShareTime(yes, totalTests, isExam);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void InternalUpdateShareTime(bool yes, int totalTests, bool isExam = false)
        {
            // Both branches set the same dates: 10 days ahead for "yes", 2 for "no". Only the
            // non-exam branch also records totalTests.
            if (isExam)
                Me.asked_for_sharing_time = yes ? DateTime.Now.AddDays(10) : DateTime.Now.AddDays(2);
            else
            {
                Me.asked_for_sharing_time = yes ? DateTime.Now.AddDays(10) : DateTime.Now.AddDays(2);
                Me.last_test_number_popup_shown = totalTests;
            }
            MainRepository._DB.Update(Me);
        }

        [HandleExceptionsAlert]
        internal static void UpdateSupportUsTime(bool yes, int totalTests)
        {
            InternalUpdateSupportUsTime(yes, totalTests);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void InternalUpdateSupportUsTime(bool yes, int totalTests)
        {
            // "Yes" moves the next support prompt 10 days ahead and "no" moves it 1 day ahead. The
            // test count is recorded in both cases.
            Me.asked_for_support_time = yes ? System.DateTime.Now.AddDays(10) : System.DateTime.Now.AddDays(1);
            Me.last_test_number_popup_shown = totalTests;
            MainRepository._DB.Update(Me);
        }

        [HandleExceptions]
        internal static void UpdateExamChangedPopup()
        {
            UpdateInternalExamChangedPopup();
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void UpdateInternalExamChangedPopup()
        {
            // This is a counter, not a flag, so each call raises the stored number of times the
            // popup was shown.
            Me.is_exam_changed_popup_shown++;
            MainRepository._DB.Update(Me);
        }

        [HandleExceptionsAlert]
        internal static void UpdateDocsCompletePopup()
        {
           UpdateInternalDocsCompletePopup();
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void UpdateInternalDocsCompletePopup()
        {
           // Same counting pattern as the exam-changed popup.
           Me.is_docs_complete_popup_shown++;
            MainRepository._DB.Update(Me);
        }

        /// <summary>
        /// This method has no exception-handling attribute, so a failure reaches the caller. Unlike
        /// the UpdateProfile overloads, it also stores empty or null names.
        /// </summary>
        internal static void SaveUserName(string fullName)
        {
            Me.full_name = fullName;
            MainRepository._DB.Update(Me);
        }

        [HandleExceptions]
        internal static void SetCheckCorrectAnswer(bool isCheckCorrectAnswer)
        {
            InternalSetCheckCorrectAnswer(isCheckCorrectAnswer);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void InternalSetCheckCorrectAnswer(bool isCheckCorrectAnswer)
        {
            Me.is_check_correct_answer = isCheckCorrectAnswer;
            MainRepository._DB.Update(Me);
        }

        /// <summary>
        /// Returns false once a reminder time has been chosen. The first call only seeds a
        /// timestamp two days back and returns false. A later call then finds more than a day has
        /// passed and returns true. After that, it returns true at most once for each day that
        /// passes. Any exception is swallowed and gives false.
        /// </summary>
        internal static bool IsTimeToShowReminderPopup()
        {
            try
            {
                if (Me.reminder_time != null) //REMINDER TIME is already set
                    return false;
                if (Me.last_time_reminder_popup_shown == null)
                {
                    // Example: a first call on day D stores D-2. A call on D+1 compares against
                    // D-1, returns true and stores the current time.
                    Me.last_time_reminder_popup_shown = DateTime.Now.AddDays(-2); //That will be in next time to show popup
                    MainRepository._DB.Update(Me);
                    return false;
                }

                if (DateTime.Now > Me.last_time_reminder_popup_shown.Value.AddDays(1))
                {
                    Me.last_time_reminder_popup_shown = DateTime.Now; //Next time will be after one day
                    MainRepository._DB.Update(Me);
                    return true;
                }
            }
            catch (Exception)
            {
            }
            return false;
        }

        [HandleExceptionsAlert]
        public static void DeleteUserData()
        {
            InternalDeleteUserData();
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void InternalDeleteUserData()
        {
            // Wipes the repository data, then inserts a new blank profile and assigns it to Me in
            // the same statement. The class keeps a live row after the wipe.
            MainRepository.DeleteAll();
            MainRepository._DB.Insert(Me = new MainRepository.DbUserProfile());
        }
        #endregion

        #region Discounts

        [HandleExceptions]
        public static void ScheduleDiscount(DateTime nextDate, Days dayNumber)
        {
            InternalScheduleDiscount(nextDate, dayNumber);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void InternalScheduleDiscount(DateTime nextDate, Days dayNumber)
        {
            // The start date is set only by the first of this method or InternalSetTodayDiscount
            // to run. Later calls keep the original start.
            if (Me.discount_start_date == null)
                Me.discount_start_date = DateTime.Now;

            Me.discount_next_date = nextDate;
            // The Days value is stored as its integer value and must be cast back when read.
            Me.discount_next_day_number = (int)dayNumber;
            MainRepository._DB.Update(Me);
            Logger.Log($"Discount Scheduled: {dayNumber.ToString()}: {nextDate}");
        }

        [HandleExceptions]
        public static void SetTodayDiscount(DateTime today, Days dayNumber)
        {
            InternalSetTodayDiscount(today, dayNumber);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void InternalSetTodayDiscount(DateTime today, Days dayNumber)
        {
            if (Me.discount_start_date == null)
                Me.discount_start_date = DateTime.Now;

            // Records the discount in force today, separate from the scheduled next one that
            // InternalScheduleDiscount sets.
            Me.discount_current_date = today;
            Me.discount_current_day_number = (int)dayNumber;
            MainRepository._DB.Update(Me);
            Logger.Log($"Today's Discount Set: {dayNumber.ToString()}: {today}");
        }

        [HandleExceptions]
        internal static void SetDiscountNotificationsVerion(int versionNumber)
        {
            InternalSetDiscountNotificationsVerion(versionNumber);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void InternalSetDiscountNotificationsVerion(int versionNumber)
        {
            // Overwrites any earlier version number without comparing it.
            Me.discount_notifications_version = versionNumber;
            MainRepository._DB.Update(Me);
        }

        /// <summary>
        /// If the profile cannot be read, this returns int.MaxValue instead of throwing.
        /// </summary>
        internal static int GetDiscountNotificationsVerion()
        {
            try
            {
                return Me.discount_notifications_version;
            }
            catch
            {
                return int.MaxValue;
            }
        }

        #endregion

    }
}
