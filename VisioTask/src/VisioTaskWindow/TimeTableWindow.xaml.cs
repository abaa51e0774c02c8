using System;
using System.Windows;
using DataProviders;
using DataProviders.Interfaces;
using DataProviders.Models;
using DataProviders.SettingsDataProviders;
using DataViewModels.Interfaces;
using NLog;

namespace VisioTask.VisioTaskWindow
{
    /// <summary>
    /// Interaction logic for TimeTableWindow.xaml
    /// </summary>
    public partial class TimeTableWindow : Window
    {
        private readonly Logger _logger = LogManager.GetLogger(typeof(TimeTableWindow).FullName);

        private IAreasManager _areasManager;
        private TimeTableControlSettingsData _timeTableSettings;

        public TimeTableWindow(IAreasManager areaManager)
        {
            this.InitializeComponent();
            this._areasManager = areaManager;
        }

        /// <summary>
        /// Settings are reloaded on every open, and the window is sized from them before the
        /// control receives the manager and the settings.
        /// </summary>
        private void TimeTableWindow_OnLoaded(object sender, RoutedEventArgs e)
        {
            try
            {
                ISettingsDataProvider<TimeTableControlSettingsData> ttblSettingsProv = new TimeTableSettingsDataProvider();
                _timeTableSettings = ttblSettingsProv.LoadSettings();

                this.Width = _timeTableSettings.Width;
                this.Height = _timeTableSettings.Height;

                TimeTableCntr.SetTasksManager(_areasManager, _timeTableSettings);
            }
            catch (Exception ex)
            {
                // Failures are logged only, so the window stays open with its default size.
                _logger.Error(ex);
            }
        }

        private void TimeTableWindow_OnClosed(object sender, EventArgs e)
        {
            try
            {
                // Sizes are truncated to whole units before saving, e.g. 640.8 becomes 640.
                _timeTableSettings.Height = (int)this.ActualHeight;
                _timeTableSettings.Width = (int)this.ActualWidth;

                ISettingsDataProvider<TimeTableControlSettingsData> ttblSettingsProv = new TimeTableSettingsDataProvider();
                ttblSettingsProv.Save(_timeTableSettings);

                // Disposed only after saving. Any exception is logged and never passed to the
                // caller.
                TimeTableCntr.Dispose();
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
            }
        }

    }
}
