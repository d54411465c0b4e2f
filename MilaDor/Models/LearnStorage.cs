/*
 * Loads a study library for the active exam and keeps it in static lists that the rest of the app
 * reads. Load picks the newer of the embedded library and the copy saved in app data, then
 * downloads a newer one when the server reports it. It then flattens sections into categories,
 * topics and questions, and marks items using saved progress and passed-test records. Later
 * helpers rely on that loaded state: they resolve parent links between items, toggle progress
 * records and build quizzes from a category's topics. Load must run before any of them, because
 * they read the lists it fills.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using MilaDor.DAL;
using static MilaDor.DAL.MainRepository;
using MilaDor.Services;
using Newtonsoft.Json;
using LearnAzureBackend.Responses;
using Xamarin.Essentials;

// ReSharper disable ParameterHidesMember

namespace MilaDor.Models
{
    public class LearnStorage
    {
        #region Loaded objects

        /// <summary>
        /// Full library
        /// </summary>
        public static LibraryExamContainer LibraryExamContainer { get; set; } = new LibraryExamContainer();
        /// <summary>
        /// Flattened views filled by Load: Categories, Topics and Questions come from walking down
        /// Sections, while Videos and PracticeLabs are taken directly from the container.
        /// </summary>
        public static List<Section> Sections { get; private set; } = new List<Section>();
        public static List<Category> Categories { get; private set; } = new List<Category>();
        public static List<Topic> Topics { get; private set; } = new List<Topic>();
        public static List<Question> Questions { get; private set; } = new List<Question>();
        public static List<Video> Videos { get; private set; } = new List<Video>();
        public static List<PracticeLab> PracticeLabs { get; private set; } = new List<PracticeLab>();

        #endregion

        /// <summary>
        /// Server-side version list, filled by SetExamVersions; while it is empty,
        /// EnsureLibraryUpdated finds no server version and skips the download.
        /// </summary>
        private static List<ExamVersion> _examVersions = new List<ExamVersion>();
        /// <summary>
        /// Set to true at the end of a Load call that completes.
        /// </summary>
        public static bool IsLoaded { get; set; }

        internal static void SetExamVersions(List<ExamVersion> examVersions)
        {
            // A null argument becomes an empty list, so the version lookup never has to test for
            // null.
            _examVersions = examVersions ?? new List<ExamVersion>();
        }

        #region Loading library

        /// <summary>
        /// Reads the encrypted library bundled in the assembly for the active exam, which serves as
        /// the fallback whenever a stored or downloaded copy is missing or cannot be read.
        /// </summary>
        private static string GetEncryptedJsonFromResource()
        {
            var exam = StorageUsers.Me.active_exam;

            // The resource name is built from the active exam string, so each exam needs its own
            // embedded file.
            var resourceName = $"MilaDor.data.{StorageUsers.ActiveExamStr}.json";

            var assembly = Assembly.GetExecutingAssembly();
            using var stream = assembly.GetManifestResourceStream(resourceName);
            // A missing resource is an error here, because the calling code has no other source to
            // fall back on.
            if (stream == null) throw new FileNotFoundException("Cannot find embeded resource file " + resourceName, resourceName);
            using var reader = new StreamReader(stream);
            return reader.ReadToEnd();
        }

        private static string GetExamLibraryPath()
        {
            var dataNumber = StorageUsers.Me.active_exam;
            var dataNamePattern = App.IsAWS ? "AWS" : "AZ";
            // The file name is a prefix chosen by App.IsAWS plus the active exam number, so each
            // exam keeps its own cached file in the app data folder.
            return Path.Combine(FileSystem.AppDataDirectory, $"{dataNamePattern}{dataNumber}.lib");
        }

        private static LibraryExamContainer GetLibraryFromLocalStorage()
        {
            var libraryPath = GetExamLibraryPath();

            // The embedded copy is read and decrypted on every call, because it is either returned
            // directly or compared against the stored file.
            var resourceEncryptedJson = GetEncryptedJsonFromResource();
            var resourceLibrary = SafeDecryptLibrary(resourceEncryptedJson);

            // In debug builds the stored file is neither read nor written, so the bundled library
            // is the one in use.
            if (App.IsDebug)
            {
                return resourceLibrary;
            }
            if (!File.Exists(libraryPath))
            {
                // On first run the encrypted resource text is saved unchanged, so later runs can
                // read it with the same decrypt path.
                File.WriteAllText(libraryPath, resourceEncryptedJson);
                return resourceLibrary;
            }
            else
            {
                var fileJson = File.ReadAllText(libraryPath);
                var fileLibrary = SafeDecryptLibrary(fileJson);
                return GetLatestLibrary(fileLibrary, resourceLibrary);
            }
        }

        /// <summary>
        /// Keeps whichever copy has the later version date. For example, a resource dated after the
        /// file wins, while an equal date keeps the file. A null copy yields the other one.
        /// </summary>
        private static LibraryExamContainer GetLatestLibrary(LibraryExamContainer fileLibrary, LibraryExamContainer resourceLibrary)
        {
            try
            {
                if (fileLibrary == null) return resourceLibrary;
                if (resourceLibrary == null) return fileLibrary;
                return resourceLibrary.GetVersionDate() > fileLibrary.GetVersionDate()
                    ? resourceLibrary : fileLibrary;
            }
            catch (Exception)
            {
                // If reading a version date throws, the stored file is preferred over the bundled
                // resource.
                return fileLibrary ?? resourceLibrary;
            }
        }

        [HandleExceptions]
        private static void EnsureLibraryUpdated()
        {
            var examName = StorageUsers.ActiveExamStr;
            // Compares the loaded version with the one reported for this exam. The download
            // happens only when the server's date is strictly later.
            var currentVersion = DateTime.Parse(LibraryExamContainer.Version);
            var serverVersionStr = _examVersions.FirstOrDefault(ev => ev.ExamName == examName)?.Version;
            // A missing entry or an unparsable server version leaves the current library in place.
            if (serverVersionStr == null || !DateTime.TryParse(serverVersionStr, out var serverVersion))
            {
                return;
            }
            if (currentVersion >= serverVersion)
            {
                return;
            }
            var response = APIClient.Api.Instance.GetLibrary(examName, null);
            if (response == null) throw new InvalidOperationException("Can't obtain library from backend");
            // The downloaded content is written to disk before it is decrypted, so the next
            // GetLibraryFromLocalStorage call can compare it by date.
            File.WriteAllText(GetExamLibraryPath(), response.Content);
            LibraryExamContainer = SafeDecryptLibrary(response.Content);
        }

        /// <summary>
        /// Decrypts and deserializes the library. If either step throws, the error is logged and
        /// the embedded resource is decrypted in its place.
        /// </summary>
        private static LibraryExamContainer SafeDecryptLibrary(string encryptedJson)
        {
            try
            {
                return JsonConvert.DeserializeObject<LibraryExamContainer>(StringCipher.Decrypt(encryptedJson));
            }
            catch (Exception e)
            {
                Logger.Error(e, $"Unable to deserialize library for {StorageUsers.ActiveExamStr}");
                encryptedJson = GetEncryptedJsonFromResource();
                // This second attempt is not wrapped, so a bad embedded resource makes the
                // exception leave the method.
                return JsonConvert.DeserializeObject<LibraryExamContainer>(StringCipher.Decrypt(encryptedJson));
            }                        
        }

        public static void Load()
        {
            // The library is settled, including any download, before the lists are derived from
            // it; the flattening therefore always reflects the final container.
            LibraryExamContainer = GetLibraryFromLocalStorage();
            EnsureLibraryUpdated();
            Sections = LibraryExamContainer.Sections;
            Categories = Sections.SelectMany(s => s.Categories).ToList();
            Topics = Categories.SelectMany(s => s.Topics).ToList();
            Questions = Topics.SelectMany(s => s.Questions).ToList();
            Videos = LibraryExamContainer.Videos;
            PracticeLabs = LibraryExamContainer.Labs;
            // Passed tests are marked before locking, because LockTestsForFreeUser skips passed
            // categories and must not count them against the free limit.
            LoadTestsPassed();
            LockTestsForFreeUser();
            LoadProgress();
            UpdateVideosDescription();
            
            IsLoaded = true;
        }

        [HandleExceptions]
        private static void UpdateVideosDescription()
        {
            // Appends a readable duration to each video that has a description and a positive
            // whole-minute Duration. Videos with an empty, non-numeric or zero duration keep their
            // text as it was.
            foreach (var video in Videos)
            {
                if (!string.IsNullOrWhiteSpace(video.Description)
                    && !string.IsNullOrWhiteSpace(video.Duration)
                    && int.TryParse(video.Duration, out var mins)
                    && mins > 0)
                {
                    var readableMins = Utils.GetMinutesAsString(mins);
                    video.Description = $"{video.Description}{Environment.NewLine}Duration: {readableMins}";
                }
            }
        }
        #endregion Loading library

        #region Progress

        private static void LoadProgress()
        {
            // Only records for the active exam are applied; records whose content id no longer
            // exists in the library are ignored.
            var exam = StorageUsers.ActiveExamStr;
            var items = MainRepository.LocalProgressItems
                .Where(pi => pi.exam == exam).ToList();
            foreach (var item in items)
            {
                if (item.type == DbProgressTypeArticle)
                {
                    var topic = Topics.FirstOrDefault(pl => pl.Id == item.content_id);

                    if (topic != null)
                        topic.IsRead = true;
                }

                if (item.type == DbProgressTypeVideo)
                {
                    var video = Videos.FirstOrDefault(pl => pl.Id == item.content_id);

                    if (video != null)
                        video.IsWatched = true;
                }

                if (item.type == DbProgressTypePracticeLab)
                {
                    var lab = PracticeLabs.FirstOrDefault(pl => pl.Id == item.content_id);

                    if (lab != null)
                        lab.IsDone = true;
                }
            }
        }

        [HandleExceptionsAlert]
        internal static void UpdateProgress(ContentBase content)
        {
            // Content that is neither a Video nor a PracticeLab is recorded as an article.
            var type = DbProgressTypeArticle;
            if (content is Video)
                type = DbProgressTypeVideo;
            if (content is PracticeLab)
                type = DbProgressTypePracticeLab;
            var exam = StorageUsers.ActiveExamStr;
            // Acts as a toggle: if a record for this exam, type and id exists it is deleted, and
            // otherwise a new one is inserted.
            var progressItem = MainRepository.LocalProgressItems.FirstOrDefault(i => i.exam == exam && i.type == type && i.content_id == content.Id);

            if (progressItem == null)
            {
                progressItem = new DbProgress
                {
                    content_id = content.Id,
                    type = type,
                    exam = StorageUsers.ActiveExamStr,
                    full_number = content.FullNumber,
                    title = content.Title
                };

                MainRepository.InsertRetryAsync(progressItem);
            }
            else
            {
                MainRepository.DeleteRetryAsync(progressItem);
            }
        }

        #endregion Progress

        #region Tests

        [HandleExceptions]
        private static void LockTestsForFreeUser()
        {
            // Without premium access, only the first five categories not yet passed stay open. For
            // example, with eight categories of which two are passed, the passed two and the next
            // five open ones stay unlocked, and the last one is locked.
            if (PremiumAccess.HasPremiumAccess())
                return;

            var count = 0;

            foreach (var cat in Categories)
            {
                if (cat.IsTestPassed)
                    continue;

                if (count >= 5)
                    cat.IsLocked = true;
                else
                {
                    cat.IsLocked = false;
                    count++;
                }
            }
        }

        [HandleExceptions]
        internal static void UnlockTests()
        {
            // Clears every lock set by LockTestsForFreeUser, for example after premium access is
            // gained.
            foreach (var cat in Categories)
                cat.IsLocked = false;
        }

        [HandleExceptions]
        public static void LoadTestsPassed()
        {
            var testsPassed = MainRepository.LocalTestsPassed.ToList();
            var activeExamNumber = StorageUsers.ActiveExam;

            foreach (var passedTest in testsPassed)
            {          
                // Records saved with no exam number count as belonging to ExamModel.AZ900. When
                // that exam is active they are stamped with it and updated in the database, so
                // this step happens once per record.
                if (passedTest.exam_number == null)
                {
                    if (activeExamNumber != ExamModel.AZ900)
                        continue;

                    passedTest.exam_number = activeExamNumber;
                    MainRepository._DB.Update(passedTest);
                }
                else if (activeExamNumber != passedTest.exam_number)
                    continue;

                // A record with a positive part number marks only the category with that full
                // number and part, while a record without one marks every category that shares the
                // full number.
                if (passedTest.part != null && passedTest.part > 0)
                {
                    var category = Categories.FirstOrDefault(c => c.FullNumber == passedTest.category_full_number
                    && c.PartNumber == passedTest.part);

                    if (category != null)
                        category.IsTestPassed = true;
                }
                else
                {
                    foreach (var cat in Categories.Where(c => c.FullNumber == passedTest.category_full_number))
                    {
                        cat.IsTestPassed = true;
                    }
                }

            }            
        }

        [HandleExceptions]
        internal static void SaveTestPassed(Category category)
        {
            // The pass date is stored as text in a fixed date-then-time format, and the part is
            // copied from the category so LoadTestsPassed can match it later.
            var testPassed = new DbTestPassed()
            {
                category_full_number = category.FullNumber,
                part = category.PartNumber,
                passed_date = DateTime.Now.ToString("yyyyMMdd HHmmss"),
                exam_number = StorageUsers.ActiveExam
            };            

            MainRepository._DB.Insert(testPassed);
        }

        #endregion Tests

        #region Utils

        /// <summary>
        /// Returns the cached parent when there is one; otherwise it finds the section that holds
        /// this exact category object and caches that section as the category's parent.
        /// </summary>
        public static Section GetSection(Category category)
        {
            if (category.Parent != null)
                return (Section) category.Parent;
            foreach (var section in Sections)
            {
                var sectionCategory = section.Categories
                    .FirstOrDefault(c => c == category);
                if (sectionCategory != null)
                {
                    sectionCategory.Parent = section;
                    return section;
                }                
            }

            return null;
        }

        public static Category GetCategory(Question question)
        {
            // The grandparent of a question is its category. When that link is missing, both the
            // topic and question parent links are set during the search, so later calls take the
            // fast path.
            if (question?.Parent?.Parent != null)
                return (Category) question?.Parent?.Parent;
            foreach (var c in Categories)
            {
                foreach (var t in c.Topics)
                {
                    if (t.Questions.Contains(question))
                    {
                        t.Parent = c;
                        question.Parent = t;
                        return c;
                    }
                }
            }

            return null;
        }

        public static bool IsOptionalQuestion(Question question)
        {
            var category = GetCategory(question);
            if (category == null)
                return false;
            // A category counts as optional when its title contains the text "(optional)"; a null
            // title gives false.
            return category.Title?.Contains("(optional)") == true;
        }

        public static Topic GetTopic(Question question)
        {
            if (question?.Parent != null)
                return (Topic) question?.Parent;
            // Topics are searched with reference-based Contains, and the match is cached as the
            // question's parent.
            var topic = Topics.FirstOrDefault(a => a.Questions.Contains(question));

            if (topic != null)
            {
                question.Parent = topic;
                return topic;
            }

            return null;
        }

        #endregion Utils

        #region Quiz

        private static Question GetTopicQuestion(Topic t, bool isPremium)
        {
            Question topicQuestion = null;

            // Free users get the first question in the topic not flagged as an exam question,
            // falling back to the first question overall. A topic with no questions makes the
            // index throw.
            if (isPremium == false)
            {
                topicQuestion = t.Questions
                                    .FirstOrDefault(q => !q.IsExamQuestion);

                if (topicQuestion == null)
                    topicQuestion = t.Questions[0];

                return topicQuestion;
            }

            topicQuestion = QuestionsBank.GetTopicQuestionForQuiz(t);
            return topicQuestion;
        }

        private static TestQuestion ToTestQuestion(Question topicQuestion, Topic topic, int number)
        {
            // With a null topic, the topic is resolved from the question's parent link or by
            // searching, which AddMoreQuestions relies on.
            var currentTopic = topic ?? GetTopic(topicQuestion);

            var result = new TestQuestion
            {
                Id = topicQuestion.Id,
                FullNumber = topicQuestion.FullNumber,
                Number = number,
                DocumentationTitle = currentTopic.DocumentationTitle,
                ArticleUrl = currentTopic.URL,
                Explanation = topicQuestion.Explanation,
                Question = topicQuestion.QuestionText
            };

            // The first two answers are always added, and the third and fourth only when
            // non-empty, so the answer list holds two to four entries.
            result.Answers.Add(topicQuestion.Answer1);
            result.Answers.Add(topicQuestion.Answer2);

            if (!string.IsNullOrEmpty(topicQuestion.Answer3))
                result.Answers.Add(topicQuestion.Answer3);

            if (!string.IsNullOrEmpty(topicQuestion.Answer4))
                result.Answers.Add(topicQuestion.Answer4);

            // An unparsable CorrectAnswer leaves the property at its default value.
            if (int.TryParse(topicQuestion.CorrectAnswer, out var correctAnswer))
                result.CorrectAnswer = correctAnswer;

            return result;
        }

        public static TestModel CreateTest(Category category)
        {
            var isPremium = PremiumAccess.HasPremiumAccess();
            var testQuestions = new List<TestQuestion>();
            var result = new TestModel
            {
                Category = category,
                Questions = testQuestions,
                LastPassDate = DateTime.Now
            };
            var number = 0;

            // Becomes true if any chosen question was shown before, which decides whether the
            // order is shuffled.
            var isUserDoingRepeatitiveTest = false;

            // Builds one question per topic, numbered from 1 in topic order.
            foreach (var topic in category.Topics)
            {
                var topicQuestion = GetTopicQuestion(topic, isPremium);

                if (topicQuestion.IsUserSawQuestion)
                    isUserDoingRepeatitiveTest = true;

                var testQuestion = ToTestQuestion(topicQuestion, topic, ++number);
                testQuestions.Add(testQuestion);
            }

            // Small categories are topped up. For example, three topics with seven questions in
            // total gives three questions, and AddMoreQuestions raises that to five.
            if (result.Questions.Count <= 3)
            {
                AddMoreQuestions(category, result);
            }

            if (isPremium && isUserDoingRepeatitiveTest)
            {
                Utils.Shuffle(result.Questions);
            }

            return result;
        }

        private static void AddMoreQuestions(Category category, TestModel result)
        {
            var testQuestions = result.Questions;

            // Draws from every question in the category in random order until the test has five
            // questions, or all of them when the category has fewer than five.
            var allQuestions = category.Topics.SelectMany(t => t.Questions).ToList();
            Utils.Shuffle(allQuestions);

            var targetQuestions = Math.Min(5, allQuestions.Count);

            var number = testQuestions.Count;
            foreach (var question in allQuestions)
            {
                if (testQuestions.Count >= targetQuestions)
                {
                    break;
                }

                // Questions are compared by text, so a question already in the test, or another
                // with identical wording, is not added twice.
                if (!testQuestions.Any(q => q.Question == question.QuestionText))
                {
                    var testQuestion = ToTestQuestion(question, null, ++number);
                    testQuestions.Add(testQuestion);
                }
            }
        }

        /// <summary>
        /// Picks the questions whose first or second answer is longest, ordered by the longer of
        /// the two, and numbers them from 1.
        /// </summary>
        private static List<TestQuestion> GetTestResultWithLongestQuestions(int questionsNum)
        {
            int number = 0;
            return Questions
                .OrderByDescending(q => Math.Max(q.Answer1.Length, q.Answer2.Length))
                .Take(questionsNum)
                .Select(t =>
                {
                    var testQuestion = new TestQuestion
                    {
                        Id = t.Id,
                        FullNumber = t.FullNumber,
                        Number = ++number,
                        DocumentationTitle = "No title",
                        ArticleUrl = "https://google.com",
                        Explanation = t.Explanation,
                        Question = t.QuestionText,
                        CorrectAnswer = int.Parse(t.CorrectAnswer)
                    };

                    testQuestion.Answers.Add(t.Answer1);
                    testQuestion.Answers.Add(t.Answer2);

                    if (!string.IsNullOrEmpty(t.Answer3))
                        testQuestion.Answers.Add(t.Answer3);

                    if (!string.IsNullOrEmpty(t.Answer4))
                        testQuestion.Answers.Add(t.Answer4);

                    return testQuestion;
                }).ToList();
        }

        #endregion Quiz
    }
}
