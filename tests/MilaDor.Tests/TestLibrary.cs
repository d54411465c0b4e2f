// The exam library is hidden (DESIGN.md, Hidden content): LearnStorage.Load cannot decrypt it here.
// This helper builds a small LibraryExamContainer and puts it into LearnStorage the way Load does
// after decrypting (its private setters and post-steps reached by reflection, test code only), then
// takes the app to the main tabs the way a person does: a logged-in user starts on Choose exam,
// picks AZ-900 and taps Next.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Android;
using LearnAzureBackend.Requests;
using MilaDor.APIClient;
using MilaDor.DAL;
using MilaDor.Models;
using MilaDor.Views;
using Xunit;

namespace MilaDor.Tests
{
    public static class TestLibrary
    {
        public const string Exam = "AZ-900";

        /// <summary>A user registered on the backend and stored as logged in (first life), then the
        /// job's life on the same data folder, which starts on Choose exam.</summary>
        public static void Run(Action<AppHarness> life) => AppHarness.Run(life, AppHarness.WithLoggedInUser());

        /// <summary>Choose exam → AZ-900 → Next: the load fails as the library is hidden ("Unable to load
        /// exam."); the library is then put in place and the loader passed again to the main tabs.</summary>
        public static void OpenMainTabs(AppHarness app, LibraryExamContainer library = null)
        {
            Assert.IsType<ChooseExamPage>(app.Page);
            app.Tap(Exam);
            app.Tap("Next →");
            Assert.Contains(app.Dialogs, d => d.Message?.Contains("Unable to load exam.") == true);
            Assert.IsType<ExamsRootPage>(app.Page);

            Put(library ?? Build());
            AppShell.Goto<LoadLibraryPage>();
            app.Pump();
            Assert.IsType<ExamsRootPage>(app.Page);
        }

        /// <summary>What Load does once the text is decrypted.</summary>
        public static void Put(LibraryExamContainer library)
        {
            var storage = typeof(LearnStorage);
            void Set(string name, object value) => storage.GetProperty(name).SetValue(null, value);
            void Call(string name) => storage.GetMethod(name, BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public).Invoke(null, null);

            LearnStorage.LibraryExamContainer = library;
            Set(nameof(LearnStorage.Sections), library.Sections);
            Set(nameof(LearnStorage.Categories), library.Sections.SelectMany(s => s.Categories).ToList());
            Set(nameof(LearnStorage.Topics), LearnStorage.Categories.SelectMany(c => c.Topics).ToList());
            Set(nameof(LearnStorage.Questions), LearnStorage.Topics.SelectMany(t => t.Questions).ToList());
            Set(nameof(LearnStorage.Videos), library.Videos);
            Set(nameof(LearnStorage.PracticeLabs), library.Labs);
            Call("LoadTestsPassed");
            Call("LockTestsForFreeUser");
            Call("LoadProgress");
            Call("UpdateVideosDescription");
            LearnStorage.IsLoaded = true;
        }

        /// <summary>Two sections (weights 35-40% and 60-65%), each with categories n.1 (4 topics) and n.2 (3
        /// topics); each topic has six questions, the sixth an exam question; the correct answer of the
        /// question with id q is ((q - 1) % 4) + 1. Three videos and three labs unless fewer are asked.</summary>
        public static LibraryExamContainer Build(int videos = 3, int labs = 3)
        {
            var id = 0;
            Section NewSection(int n, int from, int to) => new Section
            {
                Id = n, FullNumber = $"{n}", Title = $"Section {n}", PercentageFrom = from, PercentageTo = to,
                Categories = new[] { 4, 3 }.Select((topics, c) => new Category
                {
                    Id = n * 10 + c + 1, FullNumber = $"{n}.{c + 1}", Title = $"Category {n}.{c + 1}", CoverImage = "cover",
                    Topics = Enumerable.Range(1, topics).Select(t => new Topic
                    {
                        Id = n * 100 + (c + 1) * 10 + t, FullNumber = $"{n}.{c + 1}.{t}", Title = $"Topic {n}.{c + 1}.{t}",
                        URL = $"https://docs.example/{n}-{c + 1}-{t}", DocumentationTitle = $"Doc {n}.{c + 1}.{t}",
                        Questions = Enumerable.Range(1, 6).Select(q => NewQuestion(++id, $"{n}.{c + 1}.{t}.{q}", q == 6)).ToList(),
                    }).ToList(),
                }).ToList(),
            };
            Question NewQuestion(int qid, string number, bool exam) => new Question
            {
                Id = qid, FullNumber = number, Title = $"Question {number}", QuestionText = $"Question {number}?",
                Answer1 = $"A {number}", Answer2 = $"B {number}", Answer3 = $"C {number}", Answer4 = $"D {number}",
                CorrectAnswer = $"{(qid - 1) % 4 + 1}", Explanation = $"Because {number}.", IsExamQuestion = exam,
            };
            return new LibraryExamContainer
            {
                Version = "2024-01-15",
                Sections = new List<Section> { NewSection(1, 35, 40), NewSection(2, 60, 65) },
                Videos = Enumerable.Range(1, videos).Select(v => new Video
                {
                    Id = v, FullNumber = $"{v}", Title = $"Video {v}", URL = $"https://videos.example/watch?v=v{v}",
                    Author = "Author", Description = $"About video {v}", Duration = "12",
                }).ToList(),
                Labs = Enumerable.Range(1, labs).Select(l => new PracticeLab
                {
                    Id = l, FullNumber = $"{l}", Title = $"Lab {l}", URL = $"https://labs.example/{l}",
                    Source = "Labs", Description = $"Lab {l} steps",
                }).ToList(),
            };
        }

        /// <summary>The correct answer's text, read from the library.</summary>
        public static string CorrectText(Question q) => q.CorrectAnswer switch { "1" => q.Answer1, "2" => q.Answer2, "3" => q.Answer3, _ => q.Answer4 };
    }
}
