/*
 * Local SQLite storage for the app: one shared connection, the row classes that define each table,
 * and helpers that write rows with or without retries. InitDatabase must run first, because it
 * opens the connection into the static _DB field and creates every table; all other members read
 * or write through that field. Writes go either straight through SafeInsert, which turns an
 * exception into a message, or through DbActionRetry, which repeats the action with growing
 * pauses. The retried writes either block the caller or run on a pool thread in the Async
 * variants. DeleteAll empties the per-user tables and leaves the rest.
 */
using System;
using SQLite;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace MilaDor.DAL
{
    public class MainRepository
    {
        /// <summary>
        /// Single connection shared by every method and query property in this class; it is public,
        /// and it is assigned here only by InitDatabase, so it is null until that has run.
        /// </summary>
        public static SQLiteConnection _DB;

        /// <summary>
        /// Values stored in DbProgress.type to tell the three kinds of content apart.
        /// </summary>
        public const int DbProgressTypeArticle = 1;
        public const int DbProgressTypeVideo = 2;
        public const int DbProgressTypePracticeLab = 3;

        public static void InitDatabase(string path)
        {
            try
            {
                // The second argument is sqlite-net's storeDateTimeAsTicks flag, so DateTime
                // columns are written as tick counts rather than text.
                _DB = new SQLiteConnection(path, true);
                CreateTables();
            }
            catch (Exception exc)
            {
                // A failure to open the file or to create any table ends the whole process with
                // exit code -1, so no caller goes on with a missing or partial schema.
                System.Console.WriteLine(exc.ToString());
                System.Environment.Exit(-1);
            }
        }

        private static void DbActionRetryInTask(Action dbAction)
        {
            // The task and its bool result are dropped, so this returns at once and the caller
            // never learns whether the write succeeded; two queued writes may also run in either
            // order.
            Task.Run(() => DbActionRetry(dbAction));
        }

        /// <summary>
        /// Runs the action up to five times and returns true at the first run that does not throw;
        /// every exception is swallowed, so the caller sees only true or false.
        /// </summary>
        private static bool DbActionRetry(Action dbAction)
        {
            int sleepMilliseconds = 1000;
            for (int retries = 0; retries < 5; retries++)
                try
                {
                    dbAction();
                    return true;
                }
                catch (Exception)
                {
                    // The pause doubles after each failure: 1000, 2000, 4000, 8000 and then 16000
                    // ms. The pause also follows the fifth failure, so an action that always
                    // throws blocks for about 31 seconds before false is returned.
                    Thread.Sleep(sleepMilliseconds);
                    sleepMilliseconds *= 2;
                    continue;
                }

            return false;
        }

        /// <summary>
        /// Blocking variant: the calling thread waits through all retries and their sleeps.
        /// </summary>
        public static bool InsertRetry(object obj)
        {
            return DbActionRetry(() => _DB.Insert(obj));
        }

        /// <summary>
        /// Same blocking retry as InsertRetry, applied to an update of an existing row.
        /// </summary>
        public static bool UpdateRetry(object obj)
        {
            return DbActionRetry(() => _DB.Update(obj));
        }

        /// <summary>
        /// obj is captured by reference, so a caller reading its key right after this call may
        /// still see 0 until the background insert has run.
        /// </summary>
        public static void InsertRetryAsync(object obj)
        {
            DbActionRetryInTask(() => _DB.Insert(obj));
        }

        /// <summary>
        /// Background update with retries; no result reaches the caller.
        /// </summary>
        public static void UpdateRetryAsync(object obj)
        {
            DbActionRetryInTask(() => _DB.Update(obj));
        }

        /// <summary>
        /// Background delete with retries; no result reaches the caller.
        /// </summary>
        public static void DeleteRetryAsync(object obj)
        {
            DbActionRetryInTask(() => _DB.Delete(obj));
        }

        /// <summary>
        /// Makes a single attempt with no retry. It returns null on success, and otherwise a
        /// message carrying the exception text, so callers test for null instead of catching.
        /// </summary>
        public static string SafeInsert(object obj)
        {
            try
            {
                _DB.Insert(obj);
                return null;
            }
            catch (Exception exception)
            {
                return "Local Database Error: " + exception.Message;
            }
        }

        /// <summary>
        /// sqlite-net's CreateTable creates a missing table and adds columns that the class has but
        /// the table lacks, while leaving existing rows in place. That makes this loop safe to
        /// repeat on every start, and it brings an older database file up to the current classes.
        /// </summary>
        private static void CreateTables()
        {
            _DB.CreateTable<DbFavoriteItem>();
            _DB.CreateTable<DbNotification>();
            _DB.CreateTable<DbCacheFile>();
            _DB.CreateTable<DbLibraryJson>();
            _DB.CreateTable<DbUserProfile>();
            _DB.CreateTable<DbPurchase>();
            _DB.CreateTable<DbTestPassed>();
            _DB.CreateTable<DbExamAttempt>();
            _DB.CreateTable<DbTrackedAnswer>();
            _DB.CreateTable<DbProgress>();
            _DB.CreateTable<DbPremiumAccess>();
        }

        /// <summary>
        /// Empties the profile, purchase, passed-test, tracked-answer, progress and premium-access
        /// tables. Favorites, notifications, cache-file records and stored library JSON are not
        /// touched. There is no retry or catch, so an exception partway leaves the earlier tables
        /// already emptied.
        /// </summary>
        public static void DeleteAll()
        {
            _DB.DeleteAll<DbUserProfile>();
            _DB.DeleteAll<DbPurchase>();
            _DB.DeleteAll<DbTestPassed>();
            _DB.CreateTable<DbExamAttempt>(); //Keep finished attempts - we get statistics graph from them
            _DB.DeleteAll<DbTrackedAnswer>();
            _DB.DeleteAll<DbProgress>();
            _DB.DeleteAll<DbPremiumAccess>();
        }

        /// <summary>
        /// Profile row holding account values copied from the backend together with app settings;
        /// each Column attribute gives the SQL column name used for its property.
        /// </summary>
        [Table("[user-profile]")]
        public class DbUserProfile
        {
            /// <summary>
            /// With AutoIncrement, an insert of a row whose id is 0 lets SQLite choose the key and
            /// writes it back into id.
            /// </summary>
            [PrimaryKey, AutoIncrement, Column("id")]
            public int id { get; set; }

            [Column("full_name")]
            public string full_name { get; set; }

            [Column("email")]
            public string email { get; set; }

            [Column("password")]
            public string password { get; set; }

            [Column("last_login")]
            public DateTime? last_login { get; set; }

            [Column("is_logged_in")]
            public bool is_logged_in { get; set; }

            [Column("is_library_loaded")]
            public bool is_library_loaded { get; set; }

            [Column("profile_id")]
            public string profile_id { get; set; } //GUID - On first sign in or sign up, we will create it, and do not care about password any more in this app. Backend will supply this GUID for future requests. The profile_id is verified on the backend independently each time. On user profile deletion this field becomes empty
            
            [Column("occupation")]
            public string occupation { get; set; }

            [Column("location")]
            public string location { get; set; }

            [Column("notifications_enabled")]
            public bool is_notifications_enabled { get; set; }

            [Column("token")]
            public string token { get; set; }

            [Column("token_expired")]
            public DateTime? token_expired { get; set; }

            //Settings
            [Column("custom_font_size")]
            public double? custom_font_size { get; set; }

            [Column("is_dark_theme")]
            public bool? is_dark_theme { get; set; }
            
            [Column("active_exam")]
            public int active_exam { get; set; }

            [Column("critical_version_android")]
            public string critical_version_android { get; set; }

            [Column("critical_version_ios")]
            public string critical_version_ios { get; set; }

            [Column("push_notifications_segment")]
            public string push_notifications_segment { get; set; }

            [Column("app_push_notification_segment")]
            public string app_push_notification_segment { get; set; }
            
            [Column("use_external_browser")]
            public bool? use_external_browser { get; set; }
            
            [Column("is_check_correct_answer")]
            public bool? is_check_correct_answer { get; set; }

            [Column("asked_for_feedback_time")]
            public DateTime? asked_for_feedback_time { get; set; }

            [Column("asked_for_sharing_time")]
            public DateTime? asked_for_sharing_time { get; set; }

            [Column("asked_for_support_time")]
            public DateTime? asked_for_support_time { get; set; }

            [Column("last_test_number_popup_shown")]
            public int last_test_number_popup_shown { get; set; }

            [Column("is_exam_changed_popup_shown")]
            public int is_exam_changed_popup_shown { get; set; }
            
            [Column("reminder_days_interval")]
            public int reminder_days_interval { get; set; }

            [Column("reminder_time")]
            public TimeSpan? reminder_time { get; set; }
            
            [Column("last_time_reminder_popup_shown")]
            public DateTime? last_time_reminder_popup_shown { get; set; }

            [Column("motivation_text_number")]
            public int? motivation_text_number { get; set; }
            
            [Column("is_reduce_exam_questions_number")]
            public bool is_reduce_exam_questions_number { get; set; }

            [Column("is_docs_complete_popup_shown")]
            public int is_docs_complete_popup_shown { get; set; }

            [Column("login_provider")]
            public string login_provider { get; set; }

            [Column("picture_url")]
            public string picture_url { get; set; }

            [Column("apple_user_id")]
            public string apple_user_id { get; set; }

            [Column("discount_start_date")]
            public DateTime? discount_start_date { get; set; }

            /// <summary>
            /// Property and column names differ here and in the next entry. SQL text must use
            /// discount_next_time and discount_next_type, while C# code and _localFields use the
            /// property names.
            /// </summary>
            [Column("discount_next_time")]
            public DateTime? discount_next_date { get; set; }

            [Column("discount_next_type")]
            public int? discount_next_day_number { get; set; }

            [Column("discount_current_date")]
            public DateTime? discount_current_date { get; set; }

            [Column("discount_current_day_number")]
            public int? discount_current_day_number { get; set; }

            [Column("discount_notifications_version")]
            public int discount_notifications_version { get; set; }

            /// <summary>
            /// These four have no Column attribute, so sqlite-net uses the property names as their
            /// column names.
            /// </summary>
            public int? az900_user_passed_tests { get; set; }
            public int? az104_user_passed_tests { get; set; }
            public int? az204_user_passed_tests { get; set; }
            public int? az400_user_passed_tests { get; set; }

            /// <summary>
            /// Holds property names rather than SQL column names; for example discount_next_date is
            /// listed even though it is stored in column discount_next_time.
            /// </summary>
            private static readonly string[] _localFields = new string[]
            {
                "id",
                "is_dark_theme",
                "custom_font_size",
                "active_exam",
                "push_notifications_segment",
                "asked_for_feedback_time",
                "asked_for_sharing_time",
                "asked_for_support_time",
                "last_test_number_popup_shown",
                "critical_version_android",
                "critical_version_ios",
                "is_exam_changed_popup_shown",
                "is_docs_complete_popup_shown",
                "az900_user_passed_tests",
                "az104_user_passed_tests",
                "az204_user_passed_tests",
                "az400_user_passed_tests",
                "discount_next_date",
                "discount_next_day_number",
                "discount_notifications_version"
            };

            /// <summary>
            /// Exact, case-sensitive match by a linear scan of the 20 entries; null or unknown
            /// names return false.
            /// </summary>
            public static bool IsLocalField(string fieldName)
            {
                return _localFields.Contains(fieldName);
            }
        }

        [Table("[exam-attempt]")]
        public class DbExamAttempt
        {
            [PrimaryKey, AutoIncrement]
            public int id { get; set; }
            public int attempt_number { get; set; }
            public bool is_passed { get; set; }
            public bool is_complete { get; set; }

            public DateTime? start_time { get; set; }
            public DateTime? end_time { get; set; }
            public TimeSpan? time_spent { get; set; }

            public int duration_in_minutes { get; set; }

            public int total_questions { get; set; }
            public int questions_answered { get; set; }
            public int correct_answers { get; set; }
            public bool is_practice_mode { get; set; }

            public string name { get; set; }
            public string certificate_file { get; set; }

            /// <summary>
            /// JsonIgnore keeps this value out of Newtonsoft.Json serialization in both directions,
            /// but sqlite-net still stores it as an ordinary column.
            /// </summary>
            [JsonIgnore]
            public string exam_state { get; set; }
        }

        [Table("[tracked-answer]")]
        public class DbTrackedAnswer
        {
            [PrimaryKey, AutoIncrement]
            public int id { get; set; }
            public int question_id { get; set; }
            public string question_text { get; set; }
            public string full_number { get; set; }
            public bool is_answered_correct { get; set; }
            public bool is_checked_answer { get; set; }
            public int exam_code { get; set; }
        }

        [Table("[local-cache-file]")]
        public class DbCacheFile
        {
            public const string Image = "image";
            public const string Audio = "audio";
            public const string Text = "text";

            [PrimaryKey, AutoIncrement]
            public int id { get; set; }

            public string type { get; set; } //Image / Audio / Text

            /// <summary>
            /// The index speeds lookups by url; it is not unique, so nothing here stops two rows
            /// from having the same url.
            /// </summary>
            [Indexed]
            public string url { get; set; }

            public bool is_downloaded_by_user { get; set; } //false - downloaded to cache, true - downloaded and copied to user device cache folder. When traversing cache, we should remove only files with is_downloaded_by_user == false. We will only delete user-downloaded data by user command (Settings - Delete local data)
            
            public int? related_content_id { get; set; }
            public string file_path { get; set; } //Full path to local cache file, attention: this path can be changed on app updating. We need then to recalculate full path instead of using file_path field
        }

        [Table("[favorite-items]")]
        public class DbFavoriteItem
        {
            [PrimaryKey, AutoIncrement]
            public int id { get; set; }
            public string content_full_number { get; set; }
        }
        
        /// <summary>
        /// Rows carry user_email and are not removed by DeleteAll.
        /// </summary>
        [Table("[local-library-json]")]
        public class DbLibraryJson
        {
            [PrimaryKey, AutoIncrement]
            public int id { get; set; }
            public string library_json { get; set; }
            /// <summary>
            /// Non-nullable, so a row built without setting it stores DateTime.MinValue as ticks.
            /// </summary>
            public DateTime updated_time { get; set; }

            public string user_email { get; set; }
        }

        /// <summary>
        /// Each access builds a fresh lazy query on _DB that runs only when enumerated. Every one
        /// of these properties throws if InitDatabase has not run yet.
        /// </summary>
        public static TableQuery<DbUserProfile> LocalUserProfiles => _DB.Table<DbUserProfile>();
        public static TableQuery<DbTestPassed> LocalTestsPassed => _DB.Table<DbTestPassed>();
        public static TableQuery<DbProgress> LocalProgressItems => _DB.Table<DbProgress>();
        public static TableQuery<DbExamAttempt> LocalExamAttempts => _DB.Table<DbExamAttempt>();
        public static TableQuery<DbTrackedAnswer> LocalTrackedAnswers => _DB.Table<DbTrackedAnswer>();
        public static TableQuery<DbPurchase> LocalPurchases => _DB.Table<DbPurchase>();
        public static TableQuery<DbPremiumAccess> LocalPremiumAccesses => _DB.Table<DbPremiumAccess>();

        [Table("notification")]
        public class DbNotification
        {
            [PrimaryKey, AutoIncrement]
            public int id { get; set; }
            public int remote_notification_id { get; set; }
            public string type { get; set; }
            public string text { get; set; }
            public int? issue_id { get; set; }
            public string url { get; set; }
            public bool is_new { get; set; }
            public DateTime? published_date { get; set; }
        }

        /// <summary>
        /// Same lazy queries for the tables that DeleteAll leaves in place.
        /// </summary>
        public static TableQuery<DbNotification> Notifications => _DB.Table<DbNotification>();
        public static TableQuery<DbCacheFile> CacheFiles => _DB.Table<DbCacheFile>();
        public static TableQuery<DbLibraryJson> LibraryAsJson => _DB.Table<DbLibraryJson>();

        [Table("purchase")]
        public class DbPurchase
        {
            [PrimaryKey, AutoIncrement]
            public int id { get; set; }
            public string purchase_id { get; set; }
            public string token { get; set; }
            public string state { get; set; } //Purchased / Canceled / Refunded / Anything else
            public string purchase_result_json { get; set; }
            public string product_info_json { get; set; }
            public bool was_consumed { get; set; }
            public bool is_subscription { get; set; }

            public string product_id { get; set; }
            public string price { get; set; }
            public string exam { get; set; }
            public string email { get; set; }

            /// <summary>
            /// Kept apart from state, so a purchase can be marked as not yet stored on the server
            /// whatever its state text is.
            /// </summary>
            public bool is_saved_on_server { get; set; }
        }

        [Table("tests-passed")]
        public class DbTestPassed
        {
            [PrimaryKey, AutoIncrement]
            public int id { get; set; }
            public string category_full_number { get; set; }
            /// <summary>
            /// Stored as text rather than DateTime, so the ticks setting does not apply to it and
            /// it compares only as a string.
            /// </summary>
            public string passed_date { get; set; }
            public int? exam_number { get; set; }
            public int? part { get; set; }
        }

        [Table("[premium-access]")]
        public class DbPremiumAccess
        {
            [PrimaryKey, AutoIncrement]
            public int id { get; set; }
            public string exam { get; set; }
            /// <summary>
            /// The counters are nullable, so an unset count reads back as null, not 0.
            /// </summary>
            public int? total_quiz_attempts { get; set; }
            public int? total_exam_attempts { get; set; }
            public int? total_docs_progress { get; set; }
            public int? total_videos_progress { get; set; }
            public int? total_labs_progress { get; set; }
            public int is_quiz_limits_shown { get; set; }
            public int is_start_exam_limits_shown { get; set; }
            public int is_resume_exam_limits_shown { get; set; }
            public int is_total_docs_progress_shown { get; set; }
            public int is_total_videos_progress_shown { get; set; }
            public int is_total_labs_progress_shown { get; set; }
        }

        [Table("progress")]
        public class DbProgress
        {
            [PrimaryKey, AutoIncrement]
            public int id { get; set; }
            /// <summary>
            /// Together with type, this ties a progress row to one piece of content; nothing here
            /// enforces uniqueness, so repeated inserts create duplicate rows.
            /// </summary>
            public int content_id { get; set; }
            public string full_number { get; set; }
            public int type { get; set; } //1-article, 2-video, 3-practice lab
            public string title { get; set; }
            public string exam { get; set; }
        }
    }
}
