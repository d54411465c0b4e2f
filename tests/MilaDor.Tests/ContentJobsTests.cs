// J18-J27, the content jobs, behind the library: each test puts the small library of TestLibrary
// into LearnStorage (the hidden library cannot be decrypted here) and then uses the app from the
// main tabs as a person would.
using System;
using System.IO;
using System.Linq;
using Android;
using MilaDor.Models;
using MilaDor.Views;
using Plugin.InAppBilling;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;
using static MilaDor.DAL.MainRepository;

namespace MilaDor.Tests
{
    /// <summary>
    /// End-to-end tests of the quiz, docs, video, lab, practice exam, certificate and progress
    /// features, each run inside TestLibrary.Run with the test library loaded and driven only
    /// through taps, queued prompt answers and simulated time on an AppHarness. Small static
    /// helpers do what a person would do (switch tabs, pick a right or wrong answer, answer an exam
    /// run, start an exam with a difficulty), and each Fact chains them, asserting both on the
    /// screen text and on the local tables (LocalTrackedAnswers, LocalTestsPassed,
    /// LocalProgressItems, LocalExamAttempts) and the backend store. Helpers assume a page is
    /// already on screen and look things up by visible text or image file name, so a failing First
    /// or Single means the expected control was not shown.
    /// </summary>
    public class ContentJobsTests
    {
        // ---- what a person does -------------------------------------------------------------

        /// <summary>Taps a tab of the bottom bar, as the tab bar does.</summary>
        static void TapTab(AppHarness app, string title)
        {
            // Tabs are switched by setting the Shell's current section item, which assumes the
            // main page is a Shell with the tab bar as its current item; First throws if no tab
            // has this title.
            var shell = (Shell)Xamarin.Forms.Application.Current.MainPage;
            shell.CurrentItem.CurrentItem = shell.CurrentItem.Items.First(t => t.Title == title);
            // Pumping lets the navigation and any popup it triggers settle before the nag check
            // looks at the page.
            app.Pump();
            CloseNag(app);
        }

        /// <summary>The exams page offers premium on its fourth showing; the person closes it.</summary>
        static void CloseNag(AppHarness app)
        {
            if (app.Page is BuyExamPopup)
                CloseBuyPopup(app);
        }

        static void CloseBuyPopup(AppHarness app)
        {
            // The first ImageButton in the popup's tree is taken as its dismiss control; the type
            // assertion makes a call on any other page fail loudly instead of tapping something
            // else.
            Assert.IsType<BuyExamPopup>(app.Page);
            app.Tap(app.Page.Descendants().OfType<ImageButton>().First());
        }

        /// <summary>Taps the visible image button showing this image (next, previous, close).</summary>
        static void TapImage(AppHarness app, string image) =>
            app.Tap(app.Page.Descendants().OfType<ImageButton>()
                .First(b => b.IsVisible && (b.Source as FileImageSource)?.File?.StartsWith(image) == true));

        /// <summary>
        /// Matched by prefix, so "next_question" also matches any file name that starts with it;
        /// only the button's own IsVisible is checked, not its parents'.
        /// </summary>
        static void Next(AppHarness app) => TapImage(app, "next_question");

        /// <summary>The question on screen, looked up in the library the test put in.</summary>
        static Question QuestionOnScreen(AppHarness app)
        {
            // The question is recognised as the first label that starts with "Question " and ends
            // with "?", then matched by exact text in LearnStorage, so the test library needs
            // unique question texts.
            var text = app.Page.Descendants().OfType<Label>().Select(l => l.Text)
                .First(t => t != null && t.StartsWith("Question ") && t.EndsWith("?"));
            return LearnStorage.Questions.First(q => q.QuestionText == text);
        }

        /// <summary>Taps the right answer of the question on screen, or a wrong one.</summary>
        static void Answer(AppHarness app, bool correct)
        {
            var q = QuestionOnScreen(app);
            // CorrectAnswer holds the 1-based number of the right answer as a string.
            var right = int.Parse(q.CorrectAnswer);
            // The wrong pick is the next answer, wrapping: right 2 gives 3, right 4 gives 4 % 4 +
            // 1 = 1, so it always differs from the right one and stays in 1..4.
            var pick = correct ? right : right % 4 + 1;
            var text = new[] { q.Answer1, q.Answer2, q.Answer3, q.Answer4 }[pick - 1];
            // Answer rows are labelled "a) text" to "d) text", so pick 3 taps "c) " followed by
            // Answer3.
            app.Tap($"{(char)('a' + pick - 1)}) {text}");
        }

        /// <summary>
        /// The failure message dumps the whole screen text to show what was there instead.
        /// </summary>
        static void Shows(AppHarness app, string text) => Assert.True(app.Screen.Contains(text), $"'{text}' not on screen:\n{app.Screen}");
        static void ShowsNot(AppHarness app, string text) => Assert.False(app.Screen.Contains(text), $"'{text}' on screen:\n{app.Screen}");

        static void BuyPremium(AppHarness app)
        {
            // WillSell is set only after the popup opens and before Buy, so the fake billing
            // implementation completes the purchase for this tap.
            app.Tap("UPGRADE");
            ((InAppBillingImplementation)CrossInAppBilling.Current).WillSell = true;
            app.Tap("Buy");
            // The "FREE PLAN" marker disappearing is the sign that the app took the purchase.
            ShowsNot(app, "FREE PLAN");
        }

        static string WebPageUrl(AppHarness app)
        {
            Assert.IsType<WebPage>(app.Page);
            // The cast assumes the web view was given a URL source; any other source type throws
            // here.
            return ((UrlWebViewSource)app.Find<WebView>("_webView").Source).Url;
        }

        static bool Visible(Element e)
        {
            // An element counts as visible only if it and every VisualElement above it has
            // IsVisible; non-visual parents are skipped, and reaching the root returns true.
            for (; e != null; e = e.Parent)
                if (e is VisualElement v && !v.IsVisible)
                    return false;
            return true;
        }

        /// <summary>
        /// Unlike TapImage this needs the exact file name and walks ancestors through Visible.
        /// </summary>
        static bool ShowsImage(AppHarness app, string file) =>
            app.Page.Descendants().OfType<Image>().Any(i => Visible(i) && (i.Source as FileImageSource)?.File == file);

        // ---- J18, J19, J20: quizzes -------------------------------------------------------------

        [Fact]
        public void J18_quiz_tracks_answers_passes_at_three_quarters_and_stores_the_first_pass() => TestLibrary.Run(app =>
        {
            // The start page reports the quiz size and the pass mark for Category 1.1: 4
            // questions, 3 needed.
            TestLibrary.OpenMainTabs(app);
            app.Tap("Category 1.1");
            Assert.IsType<StartTestPage>(app.Page);
            Shows(app, "This quiz contains 4 questions");
            app.Find<Label>("Answer on at least for 3 questions correctly to pass the test");
            app.Tap("Start");
            Shows(app, "1 / 4");

            // Try: Next with no answer does nothing.
            Next(app);
            // With no answer chosen, Next keeps the question and records nothing.
            Shows(app, "1 / 4");
            Assert.Empty(LocalTrackedAnswers);

            // 2 of 4 is below round(0.75 × 4) = 3: failed, nothing stored as passed.
            foreach (var correct in new[] { true, false, true, false })
            {
                Answer(app, correct);
                Next(app);
            }
            // After the fourth Next the end popup replaces the question page; two right of four is
            // below the pass mark of 3.
            Assert.IsType<PopupQuizEnd>(app.Page);
            Shows(app, "Test Failed");
            Shows(app, "2 Correct");
            Shows(app, "2 Incorrect");
            Assert.Equal(4, LocalTrackedAnswers.Count());
            Assert.Equal(2, LocalTrackedAnswers.Count(a => a.is_answered_correct));
            // Every tracked answer carries exam code 900, the number the library's exam is stored
            // under.
            Assert.All(LocalTrackedAnswers, a => Assert.Equal(900, a.exam_code));
            Assert.Empty(LocalTestsPassed);

            // Retake is offered when failed; 3 of 4 passes and the pass is stored.
            app.Tap("Retake Quiz");
            Assert.IsType<StartTestPage>(app.Page);
            app.Tap("Start");
            foreach (var correct in new[] { true, true, false, true })
            {
                Answer(app, correct);
                Next(app);
            }
            Shows(app, "3 Correct");
            Shows(app, "1 Incorrect");
            ShowsNot(app, "Test Failed");
            ShowsNot(app, "[Retake Quiz]");
            // Only the passing run adds a row, keyed by the category number and exam number.
            var passed = Assert.Single(LocalTestsPassed);
            Assert.Equal("1.1", passed.category_full_number);
            Assert.Equal(900, passed.exam_number);
            // The pass date is stored as text in "yyyyMMdd HHmmss" form; the five-minute window
            // checks it was written with the current local time.
            var date = DateTime.ParseExact(passed.passed_date, "yyyyMMdd HHmmss", null);
            Assert.True(Math.Abs((DateTime.Now - date).TotalMinutes) < 5, passed.passed_date);
            // After a second run of four answers there are still four tracked answers, now three
            // of them correct, so the retake's answers are not added on top of the first run's.
            Assert.Equal(4, LocalTrackedAnswers.Count());
            Assert.Equal(3, LocalTrackedAnswers.Count(a => a.is_answered_correct));

            // Back on the list the category shows as passed; passing again stores nothing more.
            app.Tap("Back to main page");
            Assert.IsType<ExamsRootPage>(app.Page);
            // The category row's tick image switches to the checked file once a pass is stored.
            Assert.True(ShowsImage(app, "quiz_start_checked"));
            app.Tap("Category 1.1");
            app.Tap("Start");
            for (var i = 0; i < 4; i++)
            {
                Answer(app, true);
                Next(app);
            }
            Shows(app, "4 Correct");
            // A third, perfect run still leaves one stored pass: only the first pass is written.
            Assert.Single(LocalTestsPassed);

            // A category of three topics or fewer gets a quiz of five, as its start page says.
            app.Tap("Back to main page");
            // Returning from the quiz can bring up the premium nag, so it is closed before tapping
            // the next category.
            CloseNag(app);
            app.Tap("Category 1.2");
            Shows(app, "This quiz contains 5 questions");
            // Five questions with the same three-quarters rule: round(0.75 × 5) = round(3.75) = 4
            // to pass.
            app.Find<Label>("Answer on at least for 4 questions correctly to pass the test");
            app.Tap("Start");
            Shows(app, "1 / 5");
        });

        [Fact]
        public void J19_J20_answer_review_shows_right_and_wrong_with_the_explanation_and_sends_feedback() => TestLibrary.Run(app =>
        {
            TestLibrary.OpenMainTabs(app);
            app.Tap("Category 2.1");
            app.Tap("Start");
            // Question order is only known at run time, so each question shown is recorded to
            // check the review against it later.
            var asked = new System.Collections.Generic.List<Question>();
            foreach (var correct in new[] { false, true, true, true })
            {
                asked.Add(QuestionOnScreen(app));
                Answer(app, correct);
                Next(app);
            }
            Shows(app, "3 Correct");

            app.Tap("View Answers");
            Assert.IsType<QuizResultsSummary>(app.Page);
            Shows(app, "Question 1");
            Shows(app, "Question 4");
            // Each answered question gets one visible result image in the summary: one cross for
            // the single wrong answer and three checks.
            var rows = app.Page.Descendants().OfType<Image>().Where(Visible).Select(i => (i.Source as FileImageSource)?.File).ToList();
            Assert.Equal(1, rows.Count(f => f == "cross_red"));
            Assert.Equal(3, rows.Count(f => f == "check_green"));

            // The wrong one: its popup shows the question, the right answer green, the chosen one
            // crossed, and the explanation.
            app.Tap("Question 1");
            Assert.IsType<PopupQuizAnswer>(app.Page);
            // Question 1 is the one answered wrong, because the first flag in the loop was false.
            var q = asked[0];
            Shows(app, q.QuestionText);
            app.Tap("Explanation");
            // The test library writes each explanation as "Because" plus the question's full
            // number, so the shown text proves the right explanation was loaded.
            Shows(app, $"Because {q.FullNumber}.");
            var right = int.Parse(q.CorrectAnswer);
            // The same wrap rule as Answer gives the option that was actually chosen.
            var chosen = right % 4 + 1;
            var answers = new[] { q.Answer1, q.Answer2, q.Answer3, q.Answer4 };
            var rightLabel = app.Find<Label>($"{(char)('a' + right - 1)}) {answers[right - 1]}");
            Assert.Equal(Color.Green, rightLabel.TextColor);
            Assert.True(ShowsImage(app, "cross_red"));
            // The chosen row is the label's parent, and the cross must sit inside that row, not
            // just anywhere in the popup.
            var chosenRow = (View)app.Find<Label>($"{(char)('a' + chosen - 1)}) {answers[chosen - 1]}").Parent;
            Assert.Contains(chosenRow.Descendants().OfType<Image>(), i => (i.Source as FileImageSource)?.File == "cross_red");

            // J20 Try: cancelled or blank feedback sends nothing.
            var store = AppHarness.Backend.Store;
            // Counts feedback for this question only, under a lock on the shared store object
            // while reading it.
            int Sent() { lock (store) return store.QuestionFeedbacks.Count(f => f.QuestionText == q.QuestionText); }
            // A null reply stands for a cancelled prompt and "   " for a blank one; each is queued
            // before the tap that opens the prompt.
            app.Answer((string)null);
            app.Tap("📢  Give feedback");
            app.Answer("   ");
            app.Tap("📢  Give feedback");
            Assert.Equal(0, Sent());

            // A real reply is sent once, carrying the exam, question number, right and chosen
            // answer numbers and the signed-in user's email.
            app.Answer("Answer C looks right too");
            app.Tap("📢  Give feedback");
            Assert.Equal(1, Sent());
            var sent = store.QuestionFeedbacks.Last(f => f.QuestionText == q.QuestionText);
            Assert.Equal("Answer C looks right too", sent.Feedback);
            Assert.Equal(q.FullNumber, sent.FullNumber);
            Assert.Equal("AZ-900", sent.ExamName);
            Assert.Equal($"{right}", sent.CorrectAnswer);
            Assert.Equal($"{chosen}", sent.UserAnswer);
            Assert.Equal(StorageUsers.Me.email, sent.UserEmail);
            Assert.Contains(app.Dialogs, d => d.Title == "Thank you");

            // OK closes the thank-you dialog and returns to the summary; Done then leaves for the
            // exams list.
            app.Tap("OK");
            Assert.IsType<QuizResultsSummary>(app.Page);
            app.Tap("Done");
            Assert.IsType<ExamsRootPage>(app.Page);
        });

        // ---- J21, J22, J23: docs, videos, labs --------------------------------------------------

        [Fact]
        public void J21_docs_open_in_the_web_page_and_a_free_user_marks_three_read() => TestLibrary.Run(app =>
        {
            // This test goes through the Learning Content tab, where categories open their docs
            // instead of a quiz.
            TestLibrary.OpenMainTabs(app);
            TapTab(app, "Learning Content");
            app.Tap("Category 1.1");
            Assert.IsType<DocsPage>(app.Page);
            Shows(app, "Doc 1.1.1");

            app.Tap("Topic 1.1.2");
            // A topic's URL follows its number with dashes, so topic 1.1.2 opens
            // docs.example/1-1-2.
            Assert.Equal("https://docs.example/1-1-2", WebPageUrl(app));
            TapImage(app, "close");
            Assert.IsType<DocsPage>(app.Page);

            // Every read tick on the docs page uses a "quiz_start_" image, four of them for this
            // category's topics.
            var ticks = app.Page.Descendants().OfType<Image>().Where(i => i.Source is FileImageSource f && f.File.StartsWith("quiz_start_")).ToList();
            Assert.Equal(4, ticks.Count);
            foreach (var tick in ticks.Take(3))
                app.Tap(tick);
            Assert.Equal(3, ticks.Take(3).Count(t => ((FileImageSource)t.Source).File == "quiz_start_checked"));
            var read = LocalProgressItems.Where(p => p.type == DbProgressTypeArticle).ToList();
            // Progress rows use the topic id, which the test library builds from the topic number:
            // 1.1.1 becomes 111.
            Assert.Equal(new[] { 111, 112, 113 }, read.Select(p => p.content_id).OrderBy(i => i));
            Assert.All(read, p => Assert.Equal("AZ-900", p.exam));
            // Marking also flags the in-memory topic as read, not only the stored progress row.
            Assert.True(LearnStorage.Topics.Single(t => t.Id == 112).IsRead);

            // Try: the fourth is over the free limit, the buy popup comes and nothing is stored.
            app.Tap(ticks[3]);
            Assert.IsType<BuyExamPopup>(app.Page);
            Assert.Equal(3, LocalProgressItems.Count(p => p.type == DbProgressTypeArticle));
            // The rejected tick keeps its unchecked image, so nothing changed on screen either.
            Assert.Equal("quiz_start_unchecked", ((FileImageSource)ticks[3].Source).File);
        });

        [Fact]
        public void J22_J23_videos_and_labs_open_in_the_web_page_and_a_free_user_marks_two() => TestLibrary.Run(app =>
        {
            TestLibrary.OpenMainTabs(app);
            TapTab(app, "Learning Content");

            // The Videos and Practice lists are tabs inside the learning root page, so closing a
            // web page returns to LearnRootPage.
            app.Tap("Videos");
            Shows(app, "Video 1");
            // The video description is followed on a new line by a duration line whose value is
            // not checked.
            Shows(app, $"About video 1{Environment.NewLine}Duration: ");
            app.Tap("Video 2");
            // The video URL gets fixed player query parameters appended (autoplay on, controls and
            // fullscreen off, and so on).
            Assert.Equal("https://videos.example/watch?v=v2&autoplay=1&controls=0&fs=0&modestbranding=0&rel=0", WebPageUrl(app));
            TapImage(app, "close");
            Assert.IsType<LearnRootPage>(app.Page);
            // Videos and labs share the same free limit of two marked items, checked by the helper
            // below.
            MarkTwoThenHitTheLimit(app, DbProgressTypeVideo, v => LearnStorage.Videos.Single(x => x.Id == v).IsWatched);

            app.Tap("Practice");
            Shows(app, "Lab 1");
            app.Tap("Lab 3");
            Assert.Equal("https://labs.example/3", WebPageUrl(app));
            TapImage(app, "close");
            MarkTwoThenHitTheLimit(app, DbProgressTypePracticeLab, l => LearnStorage.PracticeLabs.Single(x => x.Id == l).IsDone);
        });

        /// <summary>
        /// Marks items 1 and 2 of the visible list, expects the third to be refused with the buy
        /// popup, and closes it; isMarked checks the in-memory flag for a content id, and ids are
        /// assumed to be 1, 2 and 3.
        /// </summary>
        static void MarkTwoThenHitTheLimit(AppHarness app, int type, Func<int, bool> isMarked)
        {
            var ticks = app.Page.Descendants().OfType<Image>()
                .Where(i => Visible(i) && i.Source is FileImageSource f && f.File.StartsWith("quiz_start_")).ToList();
            // Only visible ticks count here because the videos and labs lists may both be in the
            // tree with one hidden.
            Assert.Equal(3, ticks.Count);
            app.Tap(ticks[0]);
            app.Tap(ticks[1]);
            Assert.Equal(new[] { 1, 2 }, LocalProgressItems.Where(p => p.type == type).Select(p => p.content_id).OrderBy(i => i));
            Assert.True(isMarked(1) && isMarked(2));
            Assert.Equal("quiz_start_checked", ((FileImageSource)ticks[1].Source).File);

            app.Tap(ticks[2]);
            // The third mark is over the free limit: the stored count stays at 2 and item 3 stays
            // unmarked.
            Assert.IsType<BuyExamPopup>(app.Page);
            Assert.Equal(2, LocalProgressItems.Count(p => p.type == type));
            Assert.False(isMarked(3));
            CloseBuyPopup(app);
            Assert.IsType<LearnRootPage>(app.Page);
        }

        // ---- J24, J25: the practice exam ----------------------------------------------------------

        /// <summary>Answers the exam on screen from its current question to the end, correctly while
        /// `correct` says so; returns each question's section label.</summary>
        static System.Collections.Generic.List<string> AnswerExam(AppHarness app, Func<int, bool> correct, int? stopAfter = null)
        {
            var sections = new System.Collections.Generic.List<string>();
            // n counts questions answered in this call, starting at 1, so correct(n) sees
            // positions relative to where the call began; the loop ends when the page changes or
            // stopAfter questions are done.
            for (var n = 1; app.Page is ExamQuestionsPage && (stopAfter == null || n <= stopAfter); n++)
            {
                // Each question shows a label naming its section, and the test library has exactly
                // these two sections.
                sections.Add(app.Page.Descendants().OfType<Label>().Select(l => l.Text).First(t => t == "1 Section 1" || t == "2 Section 2"));
                Answer(app, correct(n));
                // The Check button only shows in practice mode, where the answer must be checked
                // before Next.
                if (app.Page.Descendants().OfType<Button>().Any(b => b.Text == "Check" && b.IsVisible))
                    app.Tap("Check");
                Next(app);
            }
            return sections;
        }

        /// <summary>
        /// Easy is the default difficulty and is not tapped; the check-at-once switch is tapped
        /// only when the screen's "Practice Mode" state differs from the one asked for.
        /// </summary>
        static void StartExam(AppHarness app, string difficulty, bool practiceMode = false)
        {
            TapTab(app, "Knowledge Check");
            app.Tap("Exams");
            app.Tap("Start New Exam");
            Assert.IsType<StartExamPage>(app.Page);
            if (difficulty != "Easy")
                app.Tap(difficulty);
            if (practiceMode != app.Screen.Contains("Practice Mode"))
                app.Tap("Check correct answer at once");
            app.Tap("Start Exam");
            Assert.IsType<ExamQuestionsPage>(app.Page);
        }

        [Fact]
        public void J24_practice_exam_follows_the_section_weights_and_the_timer_and_passes_at_seventy_percent() => TestLibrary.Run(app =>
        {
            TestLibrary.OpenMainTabs(app);
            // Premium is bought first so the full 20-question exam runs with no demo limit.
            BuyPremium(app);

            TapTab(app, "Knowledge Check");
            app.Tap("Exams");
            Shows(app, "No exams taken yet");
            app.Tap("Start New Exam");
            Assert.IsType<StartExamPage>(app.Page);
            // The start page shows the two sections' weights for the test library's exam.
            Shows(app, "35-40%");
            Shows(app, "60-65%");
            app.Tap("Medium");
            // Each difficulty shows its question count: Medium 30, Real 40 to 60, Easy 20.
            Shows(app, "Label: 30");
            app.Tap("Real");
            Shows(app, "Label: 40-60");
            app.Tap("Easy");
            Shows(app, "Label: 20");
            app.Tap("Check correct answer at once");
            Shows(app, "85 min");
            app.Tap("Start Exam");

            // The attempt is stored as it starts, the timer counts down.
            Assert.IsType<ExamQuestionsPage>(app.Page);
            // The attempt row is written as soon as the exam starts, still marked incomplete.
            var attempt = Assert.Single(LocalExamAttempts);
            Assert.False(attempt.is_complete);
            Assert.Equal("AZ-900", attempt.name);
            Shows(app, "1 / 20");
            Shows(app, "85:00");
            // Simulated time drives the countdown: three seconds from 85:00 shows 84:57.
            app.Advance(TimeSpan.FromSeconds(3));
            Shows(app, "84:57");

            // Try: Next with no answer asks for one.
            Next(app);
            // During the exam an unanswered Next shows a dialog rather than silently staying, as
            // it did in quizzes.
            Assert.Contains(app.Dialogs, d => d.Message == "Please choose an answer");
            Shows(app, "1 / 20");

            // 14 of 20 is 700 of 1000: passed. Answers are saved as they are given.
            var sections = AnswerExam(app, n => n <= 14, stopAfter: 5);
            Shows(app, "6 / 20");
            Assert.Equal(5, LocalTrackedAnswers.Count());
            // After five answers the saved exam state points at question 6 and holds the five
            // answers, so answers are persisted as given.
            var saved = QuestionsBankState(LocalExamAttempts.Single().id);
            Assert.Equal(6, saved.CurrentQuestionNumber);
            Assert.Equal(5, saved.ExamSections.SelectMany(s => s.Questions).Count(q => q.UserAnswer != null));
            // The second call counts from 1 again, so n + 5 gives the exam position: positions 6
            // to 14 right, 15 to 20 wrong.
            sections.AddRange(AnswerExam(app, n => n + 5 <= 14));

            // Questions per section follow the weights: 35-40% and 60-65% of 20.
            Assert.Equal(20, sections.Count);
            // Sorted order equal to shown order means all of section 1's questions come before
            // section 2's.
            Assert.Equal(sections.OrderBy(s => s), sections);
            // 35-40% of 20 is 7 to 8 questions and 60-65% is 12 to 13.
            Assert.InRange(sections.Count(s => s == "1 Section 1"), 7, 8);
            Assert.InRange(sections.Count(s => s == "2 Section 2"), 12, 13);

            Assert.IsType<ExamResultsPage>(app.Page);
            Shows(app, "Passed");
            Shows(app, "700 of 1000 (passing score 700)");
            // No certificate offer for this Easy exam, though it passed.
            ShowsNot(app, "Get Certificate");
            attempt = Assert.Single(LocalExamAttempts);
            Assert.True(attempt.is_complete && attempt.is_passed);
            Assert.Equal(14, attempt.correct_answers);
            Assert.Equal(20, attempt.total_questions);
            Assert.Equal(20, LocalTrackedAnswers.Count());

            // Section results add up; a section opens with its questions and their answers.
            var s1 = sections.Count(s => s == "1 Section 1");
            // Section 1 comes first and the first 14 are right, so all of its questions are right:
            // with s1 = 8 it shows 8 of 8, and section 2 6 of 12.
            var correctIn1 = Math.Min(s1, 14);
            Shows(app, $"{correctIn1} of {s1} correct answers");
            Shows(app, $"{14 - correctIn1} of {20 - s1} correct answers");
            app.Tap("2 Section 2");
            Assert.IsType<SectionResultsPage>(app.Page);
            Shows(app, $"Correct Answers - {14 - correctIn1}/{20 - s1}");
            // Question 20 is the last of section 2 and was answered wrong, so its popup shows the
            // cross.
            app.Tap($"Question {20}");
            Assert.IsType<PopupQuizAnswer>(app.Page);
            Assert.True(ShowsImage(app, "cross_red"));
            app.Tap("OK");
            app.Tap("Done");
            Assert.IsType<ExamResultsPage>(app.Page);
            app.Tap("Done");
            Assert.IsType<ExamsRootPage>(app.Page);

            // 13 of 20 is 650: not passed.
            StartExam(app, "Easy");
            // 13 right gives 650 of 1000, below 700.
            AnswerExam(app, n => n <= 13);
            Shows(app, "Not Passed");
            Shows(app, "650 of 1000");
            Assert.Equal(new[] { true, false }, LocalExamAttempts.OrderBy(a => a.id).Select(a => a.is_passed));

            app.Tap("Done");
            TapTab(app, "My Progress");
            // One passed and one failed attempt, none left open.
            Shows(app, "1 passed, 0 in progress, 1 failed");

            // Timer expiry: the debug menu's "Test time expiration in exam" gives the next exam 30 s.
            TapTab(app, "Knowledge Check");
            app.Tap("Profile");
            // "123" is queued for the prompt that the double tap on the profile page raises before
            // the logs page opens.
            app.Answer("123");
            app.Tap(app.Page.Descendants().OfType<View>().First(v => v.GestureRecognizers.OfType<TapGestureRecognizer>().Any(t => t.NumberOfTapsRequired == 2)));
            Assert.IsType<LogsPage>(app.Page);
            // The debug option is entered as a queued reply, then the last visible button applies
            // it and the first visible image button leaves the logs page.
            app.Answer("Test time expiration in exam");
            app.Tap(app.Page.Descendants().OfType<Button>().Last(b => b.IsVisible));
            app.Tap(app.Page.Descendants().OfType<ImageButton>().First(b => b.IsVisible));
            StartExam(app, "Easy");
            Shows(app, "00:30");
            Answer(app, true);
            Next(app);
            // Thirty-one seconds runs past the 30-second limit; the clock stops at 00:00 and a
            // time-over dialog shows.
            app.Advance(TimeSpan.FromSeconds(31));
            Assert.Contains(app.Dialogs, d => d.Message?.StartsWith("Exam time is over") == true);
            Shows(app, "00:00");

            // With the time over, Next needs no answer and finishes the exam.
            Next(app);
            Assert.IsType<ExamResultsPage>(app.Page);
            Shows(app, "Not Passed");
            var last = LocalExamAttempts.OrderBy(a => a.id).Last();
            Assert.True(last.is_complete);
            // The timed-out attempt is completed with only the one answer given before expiry.
            Assert.Equal(1, last.questions_answered);
        });

        /// <summary>
        /// Reads the attempt's exam_state JSON back into the model the app saved; Single throws
        /// unless exactly one attempt has this id.
        /// </summary>
        static ExamModel QuestionsBankState(int attemptId) =>
            Newtonsoft.Json.JsonConvert.DeserializeObject<ExamModel>(LocalExamAttempts.Single(a => a.id == attemptId).exam_state);

        [Fact]
        public void J24_J25_a_free_user_gets_a_demo_exam_of_fifteen_questions_then_the_buy_popup() => TestLibrary.Run(app =>
        {
            TestLibrary.OpenMainTabs(app);
            StartExam(app, "Easy", practiceMode: true);
            // A free user is told at the start that the demo has 15 questions.
            Assert.Contains(app.Dialogs, d => d.Message.StartsWith("On a Free plan you have access to demo exam simulator with 15 questions"));

            // In practice mode each answer is checked at once.
            Answer(app, false);
            app.Tap("Check");
            // After Check in practice mode the explanation prompt appears at once.
            Shows(app, "Tap for explanation");
            Next(app);
            // One answer above plus 14 here makes 15; Next on the 15th is refused, so the page
            // stays at 15 / 20 with the limit dialog.
            AnswerExam(app, n => true, stopAfter: 14);
            Shows(app, "15 / 20");
            Assert.Contains(app.Dialogs, d => d.Message.StartsWith("You have reached maximum number of free questions in demo exam"));

            // Leaving pauses it; the second exam and the paused one call for the buy popup.
            app.Answer("Pause exam");
            TapImage(app, "close_white");
            Assert.IsType<ExamsRootPage>(app.Page);
            Shows(app, "Exam attempt #1");
            Assert.False(Assert.Single(LocalExamAttempts).is_complete);
            app.Tap("Start New Exam");
            // A second exam is refused for a free user; the popup is closed to go on.
            CloseBuyPopup(app);
            app.Tap("Exam attempt #1");
            // Resuming the paused demo is also refused, and no new attempt was created by either
            // tap.
            Assert.IsType<BuyExamPopup>(app.Page);
            Assert.Single(LocalExamAttempts);
        });

        [Fact]
        public void J25_a_paused_attempt_resumes_where_it_stopped_and_a_finished_one_opens_its_results() => TestLibrary.Run(app =>
        {
            TestLibrary.OpenMainTabs(app);
            BuyPremium(app);
            // An attempt on another exam is numbered apart.
            _DB.Insert(new DbExamAttempt { name = "AZ-104", attempt_number = 1, is_complete = true });
            StartExam(app, "Easy");
            var first = QuestionOnScreen(app);
            AnswerExam(app, n => true, stopAfter: 3);
            // Five seconds pass at question 4, so the clock reads 84:55.
            app.Advance(TimeSpan.FromSeconds(5));
            var fourth = QuestionOnScreen(app);

            // Cancel stays, Pause keeps the attempt with its time.
            app.Answer("Cancel");
            TapImage(app, "close_white");
            Assert.IsType<ExamQuestionsPage>(app.Page);
            app.Answer("Pause exam");
            TapImage(app, "close_white");
            Assert.IsType<ExamsRootPage>(app.Page);
            Shows(app, "Exam attempt #1");
            Assert.Contains("0 passed, 1 in progress", ProgressTexts(app));
            // Ten seconds while paused must not count against the exam clock.
            app.Advance(TimeSpan.FromSeconds(10));

            app.Tap("Exam attempt #1");
            Assert.IsType<ExamQuestionsPage>(app.Page);
            Shows(app, "4 / 20");
            Assert.Equal(fourth.QuestionText, QuestionOnScreen(app).QuestionText);
            // Resumed at 84:55: only the five seconds spent in the exam were used, not the ten
            // while paused.
            Shows(app, "84:55");
            app.Advance(TimeSpan.FromSeconds(2));
            Shows(app, "84:53");
            // A quick pause and resume leaves one timer running.
            app.Answer("Pause exam");
            TapImage(app, "close_white");
            app.Tap("Exam attempt #1");
            app.Advance(TimeSpan.FromSeconds(2));
            // Two seconds after the quick pause and resume take 84:53 to 84:51; two running timers
            // would have shown 84:49.
            Shows(app, "84:51");
            TapImage(app, "prev_question");
            TapImage(app, "prev_question");
            TapImage(app, "prev_question");
            Assert.Equal(first.QuestionText, QuestionOnScreen(app).QuestionText);
            // Going back three questions reaches question 1, whose saved answer is marked with a
            // check circle.
            Assert.True(ShowsImage(app, "circle_check"));
            Next(app);
            Next(app);
            Next(app);
            // Three Next taps return to question 4 without asking for answers, since those are
            // kept.
            Shows(app, "4 / 20");
            AnswerExam(app, n => true);
            Shows(app, "1000 of 1000");
            app.Tap("Done");

            // The finished attempt opens its results, and its sections.
            Shows(app, "Exam attempt #1");
            app.Tap("Exam attempt #1");
            Assert.IsType<ExamResultsPage>(app.Page);
            Shows(app, "1000 of 1000");
            app.Tap("1 Section 1");
            Assert.IsType<SectionResultsPage>(app.Page);
            Shows(app, "(100%)");
            app.Tap("Done");
            app.Tap("Done");

            // The next attempt is this exam's second; a discarded attempt is gone.
            TapTab(app, "Knowledge Check");
            app.Tap("Start New Exam");
            // The start page offers this exam's second attempt, ignoring the AZ-104 one.
            Shows(app, "Attempt #2");
            app.Tap("Start Exam");
            // The queued "Discard exam" reply to the close prompt deletes the new attempt.
            app.Answer("Discard exam");
            TapImage(app, "close_white");
            // Only the finished AZ-900 attempt remains after the discard.
            Assert.Single(LocalExamAttempts, a => a.name == "AZ-900");
            ShowsNot(app, "Exam attempt #2");
        });

        /// <summary>
        /// Reads the whole My Progress screen text and switches back to Knowledge Check, so the
        /// caller stays on the exams tab.
        /// </summary>
        static string ProgressTexts(AppHarness app)
        {
            TapTab(app, "My Progress");
            var texts = app.Screen;
            TapTab(app, "Knowledge Check");
            return texts;
        }

        // ---- J26: certificate -----------------------------------------------------------------

        [Fact]
        public void J26_a_passed_real_exam_gets_the_certificate_from_the_backend_shared_by_premium_users_only() => TestLibrary.Run(app =>
        {
            TestLibrary.OpenMainTabs(app);

            // A free user: the certificate without a pass, marked not passed, share locked.
            app.Tap("Exams");
            app.Tap("Certificate");
            Assert.IsType<CertificatePage>(app.Page);
            // The view model holds the certificate image path; a file exists there even before any
            // exam is passed.
            var path = CertificatePage.ViewModel.CertificateFilePath;
            Assert.True(File.Exists(path));
            Shows(app, "EXAM NOT PASSED YET");
            app.Tap("Share");
            Assert.Contains(app.Dialogs, d => d.Message == "Pass the exam to save & share the certificate");
            app.Tap("How to get the certificate?");
            // A free user gets no "Pass Now" button in the how-to view, only "Upgrade Now".
            ShowsNot(app, "[Pass Now]");
            app.Tap("Upgrade Now");
            Assert.IsType<BuyExamPopup>(app.Page);
            ((InAppBillingImplementation)CrossInAppBilling.Current).WillSell = true;
            app.Tap("Buy");

            // Premium: pass a Real exam from the page, then the dated certificate is shared.
            Assert.IsType<CertificatePage>(app.Page);
            // After the purchase the first visible image button leaves the certificate page, which
            // is then opened again as a premium user.
            app.Tap(app.Page.Descendants().OfType<ImageButton>().First(b => b.IsVisible));
            app.Tap("Certificate");
            ShowsNot(app, "[Upgrade Now]");
            app.Tap("Pass Now");
            Assert.IsType<StartExamPage>(app.Page);
            // Pass Now opens the start page with its preset shown as "Label: Yes".
            Shows(app, "Label: Yes");
            app.Tap("Check correct answer at once");
            app.Tap("Start Exam");
            AnswerExam(app, n => true);

            Assert.IsType<ExamResultsPage>(app.Page);
            Shows(app, "Passed");
            app.Tap("Get Certificate");
            Assert.IsType<CertificatePage>(app.Page);
            ShowsNot(app, "EXAM NOT PASSED YET");
            var api = new MilaDor.APIClient.Api();
            api.Init(AppHarness.Backend.ApiUrl);
            api.Token = StorageUsers.Me.token;
            // The same backend call, made directly with the user's token and today's date in
            // yyyy-MM-dd form, gives the Base64 the page's file must hold.
            var expected = api.Certificate(StorageUsers.Me.email, StorageUsers.Me.full_name, "AZ-900", DateTime.Now.ToString("yyyy-MM-dd"));
            Assert.Equal(expected, Convert.ToBase64String(File.ReadAllBytes(path)));
            Assert.Equal(path, ((FileImageSource)CertificatePage.ViewModel.CertificateImageSource).File);
            var printed = new StringWriter();
            var stdout = Console.Out;
            // Sharing is observed through what it prints to the console; stdout is restored in
            // finally so a failing tap does not leave it redirected for later tests.
            Console.SetOut(printed);
            try { app.Tap("Share"); }
            finally { Console.SetOut(stdout); }
            Assert.Contains($"share file {path}", printed.ToString());

            // Offline (the banner on top) nothing is fetched, and the page is not left busy with
            // Share hidden.
            Connectivity.NetworkAccess = NetworkAccess.None;
            app.Pump();
            Assert.IsType<OfflinePopup>(app.Page);
            app.Tap(Shell.Current.CurrentPage.Descendants().OfType<ImageButton>().First(b => b.IsVisible));
            app.Tap(Shell.Current.CurrentPage.Descendants().OfType<Button>().First(b => b.Text == "Certificate"));
            Assert.IsType<CertificatePage>(Shell.Current.CurrentPage);
            // The certificate page reopened offline still lists its Share button.
            Assert.Contains("[Share", Phone.Describe(Shell.Current.CurrentPage));
        });

        // ---- J27: progress ----------------------------------------------------------------------

        [Fact]
        public void J27_progress_counts_quizzes_per_section_videos_labs_and_exams() => TestLibrary.Run(app =>
        {
            TestLibrary.OpenMainTabs(app);
            // Category 2.2 gives a five-question quiz, passed here with all answers right.
            app.Tap("Category 2.2");
            app.Tap("Start");
            for (var i = 0; i < 5; i++)
            {
                Answer(app, true);
                Next(app);
            }
            app.Tap("Back to main page");

            TapTab(app, "Learning Content");
            app.Tap("Videos");
            // One video and two labs are marked, each by tapping the first visible unchecked tick.
            app.Tap(app.Page.Descendants().OfType<Image>().First(i => Visible(i) && i.Source is FileImageSource f && f.File == "quiz_start_unchecked"));
            app.Tap("Practice");
            app.Tap(app.Page.Descendants().OfType<Image>().First(i => Visible(i) && i.Source is FileImageSource f && f.File == "quiz_start_unchecked"));
            app.Tap(app.Page.Descendants().OfType<Image>().First(i => Visible(i) && i.Source is FileImageSource f && f.File == "quiz_start_unchecked"));

            StartExam(app, "Easy");
            // One answer, then pause, leaves one exam in progress.
            AnswerExam(app, n => true, stopAfter: 1);
            app.Answer("Pause exam");
            TapImage(app, "close_white");

            TapTab(app, "My Progress");
            Assert.IsType<ProgressRootPage>(app.Page);
            Shows(app, "Quizzes passed");
            // One quiz passed of four categories, one video of three, two labs of three.
            Shows(app, "Label: 1 of 4");
            Shows(app, "Label: 1 of 3");
            Shows(app, "Label: 2 of 3");
            Shows(app, "0 passed, 1 in progress, 0 failed");
            // The overall view does not show the per-section rows.
            ShowsNot(app, "2 Section 2");

            app.Tap("Per Section");
            Shows(app, "1 Section 1");
            // The passed quiz belongs to section 2, so section 1 shows none of its two passed.
            Shows(app, "0 of 2 quizzes passed");
            Shows(app, "2 Section 2");
            Shows(app, "1 of 2 quizzes passed");
            ShowsNot(app, "Videos watched");
            app.Tap("Overall");
            Shows(app, "Videos watched");

            // Labs are counted in a library without videos too.
            TestLibrary.Put(TestLibrary.Build(videos: 0, labs: 4));
            TapTab(app, "Knowledge Check");
            TapTab(app, "My Progress");
            Shows(app, "Practice labs done");
            Shows(app, "Label: 2 of 4");

            // A library without sections shows no quiz progress.
            TestLibrary.Put(new LibraryExamContainer());
            TapTab(app, "Knowledge Check");
            TapTab(app, "My Progress");
            Shows(app, "Label: 0 of 0");
            Assert.Equal(0, app.Page.Descendants().OfType<ProgressBar>().First().Progress);
        });
    }
}
