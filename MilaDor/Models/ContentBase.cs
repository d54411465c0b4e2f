/*
 * Holds the identifying fields shared by content items (id, number, full number, parent link and
 * favorite flag) and notifies bound views through OnPropertyChanged when a setter receives a
 * different value. Each setter returns early on an equal value, so re-assigning the same value
 * raises no event; strings compare ordinally, so a change in letter case counts as a change.
 * Parent, IsExpanded, IsFavorite and TitleAndNumber carry JsonIgnore, so Newtonsoft.Json reads and
 * writes only Id, Number and FullNumber from this class.
 */
using System;
using MilaDor.ViewModels;
using Newtonsoft.Json;

namespace MilaDor.Models
{
    public class ContentBase : ViewModelBase
    {
        private int id;
        public int Id
        {
            get => id;
            set
            {
                if (id == value)
                    return;
                id = value;
                OnPropertyChanged(nameof(Id));
            }
        }

        private string number;
        public string Number
        {
            get => number;
            set
            {
                if (string.Equals(number, value, StringComparison.Ordinal))
                    return;
                number = value;
                OnPropertyChanged(nameof(Number));
            }
        }


        private string fullNumber;
        public string FullNumber
        {
            get => fullNumber;
            set
            {
                if (string.Equals(fullNumber, value, StringComparison.Ordinal))
                    return;
                fullNumber = value;
                // TitleAndNumber is computed from FullNumber, so its change is raised here too; a
                // FullNumber of "2.1" makes TitleAndNumber "2.1" followed by a space and the
                // title.
                OnPropertyChanged(nameof(TitleAndNumber));
                OnPropertyChanged(nameof(FullNumber));
            }
        }

        [JsonIgnore]
        public string TitleAndNumber => FullNumber + " " + Title;


        private ContentBase parent;
        [JsonIgnore]
        public ContentBase Parent
        {
            get => parent;
            set
            {
                if (Equals(parent, value))
                    return;
                parent = value;
                OnPropertyChanged(nameof(Parent));
            }
        }

        /// <summary>
        /// Always true at this level; because it is virtual, a derived type can return its own
        /// expanded state.
        /// </summary>
        [JsonIgnore]
        public virtual bool IsExpanded => true;
            

        private bool isFavorite;
        [JsonIgnore]
        public bool IsFavorite
        {
            get => isFavorite;
            set
            {
                if (isFavorite == value)
                    return;
                isFavorite = value;
                OnPropertyChanged(nameof(IsFavorite));
            }
        }
    }
}
