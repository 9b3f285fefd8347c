namespace SingaporeUploader.User
{
  #region imports
  using System.Windows.Forms;

  using Utilities;
  using Singapore;
  #endregion

  /// <summary>
  /// Captures the state of the PIs etc. in the event of a crash, that way the user
  /// can recover most of the progress in uploading
  /// </summary>
  public class Recovery
  {
    /// <summary>
    /// Writes the album to the fixed recovery file that GetRecoveryData reads back.
    /// </summary>
    public static void SaveRecoveryData(Album album)
    {
      Utility.Serialize<Album>(album, Utility.DEFAULT_RECOVERY_FILE);
    }

    /// <summary>
    /// Gets the recovery data.
    /// </summary>
    /// <returns></returns>
    public static Album GetRecoveryData()
    {
      // Returns what the last save wrote.
      return Utility.DeSerialize<Album>(Utility.DEFAULT_RECOVERY_FILE);
    }
  }
}
