/*
 * Manages the question bank for the active exam in a local database. It saves and reads answers,
 * stores exam attempts with their serialized state, counts attempt statistics, and builds new
 * exams section by section from the learning storage. Exam generation first picks a percentage for
 * each section, then turns those percentages into question counts that sum exactly to a random
 * total. It then fills each section, preferring questions the user has not yet seen or has not yet
 * answered correctly. The static lists below are loaded at the start of each generation and read
 * while every section is filled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using static MilaDor.DAL.MainRepository;
using MilaDor.Models;
using MilaDor.Views;
using Newtonsoft.Json;

namespace MilaDor.Services
{
    public class QuestionsBank
    {
        /// <summary>
        /// Running question number shared by all sections of one generated exam, so numbering
        /// continues across sections; reset to 0 before each exam is filled.
        /// </summary>
        private static int _questionNumber = 0;
        /// <summary>
        /// Seeded from a new GUID's hash so that instances created close together do not share a
        /// seed.
        /// </summary>
        private static Random _rand = new Random(Guid.NewGuid().GetHashCode());
        /// <summary>
        /// Question ids with any recorded answer for the active exam; filled by
        /// FillExamWithQuestions and read by FillExamSection.
        /// </summary>
        private static List<int> _takenQuestions = new List<int>();
        /// <summary>
        /// Question ids answered correctly for the active exam.
        /// </summary>
        private static List<int> _correctQuestions = new List<int>();
        /// <summary>
        /// Question ids whose recorded answer was made with checking enabled.
        /// </summary>
        private static List<int> _checkedQuestions = new List<int>();


        #region Answers

        [HandleExceptions]
        internal static void SaveAnswerToDatabase(TestQuestion currentQuestion)
        {
            var examCode = StorageUsers.ActiveExam;
            // Existing answers are matched by exam code and question text, not by id, so one
            // record per question text per exam is kept and overwritten.
            var sameAnswer =
                LocalTrackedAnswers.FirstOrDefault(ta =>
                    ta.exam_code == examCode && ta.question_text == currentQuestion.Question);

            var isAnsweredCorrect = currentQuestion.UserAnswer == currentQuestion.CorrectAnswer;
            if (sameAnswer != null)
            {
                // Only the correctness changes on update; is_checked_answer keeps the value from
                // the first insert.
                sameAnswer.is_answered_correct = isAnsweredCorrect;
                _DB.Update(sameAnswer);
            }
            else
            {
                var newAnswer = new DbTrackedAnswer
                {
                    question_id = currentQuestion.Id,
                    question_text = currentQuestion.Question,
                    full_number = currentQuestion.FullNumber,
                    is_answered_correct = isAnsweredCorrect,
                    exam_code = examCode,
                    is_checked_answer = currentQuestion.CheckedAnswer != null,
                };
                _DB.Insert(newAnswer);
            }
        }

        public static List<DbTrackedAnswer> GetCurrentExamAnswers()
        {
            var examCode = StorageUsers.ActiveExam;
            return LocalTrackedAnswers.Where(ta => ta.exam_code == examCode).ToList();
        }

        #endregion Answers

        #region Attempts and stats

        internal static void LoadPastExamAttempts(ExamsMainTabViewModel viewModel)
        {
            // Cleared first so that reloading the tab does not append duplicate rows.
            viewModel.ExamResults.Clear();
            var examName = StorageUsers.ActiveExamStr;
            var examAttempts = LocalExamAttempts.Where(ea => ea.name == examName).ToList();
            var badge = StartExamPage.ViewModel.BadgeImage;
            // Walks the list backwards so results appear in reverse of the order LocalExamAttempts
            // yields them.
            for (int i = examAttempts.Count - 1; i >= 0; i--)
            {
                var attempt = examAttempts[i];
                var res = new ExamsMainTabViewModel.ExamResult
                {
                    AttemptStr = $"Exam attempt #{attempt.attempt_number}",
                    DateStr = $"Taken at {(attempt.start_time?.ToString("yyyy-MM-dd"))}",
                    IsPassed = attempt.is_passed,
                    IsFinished = attempt.is_complete,
                    ExamIcon = badge,
                    Exam = ExamModel.Create(StorageUsers.ActiveExam),
                    ExamAttemptId = attempt.id
                };
                viewModel.ExamResults.Add(res);
            }
        }

        /// <summary>
        /// Builds an attempt row but does not store it; OnStartExam inserts it.
        /// </summary>
        internal static DbExamAttempt CreateExamAttemptObject(ExamModel model)
        {
            return new DbExamAttempt
            {
                attempt_number = LocalExamAttempts.Where(ea => ea.name == model.Name).Count() + 1,
                start_time = DateTime.Now,
                name = model.Name,
                duration_in_minutes = model.ExamDurationMinutes,
                is_practice_mode = model.IsCheckAnswers
            };
        }

        internal static void OnStartExam(ExamModel exam)
        {
            // The whole model is stored as JSON in exam_state so that GetExamModel can rebuild it
            // later.
            exam.DbExamAttempt.exam_state = JsonConvert.SerializeObject(exam);
            _DB.Insert(exam.DbExamAttempt);
        }

        internal static void OnDiscardExam(ExamModel exam)
        {
            _DB.Delete(exam.DbExamAttempt);
        }

        internal static void OnPauseExam(ExamModel exam)
        {
            // Indented formatting only changes whitespace, so GetExamModel reads this the same way
            // as the compact JSON written at start.
            exam.DbExamAttempt.exam_state = JsonConvert.SerializeObject(exam, Formatting.Indented);
            _DB.Update(exam.DbExamAttempt);
        }

        internal static ExamModel GetExamModel(int examAttemptId)
        {
            var dbAttempt = LocalExamAttempts.FirstOrDefault(e => e.id == examAttemptId);
            if (dbAttempt == null)
                throw new Exception("Exam not found in database");

            var model = JsonConvert.DeserializeObject<ExamModel>(dbAttempt.exam_state);
            // Reattaches the loaded row so that later OnPauseExam or OnDiscardExam calls act on
            // this stored attempt.
            model.DbExamAttempt = dbAttempt;
            return model;
        }

        internal static DbExamAttempt GetLastPassed()
        {
            var examName = StorageUsers.ActiveExamStr;
            // Returns the passed attempt with the highest attempt_number, or null if the active
            // exam has none.
            return LocalExamAttempts.Where(ea => ea.name == examName && ea.is_passed)
                .ToList()
                .OrderByDescending(e => e.attempt_number)
                .FirstOrDefault();
        }

        /// <summary>
        /// Counts the active exam's attempts that match the condition; the getters below differ
        /// only in that condition.
        /// </summary>
        internal static int GetExamStats(Predicate<DbExamAttempt> condition)
        {
            var examName = StorageUsers.ActiveExamStr;
            var attempts = LocalExamAttempts.Where(ea => ea.name == examName).ToList();
            return attempts.Count(c => condition(c));
        }

        internal static int GetCompleteAttempts()
        {
            return GetExamStats(e => e.is_complete);
        }

        internal static int GetInProgress()
        {
            return GetExamStats(e => e.is_complete == false);
        }

        /// <summary>
        /// Counts every passed attempt whether or not is_complete is set, unlike GetNotPassed,
        /// which counts only complete attempts.
        /// </summary>
        internal static int GetPassed()
        {
            return GetExamStats(e => e.is_passed);
        }

        internal static int GetNotPassed()
        {
            return GetExamStats(e => e.is_complete && e.is_passed == false);
        }

        internal static int GetCompletePracticeMode()
        {
            return GetExamStats(e => e.is_complete && e.is_practice_mode);
        }

        #endregion Attempts and stats

        #region Questions

        /// <summary>
        /// The order matters: the distribution must exist before counts are derived from it.
        /// TotalQuestions is computed before the optional reduction, so it keeps the full count
        /// when sections are cut to one question.
        /// </summary>
        public static void GenerateExamQuestions(ExamModel exam)
        {
            var percentageDistribution = CalculateSectionsDistribution(exam);
            var numberOfQuestions = CalculateNumberOfQuestions(exam, percentageDistribution);

            FillExamWithQuestions(exam, numberOfQuestions, percentageDistribution);

            exam.TotalQuestions = exam.ExamSections.SelectMany(s => s.Questions).Count();

            OptionalForTesting_LeftOneQuestionPerSection(exam);
        }

        private static void FillExamWithQuestions(ExamModel exam, List<int> numOfQuestions, List<int> percentage)
        {
            _questionNumber = 0;
            _takenQuestions = LocalTrackedAnswers.Where(ta => ta.exam_code == StorageUsers.ActiveExam)
                .ToList()
                .Select(ta => ta.question_id).ToList();
            _correctQuestions = LocalTrackedAnswers.Where(ta => ta.exam_code == StorageUsers.ActiveExam && ta.is_answered_correct)
                .ToList()
                .Select(ta => ta.question_id).ToList();
            _checkedQuestions = LocalTrackedAnswers.Where(ta => ta.exam_code == StorageUsers.ActiveExam && ta.is_checked_answer)
                .ToList()
                .Select(ta => ta.question_id).ToList();

            // The index assumes the counts and percentages were built by iterating
            // LearnStorage.Sections in this same order, one entry per section.
            int psc = 0;
            foreach (var section in LearnStorage.Sections)
            {
                FillExamSection(exam, section, numOfQuestions[psc], percentage[psc]);
                psc++;
            }
        }

        [HandleExceptions]
        private static void FillExamSection(ExamModel exam, Section section, int numOfQuestions, int percentage)
        {
            var examSection = new ExamSection
            {
                StorageSection = section,
                Percentage = percentage,
                NumberOfQuestions = numOfQuestions
            };

            List<Question> allQuestions = section.Categories
                .SelectMany(c => c.Topics)
                .SelectMany(a => a.Questions).ToList();

            // The filters below are lazy and are re-evaluated on each Count() call. Each later
            // tier is tried only when the previous one yields fewer questions than the section
            // needs.
            IEnumerable<Question> questionsAvailable = allQuestions
                .Where(q => _takenQuestions.Contains(q.Id) == false 
                && LearnStorage.IsOptionalQuestion(q) == false
                );

            if (questionsAvailable.Count() < numOfQuestions)
            {
                // Second tier: allows questions already seen, as long as they were not answered
                // correctly.
                questionsAvailable = allQuestions
                .Where(q => _correctQuestions.Contains(q.Id) == false
                && LearnStorage.IsOptionalQuestion(q) == false);
            }

            if (questionsAvailable.Count() < numOfQuestions)
            {
                // Third tier: also lets in correct answers that were given with checking enabled.
                questionsAvailable = allQuestions
                .Where(q => 
                (
                    _correctQuestions.Contains(q.Id) == false
                    || _checkedQuestions.Contains(q.Id) == true
                )
                && LearnStorage.IsOptionalQuestion(q) == false 
                );
            }

            if (questionsAvailable.Count() < numOfQuestions)
            {
                // Fourth tier: any non-optional question; the last tier below also admits optional
                // ones.
                questionsAvailable = allQuestions
                .Where(q => LearnStorage.IsOptionalQuestion(q) == false );
            }

            if (questionsAvailable.Count() < numOfQuestions)
            {
                questionsAvailable = allQuestions;
            }

            if (App.IsAWS)
            {
                // On AWS, the pool is narrowed to exam questions only when there are enough of
                // them to fill the section.
                if (questionsAvailable.Count(q => q.IsExamQuestion) >= numOfQuestions)
                    questionsAvailable = questionsAvailable.Where(q => q.IsExamQuestion);
            }

            Logger.Debug($"OPTINAL QUESTIONS: {allQuestions.Count(q => LearnStorage.IsOptionalQuestion(q))} of {allQuestions.Count}", null, "INFO");

            // The pool is shuffled once and the first numOfQuestions items are taken, so no
            // question repeats within a section.
            var questions = questionsAvailable.ToList();
            questions.Shuffle();
            for (int i = 0; i < numOfQuestions; i++)
            {
                // When the pool runs out, the error is reported and the section keeps the
                // questions gathered so far.
                if (questions.Count == i)
                {
                    AC.TrackError(new Exception(
                        $"{exam.Name} - section {section.TitleAndNumber} - hasn't {numOfQuestions} questions"));
                    break;
                }

                var question = questions[i];
                var topic = LearnStorage.GetTopic(question) ?? new Topic();

                var examQuestion = new ExamQuestion
                {
                    Id = question.Id,
                    Question = question.QuestionText,
                    FullNumber = question.FullNumber,
                    Number = ++_questionNumber,
                    ExamSection = examSection,
                    ExamSectionFullNumber = section.FullNumber,
                    SubTitle = LearnStorage.GetCategory(question)?.Title,
                    DocumentationTitle = topic.DocumentationTitle,
                    ArticleUrl = topic.URL,
                    Explanation = question.Explanation
                };
                // The first two answers are always added and the third and fourth only when
                // non-empty, so a question with two answers is counted as true/false in the log
                // below.
                examQuestion.Answers.Add(question.Answer1);
                examQuestion.Answers.Add(question.Answer2);

                if (!string.IsNullOrEmpty(question.Answer3))
                {
                    examQuestion.Answers.Add(question.Answer3);
                }
                if (!string.IsNullOrEmpty(question.Answer4))
                {
                    examQuestion.Answers.Add(question.Answer4);
                }

                // The correct answer is stored as text; when it does not parse as an integer,
                // CorrectAnswer keeps its default value.
                if (int.TryParse(question.CorrectAnswer, out int correctAnswerNumber))
                {
                    examQuestion.CorrectAnswer = correctAnswerNumber;
                }


                examSection.Questions.Add(examQuestion);
            }

            exam.ExamSections.Add(examSection);
            Logger.Debug($"{examSection.Questions.Count(q => q.Answers.Count == 2)} of {examSection.Questions.Count()} are TRUE/FALSE");
        }

        private static List<Question> TakeWith2and4Variants(List<Question> initialset, int numOfQuestions)
        {
            try
            {
                if (initialset.Count == numOfQuestions)
                {
                    return initialset;
                }

                var onlyFull = initialset.Where(q => !string.IsNullOrEmpty(q.Answer3)).ToList();
                var onlyPartially = initialset.Where(q => string.IsNullOrEmpty(q.Answer3)).ToList();
                onlyPartially.Shuffle();
                onlyFull.Shuffle();
                int numOfPartially = (int)(numOfQuestions * 0.25) + 1;
                int numOfFull = (int)(numOfQuestions * 0.75) + 1;
                var questions = onlyFull.Take(numOfFull).ToList();
                questions.AddRange(onlyPartially.Take(numOfPartially));

                return questions;
            }
            catch
            {
                return initialset;
            }
        }

        private static List<int> CalculateNumberOfQuestions(ExamModel exam, List<int> percentageDistribution)
        {
            // Next's upper bound is exclusive, so the total is TotalQuestionsFrom plus 0 to 5.
            // Only when From equals To is it fixed to that value.
            var totalQuestions = _rand.Next(exam.TotalQuestionsFrom, (exam.TotalQuestionsFrom + 6));
            if (exam.TotalQuestionsFrom == exam.TotalQuestionsTo)
            {
                totalQuestions = exam.TotalQuestionsFrom;
            }


            var numberOfQuestions = new List<int>();
            foreach (var i in percentageDistribution)
            {
                // Math.Round uses banker's rounding by default. Because section percentages need
                // not sum to 100, the rounded counts can miss the total.
                var count = (int)Math.Round(totalQuestions * (i / 100.0));
                numberOfQuestions.Add(count);
            }

            // Counts are nudged by one, section by section from the first, until they match. For
            // example, with a total of 60 and percentages 20, 30 and 52, the counts 12, 18 and 31
            // sum to 61, so the first becomes 11.
            var increment = numberOfQuestions.Sum() < totalQuestions ? 1 : -1;
            while (numberOfQuestions.Sum() != totalQuestions)
            {
                for (int i = 0; i < numberOfQuestions.Count; i++)
                {
                    numberOfQuestions[i] += increment;

                    if (numberOfQuestions.Sum() == totalQuestions)
                        break;
                }
            }

            return numberOfQuestions;
        }

        private static List<int> CalculateSectionsDistribution(ExamModel exam)
        {
            var percentageDistribution = new List<int>();
            foreach (var section in LearnStorage.Sections)
            {
                // Each section gets a percentage from PercentageFrom to PercentageFrom+5, drawn
                // independently of the other sections.
                var percentageForSection = _rand.Next(section.PercentageFrom, (section.PercentageFrom + 6));
                percentageDistribution.Add(percentageForSection);
            }

            return percentageDistribution;
        }

        [HandleExceptions]
        private static void OptionalForTesting_LeftOneQuestionPerSection(ExamModel exam)
        {
            // Only users with the reduce flag get shortened exams; everyone else returns here
            // unchanged.
            if (StorageUsers.Me.is_reduce_exam_questions_number == false)
                return;

            foreach (var examSection in exam.ExamSections)
            {
                // Keeps the first question of each section, which is random because the pool was
                // shuffled.
                examSection.Questions = examSection.Questions.Take(1).ToList();
            }
        }

        #endregion Questions

        public static Question GetTopicQuestionForQuiz(Topic topic)
        {
            try
            {
                // Exam questions are excluded, and the sequence is lazy, so each loop below
                // re-filters topic.Questions.
                var questions = topic.Questions
                    .Where(q => q.IsExamQuestion == false);

                var answers = GetCurrentExamAnswers();
                foreach (var q in questions)
                {
                    // First choice: the first question with no recorded answer, by text, in the
                    // active exam.
                    if (!answers.Any(a => a.question_text == q.QuestionText))
                    {
                        return q;
                    }
                }

                foreach (var q in questions)
                {
                    // Second choice: by this point every question has an answer, so this picks the
                    // first one with no incorrect record and marks it as already seen.
                    if (!answers.Any(a => a.question_text == q.QuestionText && !a.is_answered_correct))
                    {
                        q.IsUserSawQuestion = true;
                        return q;
                    }
                }

                // Otherwise a random question is picked, using a Random seeded from the current
                // ticks.
                var r = new Random((int)(DateTime.Now.Ticks)).Next(questions.Count());
                var anyQ = questions.ToList()[r];
                anyQ.IsUserSawQuestion = true;
                return anyQ;
            }
            catch (Exception ex)
            {
                Logger.Error("QuestionsBank.GetTopicQuestionForQuiz - " + ex.Message, ex);
                // Any exception falls back to the topic's first question, including exam
                // questions.
                return topic.Questions[0];
            }
        }

        #region Quiz Categories

        /// <summary>
        /// Counts for a category's quiz questions, filled by GetCategoryQuizStats.
        /// </summary>
        public class CategoryQuizStats
        {
            public int TotalQuestions { get; set; }

            public int CoveredQuestions { get; set; }

            public int CorrectAnswers { get; set; }
        }

        public static CategoryQuizStats GetCategoryQuizStats(Category category)
        {
            // Only non-exam questions count, the same set that GetTopicQuestionForQuiz picks from.
            var questions = category.Topics.SelectMany(t => t.Questions)
                .Where(q => q.IsExamQuestion == false);

            var stats = new CategoryQuizStats
            {
                TotalQuestions = questions.Count()
            };

            var answers = GetCurrentExamAnswers();
            // Each answer record of the active exam whose text matches one of the category's
            // questions adds to the covered count, and adds to the correct count when it was
            // answered correctly.
            foreach (var answer in answers)
            {
                if (questions.FirstOrDefault(q => q.QuestionText == answer.question_text) != null)
                {
                    stats.CoveredQuestions++;
                    if (answer.is_answered_correct)
                    {
                        stats.CorrectAnswers++;
                    }
                }
            }

            return stats;
        }

        #endregion Quiz Categories
    }
}
