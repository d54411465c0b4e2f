/*
 * Exposes a list of sections for binding and raises a change notification when Init replaces it
 * with LearnStorage's sections; until Init runs, the list is empty.
 */
using MilaDor.Models;
using MilaDor.ViewModels;
using System.Collections.Generic;

namespace MilaDor.Views
{
    public class QuizzesTabViewModel : ViewModelBase
    {
        public List<Section> Sections
        {
            get { return _Sections; }
            set
            {
                // List equality is by reference, so assigning the same list instance raises no
                // notification.
                if (Equals(_Sections, value))
                    return;
                _Sections = value;
                OnPropertyChanged();
            }
        }
        List<Section> _Sections = new List<Section>(7);
        public bool IsFreeUser { get { return false; } }

        public QuizzesTabViewModel()
        {
        }

        [HandleExceptions]
        public void Init()
        {
            Sections = LearnStorage.Sections;
        }
    }
}
