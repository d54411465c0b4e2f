/*
 * Describes one certification exam: fixed facts (numeric code, display name, question-count range,
 * duration in minutes, level) plus mutable state for one attempt (sections, seconds left, current
 * question, attempt record, check-answers flag). Create maps a numeric code constant to a private
 * factory that fills in only the fixed facts. Every other property keeps its initializer default,
 * so callers fill in attempt state afterward. Each call returns a new instance, so attempts never
 * share their lists or attempt record. An unknown code throws instead of returning a default exam.
 */
using static MilaDor.DAL.MainRepository;
using System;
using System.Collections.Generic;

namespace MilaDor.Models
{
    public class ExamModel
    {
        /// <summary>
        /// Code 900 = AZ-900
        /// Code 2203 = DP-203
        /// </summary>
        public int Code { get; set; }

        /// <summary>
        /// Name AZ-900, DP-203, AZ-104
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// FROM
        /// </summary>
        public int TotalQuestionsFrom { get; set; }
        /// <summary>
        /// TO
        /// </summary>
        public int TotalQuestionsTo { get; set; }

        /// <summary>
        /// Collapses the range to one number when both ends match: 40 and 60 give "40-60", while 65
        /// and 65 give "65". It is recomputed from the two bounds on every read.
        /// </summary>
        public string TotalQuestionsRangeStr => TotalQuestionsFrom == TotalQuestionsTo ? $"{TotalQuestionsFrom}" : $"{TotalQuestionsFrom}-{TotalQuestionsTo}";

        public int ExamDurationMinutes { get; set; }

        /// <summary>
        /// Beginner, Associate or Expert
        /// </summary>
        public string Level { get; set; }


        /// <summary>
        /// Starts as an empty list on every instance, and no factory fills it, so code that reads
        /// it before any sections are added sees zero items rather than null.
        /// </summary>
        public List<ExamSection> ExamSections { get; set; } = new();
        /// <summary>
        /// ex. 1, 2, 3...
        /// </summary>
        public int ExamNumber { get; set; } = 1;
        /// <summary>
        /// How long exam to go (in seconds)
        /// </summary>
        public int SecondsLeft { get; set; }

        /// <summary>
        /// Kept separate from the From/To range; no factory assigns it, so it stays 0 until the
        /// attempt's actual question count is stored.
        /// </summary>
        public int TotalQuestions { get; set; }
        public int CurrentQuestionNumber { get; set; }
        /// <summary>
        /// Set to local time when the object is constructed, so it records creation time unless it
        /// is reassigned later.
        /// </summary>
        public DateTime DateTaken { get; set; } = DateTime.Now;

        /// <summary>
        /// Each instance gets its own attempt record from this initializer; the factories leave it
        /// untouched.
        /// </summary>
        public DbExamAttempt DbExamAttempt { get; set; } = new ();
        public UserLevel UserLevel { get; set; } = UserLevel.Real;

        public bool IsCheckAnswers { get; set; }

        /// <summary>
        /// Exam codes must stay distinct, because Create matches on them as constant patterns and
        /// each value selects one factory. MaxScore and PassingScore share this declaration but are
        /// not matched in Create; passing is 700 of 1000, which is 70 percent.
        /// </summary>
        public const int
            MaxScore = 1000, PassingScore = 700,
            AZ900 = 900, AZ204 = 204, AZ400 = 400,
            AZ104 = 104, AZ305 = 305, AZ500 = 500, 
            AI900 = 1900, AI102 = 1902,
            DP900 = 2900, DP203 = 2203, SC900 = 3900,
            CLFC02 = 10000,
            DVAC02 = 20000,
            SAAC03 = 30000,
            SAPC02 = 40000,
            DOPC02 = 50000,
            SOAC02 = 60000;

        /// <summary>
        /// Level holds one of these three exact strings whenever a factory sets it.
        /// </summary>
        public const string
            Beginner = "Beginner", Associate = "Associate", Expert = "Expert";

        /// <summary>
        /// AZ names are built from the code constant, which gives "AZ-900" here; the other families
        /// spell the name out because their code values do not match the displayed number.
        /// </summary>
        private static ExamModel CreateAZ900() =>
            new()
            {
                Code = AZ900,
                Name = $"AZ-{AZ900}",
                TotalQuestionsFrom = 40,
                TotalQuestionsTo = 60,
                ExamDurationMinutes = 85,
                Level = Beginner,
            };
        private static ExamModel CreateAI900() =>
            new()
            {
                Code = AI900,
                Name = "AI-900",
                TotalQuestionsFrom = 40,
                TotalQuestionsTo = 60,
                ExamDurationMinutes = 85,
                Level = Beginner,
            };
        private static ExamModel CreateAI102() =>
            new()
            {
                Code = AI102,
                Name = "AI-102",
                TotalQuestionsFrom = 40,
                TotalQuestionsTo = 60,
                ExamDurationMinutes = 85,
                Level = Associate,
            };
        private static ExamModel CreateDP900() =>
            new()
            {
                Code = DP900,
                Name = "DP-900",
                TotalQuestionsFrom = 40,
                TotalQuestionsTo = 60,
                ExamDurationMinutes = 60,
                Level = Beginner,
            };
        private static ExamModel CreateSC900() =>
            new()
            {
                Code = SC900,
                Name = "SC-900",
                TotalQuestionsFrom = 40,
                TotalQuestionsTo = 60,
                ExamDurationMinutes = 60,
                Level = Beginner,
            };
        private static ExamModel CreateDP203() =>
            new()
            {
                Code = DP203,
                Name = "DP-203",
                TotalQuestionsFrom = 40,
                TotalQuestionsTo = 60,
                ExamDurationMinutes = 85,
                Level = Associate,
            };
        /// <summary>
        /// AZ-104 through AZ-500 share the 40-60 question range and differ only in duration and
        /// level.
        /// </summary>
        private static ExamModel CreateAZ104() =>
          new()
          {
              Code = AZ104,
              Name = $"AZ-{AZ104}",
              TotalQuestionsFrom = 40,
              TotalQuestionsTo = 60,
              ExamDurationMinutes = 150,
              Level = Associate,
          };
        private static ExamModel CreateAZ204() =>
          new()
          {
              Code = AZ204,
              Name = $"AZ-{AZ204}",
              TotalQuestionsFrom = 40,
              TotalQuestionsTo = 60,
              ExamDurationMinutes = 120,
              Level = Associate,
          };
        private static ExamModel CreateAZ400() =>
     new()
     {
         Code = AZ400,
         Name = $"AZ-{AZ400}",
         TotalQuestionsFrom = 40,
         TotalQuestionsTo = 60,
         ExamDurationMinutes = 180,
         Level = Expert,
     };

        private static ExamModel CreateAZ305() =>
     new()
     {
         Code = AZ305,
         Name = $"AZ-{AZ305}",
         TotalQuestionsFrom = 40,
         TotalQuestionsTo = 60,
         ExamDurationMinutes = 180,
         Level = Expert,
     };
        private static ExamModel CreateAZ500() =>
     new()
     {
         Code = AZ500,
         Name = $"AZ-{AZ500}",
         TotalQuestionsFrom = 40,
         TotalQuestionsTo = 60,
         ExamDurationMinutes = 180,
         Level = Associate,
     };


        /// <summary>
        /// Fixed-count exams set From and To to the same value, so TotalQuestionsRangeStr shows a
        /// single number, here "65".
        /// </summary>
        private static ExamModel CreateCLF_C02() =>
        new()
        {
            Code = CLFC02,
            Name = $"CLF-C02",
            TotalQuestionsFrom = 65,
            TotalQuestionsTo = 65,
            ExamDurationMinutes = 90,
            Level = Beginner,
        };

        private static ExamModel CreateDVA_C02() =>
         new()
         {
             Code = DVAC02,
             Name = $"DVA-C02",
             TotalQuestionsFrom = 65,
             TotalQuestionsTo = 65,
             ExamDurationMinutes = 130,
             Level = Associate,
         };

        private static ExamModel CreateSAA_C03() =>
          new()
          {
              Code = SAAC03,
              Name = $"SAA-C03",
              TotalQuestionsFrom = 65,
              TotalQuestionsTo = 65,
              ExamDurationMinutes = 180,
              Level = Associate,
          };


        private static ExamModel CreateSAP_C02() =>
        new()
        {
            Code = SAPC02,
            Name = $"SAP-C02",
            TotalQuestionsFrom = 75,
            TotalQuestionsTo = 75,
            ExamDurationMinutes = 180,
            Level = Expert,
        };

        private static ExamModel CreateDOP_C02() =>
         new()
         {
             Code = DOPC02,
             Name = $"DOP-C02",
             TotalQuestionsFrom = 75,
             TotalQuestionsTo = 75,
             ExamDurationMinutes = 180,
             Level = Expert,
         };

        private static ExamModel CreateSOA_C02() =>
            new()
            {
                Code = SOAC02,
                Name = $"SOA-C02",
                TotalQuestionsFrom = 65,
                TotalQuestionsTo = 65,
                ExamDurationMinutes = 130,
                Level = Associate,
            };

        /// <summary>
        /// Returns a fresh instance for one of the exam code constants. Any other value, such as
        /// 901, throws ArgumentException whose message is the code text "901" and whose parameter
        /// name is examCode.
        /// </summary>
        public static ExamModel Create(int examCode)
        {
            // The arms are independent constant matches, so their order does not matter. Adding an
            // exam needs a constant, a factory and an arm here.
            return examCode switch
            {
                AZ900 => CreateAZ900(),
                AZ104 => CreateAZ104(),
                AZ204 => CreateAZ204(),
                AZ400 => CreateAZ400(),
                AZ305 => CreateAZ305(),
                AZ500 => CreateAZ500(),
                AI900 => CreateAI900(),
                AI102 => CreateAI102(),
                DP900 => CreateDP900(),
                DP203 => CreateDP203(),
                SC900 => CreateSC900(),
                CLFC02 => CreateCLF_C02(),
                DVAC02 => CreateDVA_C02(),
                SAAC03 => CreateSAA_C03(),
                SAPC02 => CreateSAP_C02(),
                DOPC02 => CreateDOP_C02(),
                SOAC02 => CreateSOA_C02(),
                _ => throw new ArgumentException(examCode.ToString(), nameof(examCode)),
            };
        }
    }
}
