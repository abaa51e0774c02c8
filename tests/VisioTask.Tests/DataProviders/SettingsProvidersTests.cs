using System.IO;
using DataProvaiders;
using DataProviders;
using DataProviders.Models;
using DataProviders.SettingsDataProviders;
using Xunit;

namespace VisioTask.Tests.DataProviders
{
    /// <summary>
    /// Settings and task categories kept in the database, and the database file itself.
    /// </summary>
    public class SettingsProvidersTests
    {
        [Fact]
        public void MainWindowSettings_SavedAndLoaded()
        {
            // The provider is created inside the using block, so it only sees the test database
            // while that block is open.
            using (new TestDatabase())
            {
                var provider = new MainWindowSettingsDataProvider();
                // A fresh database has no saved window settings, so this reads the default, which
                // is not full screen.
                Assert.False(provider.LoadSettings().IsFullScreen);

                provider.Save(new MainWindowSettingsData { Height = 600, Width = 800, IsFullScreen = true });

                MainWindowSettingsData loaded = provider.LoadSettings();
                Assert.Equal(600, loaded.Height);
                Assert.Equal(800, loaded.Width);
                Assert.True(loaded.IsFullScreen);
            }
        }

        [Fact]
        public void TimeTableSettings_KeepSizeOpenCategoriesAndFilters()
        {
            using (new TestDatabase())
            {
                var provider = new TimeTableSettingsDataProvider();
                TimeTableControlSettingsData settings = provider.LoadSettings();
                Assert.Equal(700, settings.Height);
                Assert.Empty(settings.OpenCategoryId);
                settings.Height = 500;
                settings.OpenCategoryId.AddRange(new[] { 1, 12 });
                // The filter list is saved as null on purpose. The load below must return it as an
                // empty list, not as null.
                settings.ActiveFiltersId = null;

                provider.Save(settings);

                TimeTableControlSettingsData loaded = provider.LoadSettings();
                Assert.Equal(500, loaded.Height);
                // Width was never changed. 900 is the default, and it must survive the save
                // unchanged.
                Assert.Equal(900, loaded.Width);
                Assert.Equal(new[] { 1, 12 }, loaded.OpenCategoryId);
                Assert.Empty(loaded.ActiveFiltersId);
            }
        }

        [Fact]
        public void TaskCategories_DefaultUnsortedFoundByNameIgnoringCase()
        {
            using (var db = new TestDatabase())
            {
                db.Execute("INSERT INTO TaskCategories (id, name) VALUES (2, 'Calls')");
                var provider = new TaskCategoriesDataProvider();

                // Only "Calls" is inserted, yet "Unsorted" is listed first, because the fresh
                // database already holds it.
                Assert.Equal(new[] { "Unsorted", "Calls" }, System.Linq.Enumerable.Select(provider.LoadAll(), c => c.Name));
                Assert.Equal(provider.GetDefaultCategoryKey(), provider.Load("unsorted").Id);
                Assert.Equal(2, provider.Load("CALLS").Id);
                // An unknown name gives null rather than an exception.
                Assert.Null(provider.Load("Missing"));
            }
        }
    }
}
