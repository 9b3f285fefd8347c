using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using SingaporeUploader.User;
using SingaporeUploader.Utilities;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SingaporeUploader.Tests
{
    /// <summary>
    /// The main window with its messages recorded instead of shown, since a modal box stops a test.
    /// </summary>
    public class TestMainForm : MainForm
    {
        public readonly List<string> Messages = new List<string>();

        protected override void ShowMessage(string text, string caption)
        {
            Messages.Add(text);
        }
    }

    public static class TestUtil
    {
        static TestUtil()
        {
            string dir = NewFolder();
            Utility.DEFAULT_SETTINGS_FILE = Path.Combine(dir, "User.settings");
            Utility.DEFAULT_RECOVERY_FILE = Path.Combine(dir, "Recovery.xml");
        }

        /// <summary>
        /// Settings and recovery as on a first start.
        /// </summary>
        public static void FreshStart()
        {
            File.Delete(Utility.DEFAULT_SETTINGS_FILE);
            File.Delete(Utility.DEFAULT_RECOVERY_FILE);
            Restart();
        }

        /// <summary>
        /// Settings as the next start reads them from the settings file.
        /// </summary>
        public static void Restart()
        {
            typeof(Settings).GetField("appSettings", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        }

        public static string NewFolder()
        {
            string dir = Path.Combine(Path.GetTempPath(), "su-test-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        public static string Jpeg(string dir, string name, int width, int height, Color color)
        {
            string file = Path.Combine(dir, name);
            using (Bitmap bitmap = new Bitmap(width, height))
            {
                using (Graphics g = Graphics.FromImage(bitmap))
                    g.Clear(color);
                bitmap.Save(file, ImageFormat.Jpeg);
            }
            return file;
        }

        public static Process Start(string file, string arguments)
        {
            ProcessStartInfo info = new ProcessStartInfo(file, arguments);
            info.UseShellExecute = false;
            info.RedirectStandardOutput = true;
            info.RedirectStandardError = true;
            return Process.Start(info);
        }

        /// <summary>
        /// Writes EXIF tags in Intel byte order, as cameras and GDI+ on Windows give them.
        /// </summary>
        public static void Exif(string file, string tags)
        {
            Process exiftool = Start("exiftool", "-overwrite_original -ExifByteOrder=II " + tags + " \"" + file + "\"");
            exiftool.WaitForExit();
            Assert.Equal(0, exiftool.ExitCode);
        }

        public static TestMainForm OpenWindow()
        {
            TestMainForm form = new TestMainForm();
            form.Show();
            Application.DoEvents();
            return form;
        }

        /// <summary>
        /// Runs the message loop until the condition holds, as a user waits for the window.
        /// </summary>
        public static void Pump(Func<bool> done)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!done() && watch.ElapsedMilliseconds < 30000)
            {
                Application.DoEvents();
                Thread.Sleep(10);
            }
            Assert.True(done());
        }

        /// <summary>
        /// Lets a page change's resize animation end, then closes the window.
        /// </summary>
        public static void Close(Form form)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (watch.ElapsedMilliseconds < 1500)
            {
                Application.DoEvents();
                Thread.Sleep(10);
            }
            form.Dispose();
        }

        public static T Find<T>(Control parent, string name) where T : Control
        {
            return (T)parent.Controls.Find(name, true)[0];
        }

        public static void Press(Form form, string button)
        {
            Find<Button>(form, button).PerformClick();
        }

        public static void Tool(Form form, string button)
        {
            Find<ToolStrip>(form, "tsImages").Items[button].PerformClick();
        }

        public static string Title(Form form)
        {
            return Find<Label>(form, "lblTitle").Text;
        }

        public static string Status(Form form)
        {
            return Find<Label>(form, "lblStatus").Text;
        }

        public static PictureBox[] Thumbnails(Form form)
        {
            return Find<Panel>(form, "flpImages").Controls.Cast<PictureBox>().ToArray();
        }

        /// <summary>
        /// Selects a thumbnail as a click does, or with toggle as a click with Ctrl held does.
        /// </summary>
        public static void SelectThumbnail(MainForm form, int index, bool toggle)
        {
            form.SelectThumbnail(Thumbnails(form)[index], toggle);
        }

        /// <summary>
        /// Raises the control's MouseClick as a click of the left button does.
        /// </summary>
        public static void Click(Control control)
        {
            typeof(Control).GetMethod("OnMouseClick", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(control, new object[] { new MouseEventArgs(MouseButtons.Left, 1, 1, 1, 0) });
        }
    }
}
