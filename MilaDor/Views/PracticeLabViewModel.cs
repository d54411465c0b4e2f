/*
 * Exposes a list of practice labs and raises a change notification only when a different list
 * instance is assigned.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using MilaDor.ViewModels;
using MilaDor.Models;
namespace MilaDor.Views
{
    public class PracticeLabViewModel : ViewModelBase
    {
        List<PracticeLab> _PracticeLabs = new List<PracticeLab>();
        public List<PracticeLab> PracticeLabs
        {
            get { return _PracticeLabs; }
            set
            {
                // List does not override Equals, so this compares references: reassigning the same
                // list, or changing its items in place, raises no notification.
                if (object.Equals(_PracticeLabs, value))
                    return;


                _PracticeLabs = value;
                OnPropertyChanged();
            }
        }
    }
}
