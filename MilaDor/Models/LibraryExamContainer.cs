/*
 * Groups an item's sections, videos and practice labs with a version string, and can turn that
 * string into a date. Each list starts empty rather than null. List does not override Equals, so
 * its setter raises a change only when a different list instance is assigned; adding to or
 * removing from the current list raises nothing.
 */
using System;
using System.Collections.Generic;

namespace MilaDor.Models
{
    public class LibraryExamContainer : ContentBase
    {

        private List<Section> sections = new List<Section>();
        public List<Section> Sections
        {
            get => sections;
            set
            {
                if (Equals(sections, value))
                    return;
                sections = value;
                OnPropertyChanged(nameof(Sections));
            }
        }

        private List<Video> videos = new List<Video>();
        public List<Video> Videos
        {
            get => videos;
            set
            {
                if (Equals(videos, value))
                    return;
                videos = value;
                OnPropertyChanged(nameof(Videos));
            }
        }

        private List<PracticeLab> labs = new List<PracticeLab>();
        public List<PracticeLab> Labs
        {
            get => labs;
            set
            {
                if (Equals(labs, value))
                    return;
                labs = value;
                OnPropertyChanged(nameof(Labs));
            }
        }

        private string version;
        public string Version
        {
            get => version;
            set
            {
                if (string.Equals(version, value, StringComparison.Ordinal))
                    return;
                version = value;
                OnPropertyChanged(nameof(Version));
            }
        }

        /// <summary>
        /// Returns DateTime.MinValue when Version is null or empty. DateTime.Parse uses the current
        /// culture, so the same string can parse on one machine and fail on another. A string such
        /// as "v3" throws inside Parse; the exception is swallowed and DateTime.MinValue is
        /// returned, so callers cannot tell a bad version from a missing one.
        /// </summary>
        public DateTime GetVersionDate()
        {
            if (string.IsNullOrEmpty(Version)) 
                return new DateTime();
            
            try
            {
                return DateTime.Parse(Version);
            }
            catch
            {
                
            }
            return new DateTime();
        }
    }
}
