using System;

using System.IO;

using SingaporeUploader.Dialogs;
using SingaporeUploader.Utilities;

namespace SingaporeUploader.User
{
	/// <summary>
	/// This class manages the volatile settings which are retreived on every invokation of SingaporeUploader.
	/// </summary>
	[Serializable]
	public sealed class Settings
	{
		/// <summary>
		/// Singleton instance of the ApplicationSettings class.
		/// </summary>
		public static Settings.ApplicationSettings Instance
		{
			// Loads lazily under the lock. The first access reads the settings file if it exists,
			// otherwise builds defaults. Later calls return the same object and do not reread the
			// file.
			get
			{
				lock (objectLock)
				{
					if (appSettings == null)
					{
						if (File.Exists(Utility.DEFAULT_SETTINGS_FILE))
							appSettings = Utility.DeSerialize<Settings.ApplicationSettings>(Utility.DEFAULT_SETTINGS_FILE);
						else
							appSettings = new Settings.ApplicationSettings();
					}
				}
				return appSettings;
			}
		}

		/// <summary>
		/// Persists the singleton instance to the default settings file
		/// </summary>
		public static void Save()
		{
			// Writes the whole shared instance. If nothing has read it yet, the getter loads it
			// first.
			Utility.Serialize<Settings.ApplicationSettings>(Instance, Utility.DEFAULT_SETTINGS_FILE);
		}

		public Settings()
		{
		}

		private static ApplicationSettings appSettings;

		/// <summary>
		/// Object used for locking
		/// </summary>
		private static object objectLock = new object();

		/// <summary>
		/// Represents the application settings class which contain the settings applicable to application as a whole
		/// </summary>
		public class ApplicationSettings
		{
			public bool NeedRecovery {
				get {
					return needRecovery;
				}
				set {
					needRecovery = value;
				}
			}
			private bool needRecovery = false;

			public string AlbumAuthor {
				get {
					return albumAuthor;
				}
				set {
					albumAuthor = value;
				}
			}
			private string albumAuthor = "";

			public string AlbumAuthorEmail {
				get {
					return albumAuthorEmail;
				}
				set {
					albumAuthorEmail = value;
				}
			}
			private string albumAuthorEmail = "";

			public string AlbumLicense {
				get {
					return albumLicense;
				}
				set {
					albumLicense = value;
				}
			}
			private string albumLicense = "";

			public string[] AlbumLicenses {
				get {
					return albumLicenses;
				}
				set {
					albumLicenses = value;
				}
			}
			/// <summary>
			/// An empty array rather than null on a fresh instance.
			/// </summary>
			private string[] albumLicenses = new string[0];

			public SingaporeUploader.Dialogs.PublishTarget PublishTarget {
				get {
					return publishTarget;
				}
				set {
					publishTarget = value;
				}
			}
			/// <summary>
			/// Defaults to the enum's zero value, which the preferences dialog shows as no
			/// selection.
			/// </summary>
			private SingaporeUploader.Dialogs.PublishTarget publishTarget;

			public SingaporeUploader.Dialogs.FtpTargetSettings FtpTargetSettings {
				get {
					return ftpTargetSettings;
				}
				set {
					ftpTargetSettings = value;
				}
			}
			/// <summary>
			/// Created up front so a fresh instance never returns null here.
			/// </summary>
			private SingaporeUploader.Dialogs.FtpTargetSettings ftpTargetSettings = new SingaporeUploader.Dialogs.FtpTargetSettings();

			public SingaporeUploader.Dialogs.FileTargetSettings FileTargetSettings {
				get {
					return fileTargetSettings;
				}
				set {
					fileTargetSettings = value;
				}
			}
			private SingaporeUploader.Dialogs.FileTargetSettings fileTargetSettings = new SingaporeUploader.Dialogs.FileTargetSettings();

			/// <summary>
			/// Default Constructor
			/// </summary>
			internal ApplicationSettings()
			{
			}
		}
	}
}
