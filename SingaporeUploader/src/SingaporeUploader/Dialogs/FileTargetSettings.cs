namespace SingaporeUploader.Dialogs
{
	/// <summary>
	/// Provides full description about the File target where the photos and videos are published if the Publish target is set as HardDisk
	/// </summary>
	public class FileTargetSettings
	{
		public string TargetDirectory {
			get {
				return targetDirectory;
			}
			set {
				targetDirectory = value;
			}
		}

		/// <summary>
		/// Empty until set. The dialog stores the box text as typed, with no path check.
		/// </summary>
		string targetDirectory = "";
	}
}
