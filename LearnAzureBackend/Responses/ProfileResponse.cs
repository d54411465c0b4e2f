/*
 * Bundles a profile with its payments, devices, exam versions and app info into one reply; the
 * lists have no initializer and stay null unless assigned.
 */
using LearnAzureBackend.Models;
using System;
using System.Collections.Generic;

namespace LearnAzureBackend.Responses
{
    public class ProfileResponse : ILAResponseObject
    {
        public Profile Profile { get; set; }

        public List<Payment> Payments { get; set; }

        public List<UserDevice> Devices { get; set; }

        public List<ExamVersion> ExamVersions { get; set; }

        public AppInfo AppInfo { get; set; }

        public string Message { get; set; }

        public bool? IsSuccess { get; set; }

        public ProfileResponse()
        {
        }
    }

    /// <summary>
    /// Holds only a name and an email, without any profile key.
    /// </summary>
    public class ProfilePartResponse
    {
        public string FullName { get; set; }

        public string Email { get; set; }
    }

    /// <summary>
    /// Pairs an exam name with a version string, the same two fields ExamContent holds.
    /// </summary>
    public class ExamVersion
    {
        public string ExamName { get; set; }

        public string Version { get; set; }

        public ExamVersion()
        {}
    }
}
