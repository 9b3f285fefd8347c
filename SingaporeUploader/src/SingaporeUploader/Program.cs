/*
 * Starts the main window, and if an exception escapes it, appends the error's time, message and
 * stack trace to the debug file before showing a final error dialog.
 */
using System;
using System.Windows.Forms;

namespace SingaporeUploader
{
  using System.IO;
  using System.Security.Permissions;
  using Utilities;

  /// <summary>
  /// Entry point class
  /// </summary>
  internal static class Program
  {
    /// <summary>
    /// The main entry point for the application.
    /// </summary>
    [STAThread]
    static void Main()
    {
      // Application.Run blocks until the main form closes, so this catch only sees exceptions that
      // escape the message loop.
      try
      {
        Application.EnableVisualStyles();
        Application.SetCompatibleTextRenderingDefault(false);
        Application.Run(new MainForm());

      }
      catch (Exception ex)
      {
        FileIOPermission filePerm = new FileIOPermission(FileIOPermissionAccess.AllAccess, Utility.DEBUG_FILE_PATH);

        filePerm.Demand();

        FileInfo fi = new FileInfo(Utility.DEBUG_FILE_PATH);

        FileMode mode = FileMode.Append;

        // The log is capped at 1,048,576 bytes (1 MiB): a 1,200,000-byte file is truncated by
        // Create and restarted with this entry, while smaller files are appended to.
        if (fi.Exists && fi.Length > 1048576)
          mode = FileMode.Create;

        // FileShare.None keeps other writers out while the entry is written.
        using (FileStream fs = new FileStream(Utility.DEBUG_FILE_PATH, mode, FileAccess.Write, FileShare.None))
        {
          string text = "-------------------------------------------" + Environment.NewLine;

          text += DateTime.UtcNow.ToLongDateString() + " " + DateTime.UtcNow.ToLongTimeString() + " UTC" + Environment.NewLine + Environment.NewLine;
          text += ex.Message + Environment.NewLine;
          text += ex.StackTrace + Environment.NewLine + Environment.NewLine;

          byte[] binaryText = System.Text.Encoding.UTF8.GetBytes(text);

          fs.Write(binaryText, 0, binaryText.Length);

          fs.Flush();
        }

        // Once the dialog is dismissed, Main returns and the application ends.
        MessageBox.Show("An unhandled error has occured in Singapore Uploader. " +
          "Singapore Uploader cannot continue." + "\n\n" +
          "More information is available in the file '" + Utility.DEBUG_FILE_PATH +  "'. Please include the contents of that file when requesting support. Sorry about the inconvenience." , Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
      }
    }
  }
}
