/*
 * Decides whether the user may use paid features for the active exam and, on a free plan, shows an
 * alert or purchase popup when a free limit is reached. Access comes from a local purchase for the
 * active exam, an all-exams purchase, or any purchase whose product id contains "consumable".
 * Static fields cache the active exam's limits row, which EnsureDbPremiumAccessObjCached reloads
 * when the exam changes and ResetCacheFlags discards.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using Xamarin.Forms.Internals;
using Xamarin.Forms;
using static MilaDor.DAL.MainRepository;
using MilaDor.Models;
using MilaDor.Views;

namespace MilaDor.Services
{
    public class PremiumAccess
    {
        /// <summary>
        /// Sets both which exams get a limits row and how many rows the table must hold.
        /// </summary>
        static readonly string[] _examNames = { "AZ-900", "AZ-104", "AZ-204", "AZ-400" };

        private static string _currentExamNameForPaymentCheck = null;
        private static bool? _isCurrentExamBought;
        /// <summary>
        /// Cached limits row for the active exam. It starts as an unsaved object with no exam set.
        /// </summary>
        private static DbPremiumAccess _dbExamAccess = new DbPremiumAccess();

        /// <summary>
        /// The check compares only the row count. For example, 3 rows against 4 names clears the
        /// table and inserts 4 fresh rows with only the exam set, which also resets every counter.
        /// </summary>
        private static void EnsurePremiumAccessDbTableFilled()
        {
            try
            {
                if (LocalPremiumAccesses.Count() == _examNames.Length)
                {
                    return;
                }

                if (LocalPremiumAccesses.Any())
                {
                    _DB.DeleteAll<DbPremiumAccess>();
                }

                foreach (var examName in _examNames)
                {
                    _DB.Insert(new DbPremiumAccess { exam = examName });
                }
               
            }
            catch (Exception ex)
            {
                App.Error("Unable to initialize premium features db table. Please restart the app.\r\n" + ex.Message, "Oops!", "OK", null);
            }
}
		/// <summary>
		/// Keeps the cached row while its exam matches the active exam. Otherwise it loads the
		/// matching row, or falls back to a new unsaved object when none exists.
		/// </summary>
		[HandleExceptions]
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private static void EnsureDbPremiumAccessObjCached()
        {
            if (_dbExamAccess is not null && _dbExamAccess.exam == StorageUsers.ActiveExamStr)
            {
                return;
            }

            _dbExamAccess = LocalPremiumAccesses.FirstOrDefault(pa => pa.exam == StorageUsers.ActiveExamStr) ?? new DbPremiumAccess();
        }

        /// <summary>
        /// Any matching purchase counts, whatever its exam.
        /// </summary>
        private static bool IsDonatedEarlier()
        {
            return LocalPurchases.Any(p => p.product_id.Contains("consumable"));
        }

        internal static bool IsBoughtAllExams()
        {
            return LocalPurchases.Any(p => p.exam == "AWS-ANY");
        }

        /// <summary>
        /// An active exam of 0 means no exam, which gives false.
        /// </summary>
        private static bool IsCurrentExamBought()
        {
            try
            {
                if (StorageUsers.ActiveExam == 0)
                {
                    return false;
                }

                var examName = StorageUsers.ActiveExamStr;
                _isCurrentExamBought = LocalPurchases.Any(p => p.exam == examName || p.exam == "AWS-ANY");
                // A purchase recorded under the older exam string also counts for the newer one.
                if (_isCurrentExamBought != true && examName == "CLF-C02")
                {
                    _isCurrentExamBought = LocalPurchases.Any(p => p.exam == "CLF-C01");
                }

                return _isCurrentExamBought == true;
            }
            catch (Exception)
            {
                // Any lookup failure grants access rather than blocking the user.
                return true;
            }
        }


        /// <summary>
        /// Fills the limits table and caches the row before checking purchases. A purchase from any
        /// exam, or a donation, gives access.
        /// </summary>
        public static bool HasPremiumAccess()
        {
            try
            {
                EnsurePremiumAccessDbTableFilled();
                EnsureDbPremiumAccessObjCached();

                return IsCurrentExamBought() || IsDonatedEarlier();
            }
            catch (Exception ex)
            {
                App.Error("Unable to check access to premium features: " + ex.Message + Environment.NewLine + "Please restart the application if there is no access",
                    "Oops!", "OK", null);
                return false;
            }
        }


        public static void ResetCacheFlags()
        {
            _isCurrentExamBought = null;
            _currentExamNameForPaymentCheck = null;
            _dbExamAccess = new DbPremiumAccess();
        }


        /// <summary>
        /// Returns true once limitCondition holds for the cached row. Until then it shows the
        /// message, increments the counter, saves the row and returns false. A failed save is
        /// ignored, so the same message appears again on the next call.
        /// </summary>
        static bool CheckAndUpdateFreeLimits(string message, Predicate<DbPremiumAccess> limitCondition, Action<DbPremiumAccess> updateFieldAction)
        {
            try
            {
                EnsureDbPremiumAccessObjCached();

                if (limitCondition(_dbExamAccess))
                {
                    return true;
                }

                App.Alert(message, "Information", "OK");

                try
                {
                    updateFieldAction(_dbExamAccess);
                    _DB.Update(_dbExamAccess);
                }
                catch
                {

                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex, nameof(CheckAndUpdateFreeLimits));
            }

            return false;
        }


        static bool CheckAndUpdateStartExamLimits(string message)
        {
            return CheckAndUpdateFreeLimits(message, x => x.is_start_exam_limits_shown > 0, x => x.is_start_exam_limits_shown++);
        }


        static bool CheckAndUpdateResumeExamLimits(string message)
        {
            return CheckAndUpdateFreeLimits(message, x => x.is_resume_exam_limits_shown > 0, x => x.is_resume_exam_limits_shown++);
        }


        /// <summary>
        /// The limit is "&gt; 1", so the message is shown twice (counter 0 to 1, then 1 to 2), and
        /// the third call returns true.
        /// </summary>
        static bool CheckAndUpdateQuizLimits(string message)
        {
            return CheckAndUpdateFreeLimits(message, x => x.is_quiz_limits_shown > 1, x => x.is_quiz_limits_shown++);
        }



        const int MaxFreeExamQuestions = 15;




        /// <summary>
        /// Free users without a saved attempt are still allowed in, limited to the demo. A saved
        /// attempt for the active exam blocks the start and opens the purchase popup.
        /// </summary>
        public static bool CanStartExam()
        {
            if (HasPremiumAccess())
            {
                return true;
            }

            var hasResumableExam = LocalExamAttempts.Any(ea => ea.name == StorageUsers.ActiveExamStr);
            if (hasResumableExam)
            {
                BuyExamPopup.ShowInUiThread(PremiumFeature.ExamSimulator);
                return false;
            }

            App.Alert($"On a Free plan you have access to demo exam simulator with {MaxFreeExamQuestions} questions." + Environment.NewLine + Environment.NewLine + 
                "Upgrade to Premium plan and get full access to "+ StorageUsers.ActiveExamStr+ " exam simulator with the ability to view final score", "Information", "OK");
            return true;
        }


        public static bool CanResumeExam()
        {
            if (HasPremiumAccess())
            {
                return true;
            }

            BuyExamPopup.ShowInUiThread(PremiumFeature.ExamSimulator);
            return false;
        }


        /// <summary>
        /// Free users may go on while numberOfQuestions is below 15. For example, 14 gives true,
        /// and 15 shows the alert and gives false.
        /// </summary>
        public static bool CanPassAllExam(int numberOfQuestions)
        {
            if (HasPremiumAccess())
            {
                return true;
            }

            if (numberOfQuestions < MaxFreeExamQuestions)
            {
                return true;
            }

            App.Alert($"You have reached maximum number of free questions in demo exam." +
                $"\n\nUpgrade to Premium plan to resume {StorageUsers.ActiveExamStr} exam simulation and view your final score.\n\nExam simulator has unlimited attempts and database of 1000+ questions", "Information", "OK");

            return false;
        }


        public static bool CanTakeQuiz()
        {
            if (HasPremiumAccess())
            {
                return true;
            }

            var passed = LocalTestsPassed.Count(e => e.exam_number == StorageUsers.ActiveExam);
            var passedInPrevVersion = StorageUsers.GetUserPassedTestsInPrevVersion(StorageUsers.ActiveExam);
            // Only quizzes passed since the version update count toward the limit. For example, 25
            // passed minus 10 from the previous version gives 15, which is below 20, so the quiz
            // is allowed.
            var passedAfterVersionUpdate = passed - passedInPrevVersion;
            var passedLimit = Device.RuntimePlatform == Device.iOS ? DefaultFreeIOSQuizzes : DefaultFreeAndroidQuizzes;
            if (passedAfterVersionUpdate < passedLimit)
            {
                return true;
            }

            BuyExamPopup.ShowInUiThread(PremiumFeature.Quizzes);
            return false;
        }

        public const int DefaultFreeAndroidQuizzes = 20;
        public const int DefaultFreeIOSQuizzes = 20;

        /// <summary>
        /// Counts the active exam's progress items of the given content type and allows tracking
        /// while the count is below maxTrackedItems. For example, with a limit of 3, two items are
        /// allowed, and a third opens the popup and returns false.
        /// </summary>
        static bool CanTrackProgress(int contentType, int maxTrackedItems = 5)
        {
            if (HasPremiumAccess())
            {
                return true;
            }

            var exam = StorageUsers.ActiveExamStr;
            var progressItems = LocalProgressItems.Count(pi => pi.exam == exam && pi.type == contentType);
            if (progressItems < maxTrackedItems)
            {
                return true;
            }

            BuyExamPopup.ShowInUiThread(PremiumFeature.ProgressTracker);
            return false;
        }

        public static bool CanTrackProgressInDocs()
        {
            return CanTrackProgress(1, 3);
        }

        public static bool CanTrackProgressInVideos()
        {
            return CanTrackProgress(2, 2);
        }

        public static bool CanTrackProgressInLabs()
        {
            return CanTrackProgress(3, 2);
        }
	}
}
