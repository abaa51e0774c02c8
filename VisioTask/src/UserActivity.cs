using System;
using System.Threading;

namespace VisioTask {
	/// <summary>
	/// The mail-activity flag clears itself 120000 ms (2 minutes) after the most recent set to
	/// true.
	/// </summary>
	public class UserActivity {
		public static bool UserMailActivity;
		public static bool userMailActivity { get { return UserMailActivity; } }

		private static Timer clearActivityFlagTimer;
		private static bool isDisposed = false;

		public static void Dispose() {
			try {
				if (clearActivityFlagTimer != null) {
					clearActivityFlagTimer.Change(Timeout.Infinite, Timeout.Infinite);
					clearActivityFlagTimer.Dispose();
					isDisposed = true;
				}
			}
			catch (Exception exc) {
				ExceptionHandler.HandleException(exc, "Dispose", true);
			}
		}

		public static void SetMailActivity(bool value) {
			try {
				UserMailActivity = value;
				if (value)
					InitClearActivityFlag();
			}
			catch (Exception exc) {
				ExceptionHandler.HandleException(exc, "SetMailActivity", true);
			}
		}

		private static void InitClearActivityFlag() {
			try {
				// After Dispose, setting the flag starts no timer.
				if (isDisposed)
					return;
				// Each set to true restarts the 2-minute countdown, so steady activity keeps the
				// flag set.
				if (clearActivityFlagTimer == null)
					clearActivityFlagTimer = new Timer(ClearActivityFlagTimerProc, null, 120000, Timeout.Infinite);
				else
					clearActivityFlagTimer.Change(120000, Timeout.Infinite);
			}
			catch (Exception exc) {
				ExceptionHandler.HandleException(exc, "InitClearActivityFlag", true);
			}
		}

		private static void ClearActivityFlagTimerProc(object state) {
			try {
				SetMailActivity(false);
				// The reference is dropped after firing; the next activity creates a new timer.
				clearActivityFlagTimer = null;
			}
			catch (Exception exc) {
				ExceptionHandler.HandleException(exc, "ClearActivityFlagTimerProc", true);
			}
		}
	}
}
