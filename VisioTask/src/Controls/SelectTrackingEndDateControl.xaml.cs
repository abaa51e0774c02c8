using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using VisioTask.Annotations;

namespace VisioTask.Controls
{
	/// <summary>
	/// Interaction logic for SelectTrackingEndDateControl.xaml
	/// </summary>
	public partial class SelectTrackingEndDateControl : INotifyPropertyChanged
	{
		public event PropertyChangedEventHandler PropertyChanged;

		private DateTime _selectedDate;
		public DateTime SelectedDate
		{
			get { return _selectedDate; }
			set 
			{ 
				_selectedDate = value;
				OnPropertyChanged("SelectedDate");
			}
		}

		private DateTime _startDate;
		public DateTime StartDate
		{
			get { return _startDate; }
			set 
			{ 
				_startDate = value;
				OnPropertyChanged("StartDate");
			}
		}

		protected virtual void OnPropertyChanged(string propertyName)
		{
			PropertyChangedEventHandler handler = PropertyChanged;
			if (handler != null)
			{
				handler(this, new PropertyChangedEventArgs(propertyName));
			}
		}

		public SelectTrackingEndDateControl()
		{
			InitializeComponent();			
			// StartDate is fixed at construction, and the time of day is kept in every derived
			// date.
			StartDate = DateTime.Now;
			// The initial end date is one day after the start, for example 10:00 today becomes
			// 10:00 tomorrow.
			EndTrackingDatePicker.SelectedDate = StartDate + new TimeSpan(1, 0, 0, 0);
		}

		/// <summary>
		/// Handles Checked bubbling from all three radio buttons. For example, a start of Monday
		/// 15:30 with "3 days" gives Thursday 15:30.
		/// </summary>
		private void TrackingEndDateRb_OnChecked(object sender, RoutedEventArgs e)
		{
			if (OneDayRb.IsChecked == true)
			{
				SelectedDate = StartDate + new TimeSpan(1, 0, 0, 0);
				return;
			}
			if (ThreeDaysRb.IsChecked == true)
			{
				SelectedDate = StartDate + new TimeSpan(3, 0, 0, 0);
				return;
			}
			if (FiveDaysRb.IsChecked == true)
			{
				SelectedDate = StartDate + new TimeSpan(5, 0, 0, 0);
			}
		}
	}
}
