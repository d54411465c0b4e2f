/*
 * These tests check the store, catalogue and result rules without driving pages. They open a fresh
 * SQLite file and read rows back through MainRepository's queries, check ExamModel's catalogue,
 * check ExamSectionResult's pass mark, and run the console program's Main by reflection, capturing
 * its output.
 */
using System;
using System.IO;
using System.Linq;
using MilaDor.DAL;
using MilaDor.Models;
using Xunit;
using static MilaDor.DAL.MainRepository;

namespace MilaDor.Tests
{
    /// <summary>Rules the jobs rest on that need no phone: the local store, the exam catalogue, section results.</summary>
    public class RulesTests
    {
        [Fact]
        public void InitDatabase_creates_the_tables_that_the_jobs_write()
        {
            // A Guid in "N" format gives each run its own database file, so runs never share rows.
            MainRepository.InitDatabase(Path.Combine(Path.GetTempPath(), $"milador-{Guid.NewGuid():N}.db"));

            // One row goes into each table, and each Local query below must read exactly that row
            // back.
            _DB.Insert(new DbExamAttempt { name = "AZ-900", attempt_number = 1, is_complete = true, is_passed = true });
            _DB.Insert(new DbTestPassed { category_full_number = "1.1", exam_number = 900 });
            _DB.Insert(new DbProgress { content_id = 7, type = DbProgressTypeVideo, exam = "AZ-900" });
            _DB.Insert(new DbTrackedAnswer { question_id = 3, exam_code = 900, is_answered_correct = true });
            _DB.Insert(new DbPurchase { product_id = "com.learnazure.app.az900" });

            Assert.True(LocalExamAttempts.Single().is_passed);
            Assert.Equal("1.1", LocalTestsPassed.Single().category_full_number);
            Assert.Equal(7, LocalProgressItems.Single(p => p.type == DbProgressTypeVideo).content_id);
            Assert.Equal(3, LocalTrackedAnswers.Single().question_id);
            Assert.Equal("com.learnazure.app.az900", LocalPurchases.Single().product_id);
        }

        [Fact]
        public void Exam_catalogue_knows_its_exams_and_refuses_an_unknown_code()
        {
            var exam = ExamModel.Create(ExamModel.AZ900);

            Assert.Equal("AZ-900", exam.Name);
            Assert.Equal("40-60", exam.TotalQuestionsRangeStr);
            Assert.Equal(85, exam.ExamDurationMinutes);
            Assert.All(new[] { ExamModel.AZ104, ExamModel.AI900, ExamModel.DP203, ExamModel.CLFC02, ExamModel.SOAC02 },
                code => Assert.Equal(code, ExamModel.Create(code).Code));
            // A code outside the catalogue makes Create throw ArgumentException.
            Assert.Throws<ArgumentException>(() => ExamModel.Create(12345));
        }

        /// <summary>
        /// 2 of 5 is 40% and passes; 1 of 3 is 33.3%, shown as "33%", and fails, so the mark is 40%
        /// inclusive.
        /// </summary>
        [Theory]
        [InlineData(2, 5, true, "40%")]
        [InlineData(1, 3, false, "33%")]
        public void Section_passes_at_forty_percent(int correct, int total, bool passed, string percent)
        {
            var result = new ExamSectionResult { CorrectAnswers = correct, TotalQuestions = total };

            Assert.Equal(passed, result.IsSectionPassed);
            Assert.Equal(percent, result.PercentageOfCorrectAnswersString);
        }

        [Fact]
        public void Console_program_says_hello()
        {
            // Main is found as a non-public static method, so it is reached by reflection on the
            // assembly loaded by name.
            var main = System.Reflection.Assembly.Load("MilaDor.Console").GetType("MilaDor.Program")
                .GetMethod("Main", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic);
            var output = new StringWriter();
            var stdout = Console.Out;
            Console.SetOut(output);
            // Output is restored in finally so that a failing Main cannot leave the console
            // redirected.
            try { main.Invoke(null, new object[] { new string[0] }); }
            finally { Console.SetOut(stdout); }

            // Trim drops the line ending that WriteLine adds.
            Assert.Equal("Hello World!", output.ToString().Trim());
        }
    }
}
