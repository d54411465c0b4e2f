/*
 * Holds the feedback text and reply-to address for binding, and each setter stores a new value and
 * raises a change notification only when it differs ordinally from the current one.
 */
using System;
using MilaDor.ViewModels;
using MilaDor.Views;

namespace MilaDor.Views
{
    public class FeedbackViewModel : ViewModelBase
    {
        string text = "";

        public string Text
        {
            get => text;
            set
            {
                // Ordinal comparison means a change of letter case alone still counts as a change
                // and notifies.
                if (string.Equals(text, value, StringComparison.Ordinal))
                    return;

                text = value;
                OnPropertyChanged();
            }
        }

        string replyToEmail;

        public string ReplyToEmail
        {
            get => replyToEmail;
            set
            {
                if (string.Equals(replyToEmail, value, StringComparison.Ordinal))
                    return;

                replyToEmail = value;
                OnPropertyChanged();
            }
        }
    }
}
