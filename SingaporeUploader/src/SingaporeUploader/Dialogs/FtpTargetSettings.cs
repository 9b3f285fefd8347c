namespace SingaporeUploader.Dialogs
{
	/// <summary>
	/// Provides full description about the Ftp target where the photos and videos are published if the Publish target is set as Ftp
	/// </summary>
	public class FtpTargetSettings
	{
		public bool CreateAlbumDirectory {
			get {
				return createAlbumDirectory;
			}
			set {
				createAlbumDirectory = value;
			}
		}

		public string FtpServer {
			get {
				return ftpServer;
			}
			set {
				ftpServer = value;
			}
		}

		public string Username {
			get {
				return username;
			}
			set {
				username = value;
			}
		}

		public string Password {
			get {
				return password;
			}
			set {
				password = value;
			}
		}

		string ftpServer = "";
		/// <summary>
		/// Each album gets its own directory unless this is turned off.
		/// </summary>
		bool createAlbumDirectory = true;

		string username = "";
		string password = "";
	}
}
