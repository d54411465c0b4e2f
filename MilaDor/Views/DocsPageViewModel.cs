/*
 * Holds what a docs page binds to (the chosen category with its topics and cover image, a header
 * color, a section title and quiz button text) and raises change notifications only when a value
 * really changes.
 */
using System;
using System.Collections.Generic;

using Xamarin.Forms;
using MilaDor.Models;
using MilaDor.ViewModels;

namespace MilaDor.Views
{
	public class DocsPageViewModel : ViewModelBase
	{
		/// <summary>
		/// Starts with an empty category so the Topics and CategoryImage getters have an object to
		/// read before one is assigned.
		/// </summary>
		Category category = new Category();
		Color headerColor;
		string quizButtonText = "Take Quiz";
		string sectionTitle;

		public IList<Topic> Topics
		{
			get { return Category.Topics; }
		}

		public Category Category
		{
			get { return category; }
			set
			{
				bool isSame = Equals(category, value);

				if (isSame)
					return;

				category = value;

				// Topics and CategoryImage are read through Category, so bound views would keep
				// the old list and image unless these are raised too.
				OnPropertyChanged(nameof(Topics));
				OnPropertyChanged(nameof(CategoryImage));
				OnPropertyChanged(nameof(Category));
			}
		}

		public string CategoryImage
		{
			get { return Category.CoverImage; }
		}

		public Color HeaderColor
		{
			get { return headerColor; }
			set
			{
				if (headerColor == value)
					return;

				headerColor = value;
				OnPropertyChanged(nameof(HeaderColor));
			}
		}

		public string SectionTitle
		{
			get { return sectionTitle; }
			internal set
			{
				// Ordinal comparison counts a change of case alone, such as "Quiz" to "quiz", as a
				// change.
				bool areSame = string.Equals(sectionTitle, value, StringComparison.Ordinal);

				if (areSame)
					return;

				sectionTitle = value;
				OnPropertyChanged(nameof(SectionTitle));
			}
		}

		public string QuizButtonText
		{
			get { return quizButtonText; }
			set
			{
				bool isSame = string.Equals(quizButtonText, value, StringComparison.Ordinal);

				if (isSame)
					return;

				quizButtonText = value;
				OnPropertyChanged(nameof(QuizButtonText));
			}
		}
	}
}
