/*
 * Holds the sections a bound view reads: empty until Init copies LearnStorage.Sections in, with a
 * change notification when that list replaces the current one.
 */
using MilaDor.Models;
using MilaDor.ViewModels;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Xamarin.Essentials;
using Xamarin.Forms;


namespace MilaDor.Views
{
    public class LearnMainTabViewModel : ViewModelBase
    {
        List<Section> sections = new List<Section>(7);
        public List<Section> Sections
        {
            get { return sections; }
            set
            {
                // List has no value equality, so this skips only the same instance; a new list
                // with equal contents still notifies.
                if (Equals(sections, value))
                    return;
                sections = value;
                OnPropertyChanged();
            }
        }

        public bool IsFreeUser => false;

        [HandleExceptions]
        public void Init()
        {
            Sections = LearnStorage.Sections;
        }
    }
}
