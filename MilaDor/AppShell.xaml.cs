/*
 * Provides app-wide static navigation. It creates the root page lazily, maps page types to Shell
 * routes, and keeps one back target so Back can return a single step. On UWP the same calls push
 * and pop modal pages on a UWPMainPage instead of routing through the Shell. Goto saves the route
 * it leaves in _backPath, and Back uses it once and clears it, otherwise falling back to the main
 * exams tab. The main, home and quizzes methods set the current path to "//main", so a later Goto
 * records that as its back target.
 */
using System;
using System.Threading.Tasks;
using MilaDor.Services;
using MilaDor.Views;
using MilaDor.Views.Startup;
using Xamarin.Forms;

namespace MilaDor
{
    public partial class AppShell : Shell
    {
        /// <summary>
        /// Static, so the root page is created once per process; it stays false if creation throws,
        /// so the next call retries.
        /// </summary>
        private static bool _isShellCreated;

        public AppShell()
        {
            InitializeComponent();
        }

        [HandleExceptions]
        protected override void OnNavigating(ShellNavigatingEventArgs args)
        {
            base.OnNavigating(args);

            // Runs on every navigation, hiding notifications before the new page appears.
            NotificationViewModel.Instance.IsNotificationsVisible = false;
        }

        [HandleExceptionsAlert]
        protected override bool OnBackButtonPressed()
        {
            // Hands the hardware back press to the presented page when it implements
            // IBackButtonHandler. Returning true always consumes the press, so a page without a
            // handler stays put.
            if ((Shell.Current?.CurrentItem?.CurrentItem as IShellSectionController)?.PresentedPage is IBackButtonHandler handler)
            {
                handler.Back();
            }

            return true;
        }

        private static void EnsureShellCreated()
        {
            if (_isShellCreated) return;

            try
            {
                // The flag is set only after MainPage is assigned, so a failed assignment is
                // logged and not marked done.
                if (Device.RuntimePlatform == "UWP")
                    Application.Current.MainPage = new UWPMainPage();
                else
                    Application.Current.MainPage = new AppShell();

                _isShellCreated = true;
            }
            catch (Exception ex)
            {
                Logger.Error(ex, nameof(EnsureShellCreated));
            }
        }

        //paths
        private static string _backPath;
        /// <summary>
        /// Route of the last navigation target; Goto copies it into _backPath when no explicit
        /// backPath is given.
        /// </summary>
        private static string _currentPath;
        /// <summary>
        /// Routes for the page types Goto accepts. For a type not listed, the lookup throws and the
        /// exception is logged; by then _backPath has already been updated. Example:
        /// Goto&lt;LoginPage&gt;() after being on "//welcome" sets _backPath to "//welcome" and
        /// _currentPath to "//login".
        /// </summary>
        private static System.Collections.Generic.Dictionary<Type, string> _shellPaths = new System.Collections.Generic.Dictionary<Type, string>
        {
            { typeof(ChooseExamPage), "//chooseExam" },
            //start
            { typeof(WelcomePage), "//welcome" },
            { typeof(LoginPage), "//login" },
            { typeof(Register1Page), "//register1" },
            { typeof(Register2Page), "//register2" },
            //main
            { typeof(LoadLibraryPage), "//loadLibrary" },
            { typeof(QuizResultsSummary), "//quizSummary" },
            { typeof(StartTestPage), "//startTestPage" },
            { typeof(StartExamPage), "//startExamPage" },
            { typeof(QuestionsPage), "//questions" },
            { typeof(DocsPage), "//docs" },
            { typeof(ExamQuestionsPage), "//examQuestions" },
            { typeof(ExamResultsPage), "//examResultsPage" },
            { typeof(SectionResultsPage), "//sectionResults" },
            { typeof(LogsPage), "//logs" },
            { typeof(FeedbackPage), "//feedback" },
            { typeof(ProfilePage), "//profile" },
            { typeof(WebPage), "//web" },
            { typeof(CertificatePage), "//certificatePage" }
        };

        /// <summary>
        /// async void, so callers cannot await it; every exception is caught and logged here.
        /// </summary>
        public static async void Goto<T>(string backPath = null) where T : ContentPage, new()
        {
            try
            {
                EnsureShellCreated();

                // Must run before _currentPath is overwritten, or the back target would be the new
                // page itself.
                _backPath = backPath ?? _currentPath;
                _currentPath = _shellPaths[typeof(T)];

                if (Device.RuntimePlatform == "UWP")
                {
                    // On UWP a fresh T is pushed modally each time; the route is kept only for
                    // back bookkeeping.
                    T page = new T();
                    await Application.Current.MainPage.Navigation.PushModalAsync(page);
                }
                else
                {
                    await Shell.Current.GoToAsync(_currentPath);
                }
            }
            catch (Exception e)
            {
                Logger.Error(e, nameof(Goto));
            }
        }

        public static async void Back()
        {
            try
            {
                // Only one level is remembered: an empty path or "//main" sends the user to the
                // main exams tab instead.
                if (!string.IsNullOrEmpty(_backPath) && _backPath != "//main")
                {
                    if (Device.RuntimePlatform == "UWP")
                    {
                        await Application.Current.MainPage.Navigation.PopModalAsync();
                    }
                    else
                    {
                        await Shell.Current.GoToAsync(_backPath);
                    }

                    // Cleared so a second Back goes to the main page rather than repeating the
                    // same route.
                    _backPath = "";
                }
                else
                {
                    GotoMain("//main/exams", false);
                }
            }
            catch (Exception e)
            {
                Logger.Error(e, nameof(Back));
            }
        }

        public static async void GotoMain(string tabRoute = "//main/exams", bool resetTab = false)
        {
            try
            {
                _currentPath = "//main";

                if (Device.RuntimePlatform == "UWP")
                {
                    // Pops every modal page before replacing the root, so no pushed pages stay
                    // above the new main page.
                    while (Application.Current?.MainPage?.Navigation?.ModalStack?.Count > 0)
                        await Application.Current?.MainPage?.Navigation?.PopModalAsync();

                    Application.Current.MainPage = new UWPMainPage();
                }
                else
                {
                    EnsureShellCreated();
                    // Resets both root pages' tabs to the first before routing, so the target tab
                    // opens at its start.
                    if (resetTab)
                    {
                        LearnRootPage.ViewModel.SwitchToFirstTab();
                        ExamsRootPage.ViewModel.SwitchToFirstTab();
                    }
                    await Shell.Current.GoToAsync(tabRoute);
                }
            }
            catch (Exception e)
            {
                Logger.Error(e, nameof(GotoMain));
            }
        }

        /// <summary>
        /// Unlike the other methods it returns a Task, so callers can await it; the Shell route is
        /// opened without animation.
        /// </summary>
        public static async Task GotoToHome()
        {
            try
            {
                _currentPath = "//main";

                if (Device.RuntimePlatform == "UWP")
                    Application.Current.MainPage = new UWPMainPage();
                else
                {
                    EnsureShellCreated();
                    await Shell.Current.GoToAsync("//main/library/root", false);
                }
            }
            catch (Exception e)
            {
                Logger.Error(e, nameof(GotoToHome));
            }
        }

        public static async void GotoQuizzes()
        {
            try
            {
                _currentPath = "//main";

                if (Device.RuntimePlatform == "UWP")
                {
                    var main = new UWPMainPage();
                    Application.Current.MainPage = main;
                    // Selects the second child page of the new main page as the quizzes tab.
                    main.CurrentPage = main.Children[1];
                }
                else
                {
                    EnsureShellCreated();
                    await Shell.Current.GoToAsync("//main/tab/quizzes");
                }
            }
            catch (Exception e)
            {
                Logger.Error(e, nameof(GotoQuizzes));
            }
        }
    }
}
