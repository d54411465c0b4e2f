using System;
using System.Runtime.CompilerServices;
using System.ComponentModel;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace MilaDor.ViewModels
{
	/// <summary>
	/// Base class for view models that raises PropertyChanged through SetProperty and keeps
	/// IsNotBusy in step with IsBusy.
	/// </summary>
	public class ViewModelBase : INotifyPropertyChanged
	{
		public event PropertyChangedEventHandler PropertyChanged;
		private string _title = string.Empty;
		private bool _isBusy;

		/// <summary>
		/// The busy flags are excluded from JSON serialization.
		/// </summary>
		[JsonIgnore]
		public bool IsBusy
		{
			get => _isBusy;
			set
			{
				if (_isBusy == value)
					return;

				SetProperty(ref _isBusy, value);
				// IsNotBusy has no backing field, so its change is raised by hand whenever IsBusy
				// changes.
				OnPropertyChanged(nameof(IsNotBusy));
			}
		}

		[JsonIgnore]
		public bool IsNotBusy => !IsBusy;

		public string Title
		{
			get => _title;
			set
			{
				if (string.Equals(_title, value, StringComparison.Ordinal))
					return;

				SetProperty(ref _title, value);
			}
		}

		protected bool SetProperty<T>(ref T backingStore, T value,
			[CallerMemberName]string propertyName = "",
			Action onChanged = null)
		{
			// When the value is equal by the default comparer, nothing is stored or raised and
			// false is returned.
			if (EqualityComparer<T>.Default.Equals(backingStore, value))
				return false;

			backingStore = value;
			// onChanged runs before PropertyChanged is raised.
			onChanged?.Invoke();
			OnPropertyChanged(propertyName);
			return true;
		}

		public void RaiseAllProperties()
		{
			// A null property name tells listeners that every property has changed.
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(null));
		}

		protected void OnPropertyChanged([CallerMemberName]string propertyName = "")
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}
	}
}
