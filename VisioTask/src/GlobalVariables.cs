using System;
using System.Windows;
using System.Windows.Interop;

namespace VisioTask{
    /// <summary>
    /// Reads primary screen sizes and DPI factors once, on first access of any property, and caches
    /// them. Later display changes are not seen.
    /// </summary>
    public class ScreenSettings
    {
        private static bool loaded = false;

        static double ScreenWidth;
        static double ScreenHeight;

        static double NativeScreenWidth;
        static double NativeScreenHeight;

        static double DpiWidthFactor;
        static double DpiHeightFactor;

        static double FullScreenWidth;
        static double FullScreenHeight;
        
        public static double screenWidth
        {
            get
            {
                if (!loaded)
                    LoadScreenSettings();
                return ScreenWidth;
            }
        }
        public static double screenHeight
        {
            get
            {
                if (!loaded)
                    LoadScreenSettings();
                return ScreenHeight;
            }
        }
        public static double fullScreenWidth
        {
            get
            {
                if (!loaded)
                    LoadScreenSettings();
                return FullScreenWidth;
            }
        }
        public static double fullScreenHeight
        {
            get
            {
                if (!loaded)
                    LoadScreenSettings();
                return FullScreenHeight;
            }
        }
        public static double nativeScreenWidth
        {
            get
            {
                if (!loaded)
                    LoadScreenSettings();
                return NativeScreenWidth;
            }
        }
        public static double nativeScreenHeight
        {
            get
            {
                if (!loaded)
                    LoadScreenSettings();
                return NativeScreenHeight;
            }
        }
        public static double dpiWidthFactor
        {
            get
            {
                if (!loaded)
                    LoadScreenSettings();
                return DpiWidthFactor;
            }
        }
        public static double dpiHeightFactor
        {
            get
            {
                if (!loaded)
                    LoadScreenSettings();
                return DpiHeightFactor;
            }
        }

        /// <summary>
        /// This needs Application.Current.MainWindow to have a presentation source. Before that,
        /// the calls throw and the exception is handled. loaded then stays false, so the next
        /// property read tries again, and until then the properties return 0.
        /// </summary>
        static void LoadScreenSettings()
        {
            try
            {
                ScreenWidth = System.Windows.SystemParameters.PrimaryScreenWidth;
                ScreenHeight = System.Windows.SystemParameters.PrimaryScreenHeight;

                FullScreenWidth = System.Windows.SystemParameters.FullPrimaryScreenWidth;
                FullScreenHeight = System.Windows.SystemParameters.FullPrimaryScreenHeight;

                Window w = Application.Current.MainWindow;
                PresentationSource s = PresentationSource.FromVisual(w);
                // M11 and M22 of the device transform are the horizontal and vertical DPI scale,
                // for example 1.25 at 120 DPI.
                var m = s.CompositionTarget.TransformToDevice;
                DpiWidthFactor = m.M11;
                DpiHeightFactor = m.M22;

                // Converts device-independent units to physical pixels, for example 1536 × 1.25 =
                // 1920.
                NativeScreenHeight = System.Windows.SystemParameters.PrimaryScreenHeight * DpiHeightFactor;
                NativeScreenWidth = System.Windows.SystemParameters.PrimaryScreenWidth * DpiWidthFactor;

                // Set last, so a failure in any step above leaves the cache unmarked.
                loaded = true;
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "LoadScreenSettings", true);
            }
        }
    }

    /// <summary>
    /// The constructor only queues the loads, so both lists may still be empty when it returns.
    /// </summary>
    public class Settings
    {
        public int newSubtaskStartNumber;
        public AccountableList accountables = new AccountableList();
        public StrategicObjectiveList strategics = new StrategicObjectiveList();

        public Settings()
        {
            DBQueryQueue.instance.EnqueLoadObject(strategics);
            DBQueryQueue.instance.EnqueLoadObject(accountables);
            newSubtaskStartNumber = 0;
        }
    }
}
