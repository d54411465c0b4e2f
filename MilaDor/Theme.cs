/*
 * Holds the app's per-exam colour palette as static state and pushes it into page view models, the
 * merged resource dictionary and the Android status bar. The static constructor fills the palette
 * from the default branch the first time any member is touched. SwitchTheme runs exactly one
 * palette setter chosen by exam code. It then reads the resulting MainColor, QuestionPageBack,
 * ProgressBarColor and ProgressBarBack in four propagation steps, so those steps must stay after
 * the setter. Several AWS codes share the palette and images of an Azure code, and codes not
 * listed fall back to a default chosen by App.IsAWS.
 */
using MilaDor.Models;
using MilaDor.Services;
using MilaDor.ViewModels;
using MilaDor.Views;
using Xamarin.Forms;

namespace MilaDor
{
    /// <summary>
    /// Every member is static, so the palette is one global shared by all pages rather than a
    /// per-instance theme.
    /// </summary>
    public class Theme : ViewModelBase
    {
        /// MS

        public static readonly Color AZ900Color = Color.FromHex("#0079D5");
        public static readonly Color AZ104Color = Color.FromHex("#239299");
        public static readonly Color AZ204Color = Color.FromHex("#5448C0");
        public static readonly Color AZ400Color = Color.FromHex("#3A3D50");
        public static readonly Color AZ305Color = Color.FromHex("#D22630");
        public static readonly Color AZ500Color = Color.FromHex("#0C4D69");
        public static readonly Color AI900Color = Color.FromHex("#3777B5");
        public static readonly Color DP900Color = Color.FromHex("#BD8031");
        public static readonly Color SC900Color = Color.FromHex("#0C593E");
        public static readonly Color DP203Color = Color.FromHex("#CFA82B");
        /// <summary>
        /// AI102Color reuses AI900Color, which works because static field initialisers run in
        /// textual order and AI900Color is declared above.
        /// </summary>
        public static readonly Color AI102Color = AI900Color;

        /// AWS
        public static readonly Color CLFColor = Color.FromHex("#272F3D");
        /// <summary>
        /// Every AWS colour except CLFColor aliases an Azure colour, so SAAColor and AZ104Color
        /// produce the same MainColor; changing an Azure colour here changes its AWS partner too.
        /// </summary>
        public static readonly Color SAAColor = AZ104Color;
        public static readonly Color DVAColor = AZ204Color;
        public static readonly Color SAPColor = AZ305Color;
        public static readonly Color DOPColor = AZ500Color;
        public static readonly Color SOAColor = AI900Color;

        /// <summary>
        /// These palette values are written by the SwitchThemeTo* setters and read by every
        /// propagation step; being plain static properties they raise no change notification, so
        /// pages only update when SwitchTheme pushes the values into their view models.
        /// </summary>
        public static Color MainColor { get; set; }
        public static Color QuestionPageBack { get; set; }
        public static Color ProgressBarColor { get; set; }
        public static Color ProgressBarBack { get; set; }

        /// <summary>
        /// Only the AWS branch of SwitchThemeToDefault and UpdateControls assign this, and
        /// UpdateControls sets it to MainColor on each SwitchTheme call.
        /// </summary>
        public static Color QuestionPageAnswerBack { get; set; }

        /// <summary>
        /// Runs once before first access to any static member and after all static field
        /// initialisers, so the colour constants are ready; the initial palette depends on
        /// App.IsAWS at that moment.
        /// </summary>
        static Theme()
        {
            SwitchThemeToDefault();
        }

        /// <summary>
        /// Fallback palette for codes no other branch matches: AWS builds get CLFColor-based
        /// colours, others AZ900Color-based ones; the Azure branch leaves QuestionPageAnswerBack as
        /// it was.
        /// </summary>
        private static void SwitchThemeToDefault()
        {
            if (App.IsAWS)
            {
                MainColor = CLFColor;
                QuestionPageBack = Color.FromHex("#272F3D");
                ProgressBarColor = Color.FromHex("#F48717");
                ProgressBarBack = Color.FromHex("#A44711");
                QuestionPageAnswerBack = QuestionPageBack;
            }
            else
            {
                MainColor = AZ900Color;
                QuestionPageBack = Color.FromHex("#0078D4");
                ProgressBarColor = Color.FromHex("#27BFFF");
                ProgressBarBack = Color.FromHex("#0060AA");
            }
        }

        private static void SwitchThemeTo104()
        {
            MainColor = AZ104Color;
            QuestionPageBack = Color.FromHex("#239299");
            ProgressBarColor = Color.FromHex("#90EE90");
            ProgressBarBack = Color.FromHex("#006400");
        }

        private static void SwitchThemeTo204()
        {
            MainColor = AZ204Color;
            QuestionPageBack = Color.FromHex("#5448C0");
            ProgressBarColor = Color.FromHex("#CC99FF");
            ProgressBarBack = Color.FromHex("#330066");
        }

        private static void SwitchThemeTo400()
        {
            MainColor = AZ400Color;
            QuestionPageBack = Color.FromHex("#3A3D50");
            ProgressBarColor = Color.FromHex("#27BFFF");
            ProgressBarBack = Color.FromHex("#FFFFFF");
        }

        private static void SwitchThemeTo305()
        {
            MainColor = AZ305Color;
            QuestionPageBack = Color.FromHex("#A51E26");
            ProgressBarColor = Color.FromHex("#FE3D50");
            ProgressBarBack = Color.FromHex("#751E26");
        }

        private static void SwitchThemeTo500()
        {
            MainColor = AZ500Color;
            QuestionPageBack = Color.FromHex("#0C4D69");
            ProgressBarColor = Color.FromHex("#00A1E0");
            ProgressBarBack = Color.FromHex("#13294B");
        }

        private static void SwitchThemeToAI900()
        {
            MainColor = AI900Color;
            QuestionPageBack = MainColor;
            ProgressBarColor = Color.FromHex("#27BFFF");
            ProgressBarBack = Color.FromHex("#0060AA");
        }

        private static void SwitchThemeToDP900()
        {
            MainColor = DP900Color;
            QuestionPageBack = MainColor;
            ProgressBarColor = Color.Gold;
            // DP900 and DP203 mirror each other: each uses the other's main colour as its
            // progress-bar track.
            ProgressBarBack = DP203Color;
        }

        private static void SwitchThemeToDP203()
        {
            MainColor = DP203Color;
            QuestionPageBack = MainColor;
            ProgressBarColor = Color.Gold;
            ProgressBarBack = DP900Color;
        }

        private static void SwitchThemeToSC900()
        {
            MainColor = SC900Color;
            QuestionPageBack = MainColor;
            ProgressBarColor = Color.Green;
            ProgressBarBack = Color.DarkGreen;
        }

        /// <summary>
        /// First matching branch wins, and paired codes share a setter; for example
        /// SwitchTheme(ExamModel.DVAC02) takes the second branch, so MainColor becomes AZ204Color
        /// and UpdateControls later picks the 204 images with badge "choose_dva_c02". Codes not
        /// listed here, such as CLFC02, get SwitchThemeToDefault.
        /// </summary>
        public static void SwitchTheme(int examCode)
        {
            if (examCode == ExamModel.AZ400)
            {
                SwitchThemeTo400();
            }
            else if (examCode == ExamModel.AZ204 ||
                examCode == ExamModel.DVAC02)
            {
                SwitchThemeTo204();
            }
            else if (examCode == ExamModel.AZ104 ||
                examCode == ExamModel.SAAC03)
            {
                SwitchThemeTo104();
            }
            else if (examCode == ExamModel.AZ305 ||
                examCode == ExamModel.SAPC02)
            {
                SwitchThemeTo305();
            }
            else if (examCode == ExamModel.AZ500 ||
                examCode == ExamModel.DOPC02)
            {
                SwitchThemeTo500();
            }
            else if (examCode == ExamModel.AI900 ||
                examCode == ExamModel.AI102 ||
                examCode == ExamModel.SOAC02)
            {
                SwitchThemeToAI900();
            }
            else if (examCode == ExamModel.DP900)
            {
                SwitchThemeToDP900();
            }
            else if (examCode == ExamModel.DP203)
            {
                SwitchThemeToDP203();
            }
            else if (examCode == ExamModel.SC900)
            {
                SwitchThemeToSC900();
            }
            else
            {
                SwitchThemeToDefault();
            }

            // These four steps read the palette just set, so they must run after the chain above;
            // UpdateStatusBar comes last and colours the Android bar with the new MainColor.
            ApplyThemeFromResourceDictionary(examCode);
            ChangeHeader(examCode);
            UpdateControls(examCode);
            UpdateStatusBar(MainColor);
        }

        private static void ChangeHeader(int examCode)
        {
            // The labels use StorageUsers.ActiveExamStr rather than examCode, so the active exam
            // must already be stored before SwitchTheme is called or the text shows the previous
            // exam.
            LearnRootPage.ViewModel.PrepareLabel = "Learn more about " +
                MilaDor.Models.StorageUsers.ActiveExamStr;
            ExamsRootPage.ViewModel.RootHeaderStripeColor = LearnRootPage.ViewModel.RootHeaderStripeColor = MainColor;
            // IsFreePlan is recomputed as the negation of HasPremiumAccess on every switch,
            // whereas OnExamBought sets it to false directly.
            LearnRootPage.ViewModel.IsFreePlan = ExamsRootPage.ViewModel.IsFreePlan = !
                PremiumAccess.HasPremiumAccess();

            ProgressRootPage.ViewModel.PrepareLabel = ExamsRootPage.ViewModel.PrepareLabel = "Prepare for " + MilaDor.Models.StorageUsers.ActiveExamStr;

            // Only AZ204, AZ400, AZ900 and AZ104 have dedicated logos; every other code, including
            // the AWS codes that share an Azure palette, gets logo_black.
            if (examCode == ExamModel.AZ204)
                LearnRootPage.ViewModel.LogoImage = ExamsRootPage.ViewModel.LogoImage = "logo204";
            else if (examCode == ExamModel.AZ400)
                LearnRootPage.ViewModel.LogoImage = ExamsRootPage.ViewModel.LogoImage = "logo400";
            else if (examCode == ExamModel.AZ900)
                LearnRootPage.ViewModel.LogoImage = ExamsRootPage.ViewModel.LogoImage = "logo900";
            else if (examCode == ExamModel.AZ104)
                LearnRootPage.ViewModel.LogoImage = ExamsRootPage.ViewModel.LogoImage = "logo104";
            else
                LearnRootPage.ViewModel.LogoImage = ExamsRootPage.ViewModel.LogoImage = "logo_black";
        }

        [HandleExceptions]
        public static void UpdateStatusBarDefault()
        {
            // Colours the bar with the default brand colour for the build without changing the
            // stored palette or any view model.
            UpdateStatusBar(App.IsAWS ? CLFColor : AZ900Color);
        }

        [HandleExceptions]
        private static void UpdateStatusBar(Color color)
        {
            // Only Android gets a status-bar colour, and on other platforms the call does nothing;
            // the IStatusBarSetter implementation is resolved through DependencyService on each
            // call.
            if (Device.RuntimePlatform == Device.Android)
            {
                DependencyService.Get<IStatusBarSetter>().SetStatusBarColor(color);
            }
        }

        /// <summary>
        /// Copies the palette into the start, question, results and progress view models, then
        /// picks image resource names by exam family. Paired codes share images and differ only in
        /// BadgeImage; for example, AZ305 gets choose_az305 while SAPC02 gets choose_sap_c02.
        /// </summary>
        private static void UpdateControls(int examCode)
        {
            ProgressRootPage.ViewModel.MainColor = MainColor;
            // Instance may be null before the progress page exists; the static view model is
            // updated regardless.
            ProgressRootPage.Instance?.UpdateTabsUI(true);

            StartExamPage.ViewModel.ButtonColor = StartTestPage.ViewModel.ButtonColor = MainColor;
            ExamQuestionsPage.ViewModel.HeaderBackground = QuestionsPage.ViewModel.HeaderBackground = QuestionPageBack;
            ExamQuestionsPage.ViewModel.ProgressBarColor = QuestionsPage.ViewModel.ProgressBarColor = ProgressBarColor;
            ExamQuestionsPage.ViewModel.ProgressBarBack = QuestionsPage.ViewModel.ProgressBarBack = ProgressBarBack;
            ExamQuestionsPage.ViewModel.MainColor = QuestionsPage.ViewModel.MainColor = QuizResultsSummary.ViewModel.ButtonColor = MainColor;

            // Overrides whatever the palette setter left here, so after a switch answers are
            // backed by MainColor.
            QuestionPageAnswerBack = MainColor;

            // AZ400 and CLFC02 share the 400 image set, and only the badge differs.
            if (examCode == ExamModel.AZ400 || examCode == ExamModel.CLFC02)
            {
                StartExamPage.ViewModel.HeaderBackImage = StartTestPage.ViewModel.HeaderBackImage = "test_bg_400";
                StartExamPage.ViewModel.BadgeImage = examCode == ExamModel.AZ400 ? "choose_az400" : "choose_clf_c01";
                StartTestPage.ViewModel.BulletImage = "bullet400";
                ExamQuestionsPage.ViewModel.NextButtonImage = QuestionsPage.ViewModel.NextButtonImage = "next_question400";
                ExamQuestionsPage.ViewModel.PrevButtonImage = QuestionsPage.ViewModel.PrevButtonImage = "prev_question400";
            }
            else if (examCode == ExamModel.AZ204 || examCode == ExamModel.DVAC02)
            {
                StartExamPage.ViewModel.HeaderBackImage = StartTestPage.ViewModel.HeaderBackImage = "test_bg_204";

                StartTestPage.ViewModel.BulletImage = "bullet204";

                StartExamPage.ViewModel.BadgeImage = examCode == ExamModel.AZ204 ? "choose_az204" : "choose_dva_c02";
                ExamQuestionsPage.ViewModel.NextButtonImage = QuestionsPage.ViewModel.NextButtonImage = "next_question204";
                ExamQuestionsPage.ViewModel.PrevButtonImage = QuestionsPage.ViewModel.PrevButtonImage = "prev_question204";
            }
            else if (examCode == ExamModel.AZ104 || examCode == ExamModel.SAAC03)
            {
                StartExamPage.ViewModel.HeaderBackImage = StartTestPage.ViewModel.HeaderBackImage = "test_bg_104";

                StartTestPage.ViewModel.BulletImage = "bullet104";

                StartExamPage.ViewModel.BadgeImage = examCode == ExamModel.AZ104 ? "choose_az104" : "choose_saa_c03";
                ExamQuestionsPage.ViewModel.NextButtonImage = QuestionsPage.ViewModel.NextButtonImage = "next_question104";
                ExamQuestionsPage.ViewModel.PrevButtonImage = QuestionsPage.ViewModel.PrevButtonImage = "prev_question104";
            }
            else if (examCode == ExamModel.AZ305 || examCode == ExamModel.SAPC02)
            {
                StartExamPage.ViewModel.HeaderBackImage = StartTestPage.ViewModel.HeaderBackImage = "test_bg_305";

                StartTestPage.ViewModel.BulletImage = "bullet305";

                StartExamPage.ViewModel.BadgeImage = examCode == ExamModel.AZ305 ? "choose_az305" : "choose_sap_c02";
                ExamQuestionsPage.ViewModel.NextButtonImage = QuestionsPage.ViewModel.NextButtonImage = "next_question305";
                ExamQuestionsPage.ViewModel.PrevButtonImage = QuestionsPage.ViewModel.PrevButtonImage = "prev_question305";
            }
            else if (examCode == ExamModel.AZ500 || examCode == ExamModel.DOPC02)
            {
                StartExamPage.ViewModel.HeaderBackImage = StartTestPage.ViewModel.HeaderBackImage = "test_bg_500";

                StartTestPage.ViewModel.BulletImage = "bullet500";

                StartExamPage.ViewModel.BadgeImage = examCode == ExamModel.AZ500 ? "choose_az500" : "choose_dop_c02";
                ExamQuestionsPage.ViewModel.NextButtonImage = QuestionsPage.ViewModel.NextButtonImage = "next_question500";
                ExamQuestionsPage.ViewModel.PrevButtonImage = QuestionsPage.ViewModel.PrevButtonImage = "prev_question500";
            }
            else if (examCode == ExamModel.AI900 ||
                examCode == ExamModel.AI102 ||
                examCode == ExamModel.SOAC02)
            {
                StartExamPage.ViewModel.HeaderBackImage = StartTestPage.ViewModel.HeaderBackImage = "test_bg_ai900";

                StartTestPage.ViewModel.BulletImage = "bullet_ai900";

                // Three codes share this set; SOAC02 gets its own badge, while AI900 and AI102
                // both show choose_ai900.
                StartExamPage.ViewModel.BadgeImage = examCode == ExamModel.SOAC02 ? "choose_soa_c02" : "choose_ai900";
                ExamQuestionsPage.ViewModel.NextButtonImage = QuestionsPage.ViewModel.NextButtonImage = "next_question_ai900";
                ExamQuestionsPage.ViewModel.PrevButtonImage = QuestionsPage.ViewModel.PrevButtonImage = "prev_question_ai900";
            }
            else if (examCode == ExamModel.DP900)
            {
                StartExamPage.ViewModel.HeaderBackImage = StartTestPage.ViewModel.HeaderBackImage = "test_bg_dp900";

                StartTestPage.ViewModel.BulletImage = "bullet_dp900";

                StartExamPage.ViewModel.BadgeImage = "choose_dp900";
                ExamQuestionsPage.ViewModel.NextButtonImage = QuestionsPage.ViewModel.NextButtonImage = "next_question_dp900";
                ExamQuestionsPage.ViewModel.PrevButtonImage = QuestionsPage.ViewModel.PrevButtonImage = "prev_question_dp900";
            }
            else if (examCode == ExamModel.DP203)
            {
                StartExamPage.ViewModel.HeaderBackImage = StartTestPage.ViewModel.HeaderBackImage = "test_bg_dp203";

                StartTestPage.ViewModel.BulletImage = "bullet_dp203";

                StartExamPage.ViewModel.BadgeImage = "choose_dp203";
                ExamQuestionsPage.ViewModel.NextButtonImage = QuestionsPage.ViewModel.NextButtonImage = "next_question_dp203";
                ExamQuestionsPage.ViewModel.PrevButtonImage = QuestionsPage.ViewModel.PrevButtonImage = "prev_question_dp203";
            }
            else if (examCode == ExamModel.SC900)
            {
                StartExamPage.ViewModel.HeaderBackImage = StartTestPage.ViewModel.HeaderBackImage =
                    "test_bg_sc900";

                StartTestPage.ViewModel.BulletImage = "bullet_sc900";

                StartExamPage.ViewModel.BadgeImage = "choose_sc900";
                ExamQuestionsPage.ViewModel.NextButtonImage = QuestionsPage.ViewModel.NextButtonImage = "next_question_sc900";
                ExamQuestionsPage.ViewModel.PrevButtonImage = QuestionsPage.ViewModel.PrevButtonImage = "prev_question_sc900";
            }
            else if (App.IsAWS)
            {
                // Reached only by codes not listed above; AWS builds reuse the AZ400/CLFC02 images
                // with the choose_clf_c01 badge.
                StartExamPage.ViewModel.HeaderBackImage = StartTestPage.ViewModel.HeaderBackImage = "test_bg_400";
                StartExamPage.ViewModel.BadgeImage = "choose_clf_c01";
                StartTestPage.ViewModel.BulletImage = "bullet400";
                ExamQuestionsPage.ViewModel.NextButtonImage = QuestionsPage.ViewModel.NextButtonImage = "next_question400";
                ExamQuestionsPage.ViewModel.PrevButtonImage = QuestionsPage.ViewModel.PrevButtonImage = "prev_question400";
            }
            else
            {
                // Azure fallback using the 900 image set, matching the AZ900Color palette from
                // SwitchThemeToDefault.
                StartExamPage.ViewModel.HeaderBackImage = StartTestPage.ViewModel.HeaderBackImage = "test_bg_900";

                StartTestPage.ViewModel.BulletImage = "bullet900";

                StartExamPage.ViewModel.BadgeImage = "choose_az900";
                ExamQuestionsPage.ViewModel.NextButtonImage = QuestionsPage.ViewModel.NextButtonImage = "next_question900";
                ExamQuestionsPage.ViewModel.PrevButtonImage = QuestionsPage.ViewModel.PrevButtonImage = "prev_question900";
            }

            ProgressRootPage.ViewModel.MainColor = MainColor;
            ProgressRootPage.Instance?.UpdateTabsUI(true);

            StartExamPage.ViewModel.ButtonColor = StartTestPage.ViewModel.ButtonColor = MainColor;
            ExamQuestionsPage.ViewModel.HeaderBackground = QuestionsPage.ViewModel.HeaderBackground = QuestionPageBack;
            ExamQuestionsPage.ViewModel.ProgressBarColor = QuestionsPage.ViewModel.ProgressBarColor = ProgressBarColor;
            ExamQuestionsPage.ViewModel.ProgressBarBack = QuestionsPage.ViewModel.ProgressBarBack = ProgressBarBack;
            ExamQuestionsPage.ViewModel.MainColor = QuestionsPage.ViewModel.MainColor = QuizResultsSummary.ViewModel.ButtonColor = MainColor;

            QuestionPageAnswerBack = MainColor;
        }

        [HandleExceptions]
        public static void ApplyDefaultTheme()
        {
            // The dictionary built below is chosen by App.IsAWS and filled with the current
            // MainColor, so whatever palette is in effect at call time is what gets applied.
            ApplyThemeFromResourceDictionary(10000);
        }

        /// <summary>
        /// Replaces the merged dictionaries with a fresh AWS or Azure theme whose "MainColor" key
        /// is overwritten with the current palette colour, so resources using that key follow the
        /// exam colour; nothing happens if MergedDictionaries is null.
        /// </summary>
        private static void ApplyThemeFromResourceDictionary(int examCode)
        {
            var mergedDicts = Application.Current.Resources.MergedDictionaries;
            if (mergedDicts != null)
            {
                // Clear removes every merged dictionary, including ones added elsewhere, so only
                // the theme dictionary remains afterwards.
                mergedDicts.Clear();
                ResourceDictionary resource = null;
                if (App.IsAWS)
                {
                    resource = new AwsMainTheme();
                }
                else
                {
                    resource = new AzureMainTheme();
                }
                // Set before Add so the dictionary joins the application resources already holding
                // the exam colour.
                resource["MainColor"] = MainColor;
                mergedDicts.Add(resource);
            }
        }

        /// <summary>
        /// Marks both root pages as paid straight after a purchase without rechecking
        /// PremiumAccess, as ChangeHeader would.
        /// </summary>
        [HandleExceptionsAlert]
        internal static void OnExamBought()
        {
            LearnRootPage.ViewModel.IsFreePlan = false;
            ExamsRootPage.ViewModel.IsFreePlan = false;
        }
    }
}
