/*
 * Holds a tab's video list and raises a change notification only when a different list is
 * assigned.
 */
using System.Collections.Generic;
using MilaDor.Models;
using MilaDor.ViewModels;

namespace MilaDor.Views
{
    public class VideosTabViewModel : ViewModelBase
    {
        public List<Video> Videos
        {
            get => _videos;
            set
            {
                // List does not override Equals, so this compares references: reassigning the same
                // list, or changing it in place, raises no notification.
                if (Equals(_videos, value))
                    return;
                _videos = value;
                OnPropertyChanged();
            }
        }
        private List<Video> _videos = new List<Video>();
    }
}
