using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.ComponentModel;
using DataViewModels;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using Helpers;
using DataProviders;
using DataProviders.Enums;
using DataProviders.Interfaces;
using DataProviders.Models;
using System.Windows.Data;
using System.Windows.Media;
using VisioTask.VisioTaskWindow;

namespace VisioTask.Controls
{
	/// <summary>
	/// Interaction logic for MailListItemLargeControl.xaml
	/// </summary>
	public partial class MailListItemLargeControl : UserControl, INotifyPropertyChanged
	{
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public static DependencyProperty MailSourceProperty =
            DependencyProperty.Register("MailSource", typeof(MailViewModel), typeof(MailListItemLargeControl));
        public MailViewModel MailSource
        {
            get { return (MailViewModel)GetValue(MailSourceProperty); }
            // WPF bindings and styles call SetValue directly, so this notification fires only when
            // code assigns the property.
            set
            {

                SetValue(MailSourceProperty, value);
                OnPropertyChanged("MailSource");
            }
        }

        /// <summary>
        /// Defaults to true, so tooltips show unless turned off.
        /// </summary>
        public static DependencyProperty TooltipIsEnabledProperty =
            DependencyProperty.Register("TooltipIsEnabled", typeof(bool), typeof(MailListItemLargeControl), new PropertyMetadata(true));
        public bool TooltipIsEnabled
        {
            get { return (bool)GetValue(TooltipIsEnabledProperty); }
            set
            {
                SetValue(TooltipIsEnabledProperty, value);
                OnPropertyChanged("TooltipIsEnabled");
            }
        }

        public MailListItemLargeControl()
        {
            InitializeComponent();

            TrackingImage.ToolTip = "Click me to set email for follow up. I’ll track it and will indicate with sandglass when response is received or due time is expired. You may set due time via right click menu. It is an easy way to track if so awaited response is now received or still due.";
        }

        /// <summary>
        /// The first click of a double click has already toggled tracking. Marking the second click
        /// handled keeps it from toggling back and stops later mouse-down handlers for it.
        /// </summary>
        private void TrackingImage_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // A null MailSource or a failure starting the change is logged, not rethrown.
            try
            {
                if (e.ClickCount == 2)
                {
                    e.Handled = true;
                    return;
                }
                MailSource.ChangeTrackingStatusAsync();
            }
            catch(Exception ex)
            {
                Log.WriteError(ex.ToString(),true);
            }
        }

        /// <summary>
        /// Sets the due time of the mail's follow up; an untracked mail starts being tracked until
        /// then.
        /// </summary>
        private void SetTrackingEndDateMenuItem_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                if (MailSource == null)
                {
                    return;
                }
                SelectTrackingEndDateWindow endDateWindow = new SelectTrackingEndDateWindow();
                DependencyObject parent = this;
                while (parent != null && !(parent is MailGroupsManagerControl))
                {
                    parent = VisualTreeHelper.GetParent(parent);
                }
                if (parent != null)
                {
                    ((MailGroupsManagerControl)parent).ShowWindow(endDateWindow);
                }
                else
                {
                    endDateWindow.Owner = Window.GetWindow(this);
                }
                if (endDateWindow.ShowDialog() != true || !endDateWindow.SelectedDateTime.HasValue)
                {
                    return;
                }

                MailModel mail = MailSource.MailModel;
                ITrackingTaskDataProvider trackingProvider = new TrackingTasksDataProvider();
                if (mail.TrackingStatus == MailTrackingStatus.NoTracking)
                {
                    trackingProvider.BeginMailTracking(mail, DateTime.Now, endDateWindow.SelectedDateTime.Value);
                }
                else
                {
                    trackingProvider.UpdateEndTrackingTime(mail.Key, endDateWindow.SelectedDateTime.Value);
                }
                int endedTasksCount;
                int notEndedAndNotOverdueTasksCount;
                int notEndedAndOverdueTasksCount;
                trackingProvider.LoadMailTasksCount(mail.Key, out endedTasksCount, out notEndedAndNotOverdueTasksCount, out notEndedAndOverdueTasksCount);
                mail.EndedTasksCount = endedTasksCount;
                mail.NotEndedAndNotOverdueTasksCount = notEndedAndNotOverdueTasksCount;
                mail.NotEndedAndOverdueTasksCount = notEndedAndOverdueTasksCount;
                BindingOperations.GetBindingExpression(TrackingImage, Image.SourceProperty)?.UpdateTarget();
            }
            catch (Exception ex)
            {
                Log.WriteError(ex.ToString(), true);
            }
        }
    }
}
