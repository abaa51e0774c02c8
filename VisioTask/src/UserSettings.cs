using System.Security;
using System.Security.Policy;
using Microsoft.Win32;

namespace VisioTask
{
	public class UserSettings
	{
		private static UserSettings StaticUserSettings;
		/// <summary>
		/// Created on first access, filled with the constructor defaults, then overwritten by the
		/// stored row if one exists.
		/// </summary>
		public static UserSettings userSettings
		{
			get
			{
				if (StaticUserSettings == null)
				{
					StaticUserSettings = new UserSettings();
					StaticUserSettings.Load();
				}
				return StaticUserSettings;
			}
		}

		public string userGuid;
		public bool showCancelAreaFormMessage;
		public bool mailListTooltipsEnabled;
		public int alwaysSaveAttachmentBeforeOpening;
		public bool alwaysOpenAttachmentFromTaskFolder;
		public bool doNotRemindAttachmentNotSorted;
		public bool applicationTooltipsEnabled;
		public bool deleteAreaRequestEnabled;
		public int attachmentListHeight;
		public bool ShowAreaSliderMessageInAreaForm { get; set; }


		/// <summary>
		/// Defaults remain only when no row is stored; attachmentListHeight also keeps its value
		/// when the stored one is not a number.
		/// </summary>
		public UserSettings()
		{
			//значениями по умолчанию:

			this.userGuid = "1";
			this.showCancelAreaFormMessage = true;
			this.mailListTooltipsEnabled = true;

			this.alwaysSaveAttachmentBeforeOpening = 0;
			this.alwaysOpenAttachmentFromTaskFolder = false;
			this.doNotRemindAttachmentNotSorted = false;
			this.attachmentListHeight = 36;
			this.applicationTooltipsEnabled = true;
			this.deleteAreaRequestEnabled = true;
			this.ShowAreaSliderMessageInAreaForm = true;
		}

		public void Load()
		{
			DBQueryQueue.instance.EnqueLoadObject(this);
		}

		public void Save()
		{
			// Does not write directly; the object is handed to DBQueryQueue.
			DBQueryQueue.instance.EnqueueSaveTask(this);
		}
	}
}
