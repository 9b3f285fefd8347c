/*
 * Drives the album information and publish pages against a local folder, an FTP server run as a
 * child process, and targets that cannot publish. Each test starts with FreshStart and sets the
 * publish target through Settings.Instance; OpenPublishPage adds two 200 by 100 images and names
 * the album Trip. Publish presses Next and then pumps until the title reads AllDone or a new
 * message appears, so each publish is judged by its outcome and not by a fixed wait.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Windows.Forms;
using SingaporeUploader.Dialogs;
using SingaporeUploader.i18n;
using SingaporeUploader.User;
using SingaporeUploader.Utilities;
using Xunit;

namespace SingaporeUploader.Tests
{
    public class PublishTests
    {
        private readonly string dir = TestUtil.NewFolder();

        public PublishTests()
        {
            TestUtil.FreshStart();
        }

        /// <summary>
        /// Opens the window and brings an album of a wide and a tall image named Trip to the publish page.
        /// </summary>
        private TestMainForm OpenPublishPage()
        {
            TestMainForm form = TestUtil.OpenWindow();
            form.AddImages(new[] { TestUtil.Jpeg(dir, "a.jpg", 200, 100, Color.Red), TestUtil.Jpeg(dir, "b.jpg", 200, 100, Color.Blue) });
            TestUtil.Press(form, "btNext");
            TestUtil.Find<TextBox>(form, "tbName").Text = "Trip";
            TestUtil.Press(form, "btNext");
            Assert.Equal(Language.Publish, TestUtil.Title(form));
            return form;
        }

        private static void Publish(TestMainForm form)
        {
            // Messages are counted first so that only one added by this press ends the wait, not
            // an earlier failure.
            int messages = form.Messages.Count;
            TestUtil.Press(form, "btNext");
            TestUtil.Pump(() => TestUtil.Title(form) == Language.AllDone || form.Messages.Count > messages);
        }

        [Fact]
        public void AlbumInformationRefusesBadNamesAndRemembersTheAuthor()
        {
            // Settings set before the window opens become the album page defaults: the author box
            // is filled and the name box starts with the NewAlbum text.
            Settings.Instance.AlbumAuthor = "Ann";
            Settings.Instance.AlbumLicenses = new[] { "CC-BY" };
            TestMainForm form = TestUtil.OpenWindow();
            form.AddImages(new[] { TestUtil.Jpeg(dir, "a.jpg", 20, 20, Color.Red) });
            TestUtil.Press(form, "btNext");
            Assert.Equal("Ann", TestUtil.Find<TextBox>(form, "tbAuthor").Text);
            Assert.Equal(Language.NewAlbum, TestUtil.Find<TextBox>(form, "tbName").Text);

            // A blank name and a name with a slash both fail to make a target directory, so the
            // page stays on album info with UnableToCreateTargetDir.
            foreach (string name in new[] { " ", "a/b" })
            {
                TestUtil.Find<TextBox>(form, "tbName").Text = name;
                TestUtil.Press(form, "btNext");
                Assert.Equal(Language.EditAlbumInfo, TestUtil.Title(form));
                Assert.Equal(Language.UnableToCreateTargetDir, form.Messages.Last());
            }

            TestUtil.Find<TextBox>(form, "tbName").Text = "Trip";
            TestUtil.Find<TextBox>(form, "tbEmail").Text = "ann@example.org";
            TestUtil.Find<ComboBox>(form, "cbLicense").Text = "CC0";
            TestUtil.Press(form, "btNext");
            Assert.Equal(Language.Publish, TestUtil.Title(form));
            // Reads the settings file written on leaving the album page: the email and chosen
            // license are stored, and CC0 is added after the existing CC-BY.
            Settings.ApplicationSettings saved = Utility.DeSerialize<Settings.ApplicationSettings>(Utility.DEFAULT_SETTINGS_FILE);
            Assert.Equal("ann@example.org", saved.AlbumAuthorEmail);
            Assert.Equal("CC0", saved.AlbumLicense);
            Assert.Equal(new[] { "CC-BY", "CC0" }, saved.AlbumLicenses);
            TestUtil.Close(form);
        }

        [Fact]
        public void PreferencesSaveTheTargetThatThePublishPageShowsOnTheNextStart()
        {
            using (Preferences preferences = new Preferences())
            {
                preferences.Show();
                // Index 0 is expected to be the local file target, as the assert after the restart
                // confirms.
                TestUtil.Find<ComboBox>(preferences, "cbUploadType").SelectedIndex = 0;
                TestUtil.Find<TextBox>(preferences, "tbFileTarget").Text = dir;
                preferences.Close();
            }
            // The dialog is closed and disposed before Restart, and the values come back in the
            // settings of the next start.
            TestUtil.Restart();

            Assert.Equal(PublishTarget.LocalFile, Settings.Instance.PublishTarget);
            TestMainForm form = OpenPublishPage();
            Assert.Equal(string.Format(Language.fPublishTo, dir), TestUtil.Find<Label>(form, "lblPublishTo").Text);
            TestUtil.Close(form);
        }

        [Fact]
        public void PublishToAFolderCopiesTheImagesTheCollageAndTheMetadata()
        {
            string album = Path.Combine(dir, "Trip");
            Settings.Instance.PublishTarget = PublishTarget.LocalFile;
            Settings.Instance.FileTargetSettings.TargetDirectory = dir;
            // After the successful publish below, the recovery file is expected not to exist
            // although NeedRecovery was set.
            Settings.Instance.NeedRecovery = true;
            TestMainForm form = TestUtil.OpenWindow();
            form.AddImages(new[] { TestUtil.Jpeg(dir, "a.jpg", 200, 100, Color.Red), TestUtil.Jpeg(dir, "b.jpg", 200, 100, Color.Blue) });
            TestUtil.SelectThumbnail(form, 1, false);
            // Rotating b.jpg right makes its published copy 100 by 200, and the steps log names it
            // in the fRotating text.
            TestUtil.Tool(form, "btRotateRight");
            TestUtil.Press(form, "btNext");
            TestUtil.Find<TextBox>(form, "tbName").Text = "Trip";
            TestUtil.Press(form, "btNext");
            Assert.Equal(Language.Publish, TestUtil.Find<Button>(form, "btNext").Text);

            // An image gone since it was added makes the publish fail.
            File.Delete(Path.Combine(dir, "a.jpg"));
            Publish(form);
            // The message starts with the fUploadFailed text for the target folder and continues
            // with error detail, so only its start is compared; the page stays on Publish and the
            // next press works once the file is back.
            Assert.StartsWith(string.Format(Language.fUploadFailed, dir, ""), form.Messages.Last());
            Assert.Equal(Language.Publish, TestUtil.Title(form));

            TestUtil.Jpeg(dir, "a.jpg", 200, 100, Color.Red);
            Publish(form);
            Assert.Equal(Language.AllDone, TestUtil.Title(form));
            // Ordinal ordering puts the capitalised Thumbnail.jpg before a.jpg; the album holds
            // the collage, both images and metadata.csv.
            Assert.Equal(new[] { "Thumbnail.jpg", "a.jpg", "b.jpg", "metadata.csv" }, Directory.GetFiles(album).Select(Path.GetFileName).OrderBy(f => f, StringComparer.Ordinal));
            using (Image turned = Image.FromFile(Path.Combine(album, "b.jpg")))
                Assert.Equal(new Size(100, 200), turned.Size);
            // Splitting on newlines leaves an empty string after the final one; after the skipped
            // first row, each row's first column is a quoted file name, with Thumbnail.jpg both
            // first and last.
            string[] rows = File.ReadAllText(Path.Combine(album, "metadata.csv")).Split('\n');
            Assert.Equal(new[] { "\"Thumbnail.jpg\"", "\"a.jpg\"", "\"b.jpg\"", "\"Thumbnail.jpg\"", "" }, rows.Skip(1).Select(r => r.Split(',')[0]));
            Assert.Contains(string.Format(Language.fRotating, "b.jpg"), TestUtil.Find<TextBox>(form, "tbSteps").Text);
            Assert.False(File.Exists(Utility.DEFAULT_RECOVERY_FILE));

            // Once published, Next reads Close, and pressing it disposes the window.
            Assert.Equal(Language.Close, TestUtil.Find<Button>(form, "btNext").Text);
            TestUtil.Press(form, "btNext");
            Assert.True(form.IsDisposed);
        }

        [Fact]
        public void PublishByFtpUploadsIntoTheAlbumFolderMadeFirst()
        {
            // Listening on port 0 lets the system pick a free port, which is read and released for
            // the server; another process could take it in between.
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            System.Diagnostics.Process server = TestUtil.Start("/usr/bin/python3", "-m pyftpdlib -i 127.0.0.1 -p " + port + " -w -u ann -P secret -d " + dir);
            try
            {
                // Waits until a TCP connection to the port succeeds, meaning the server is
                // listening.
                TestUtil.Pump(() => { try { new TcpClient("127.0.0.1", port).Close(); return true; } catch (SocketException) { return false; } });
                Settings.Instance.PublishTarget = PublishTarget.Ftp;
                Settings.Instance.FtpTargetSettings.FtpServer = "ftp://127.0.0.1:" + port + "/";
                Settings.Instance.FtpTargetSettings.Username = "ann";
                Settings.Instance.FtpTargetSettings.Password = "secret";

                TestMainForm form = OpenPublishPage();
                Publish(form);
                Assert.Equal(Language.AllDone, TestUtil.Title(form));
                Assert.Equal(new[] { "Thumbnail.jpg", "a.jpg", "b.jpg", "metadata.csv" }, Directory.GetFiles(Path.Combine(dir, "Trip")).Select(Path.GetFileName).OrderBy(f => f, StringComparer.Ordinal));
                TestUtil.Close(form);

                // The folder is there now, and the server refuses to make it again.
                form = OpenPublishPage();
                Publish(form);
                Assert.StartsWith(Language.UnableToCreateTargetDir, form.Messages.Last());
                Assert.Equal(Language.Publish, TestUtil.Title(form));

                // With CreateAlbumDirectory off, files go into the server root, which is dir, so
                // metadata.csv lands there.
                Settings.Instance.FtpTargetSettings.CreateAlbumDirectory = false;
                Publish(form);
                Assert.Equal(Language.AllDone, TestUtil.Title(form));
                Assert.True(File.Exists(Path.Combine(dir, "metadata.csv")));
                TestUtil.Close(form);
            }
            finally
            {
                // Killed in finally so the server does not outlive a failed assertion.
                server.Kill();
            }
        }

        [Fact]
        public void PublishWithoutAWorkingMethodStaysOnThePublishPage()
        {
            TestMainForm form = OpenPublishPage();
            // The target is changed after the page is open and read at each press: None gives
            // PublishMethodNotSelected, Http gives MethodNotImplemented, and neither leaves the
            // page.
            Settings.Instance.PublishTarget = PublishTarget.None;
            TestUtil.Press(form, "btNext");
            Settings.Instance.PublishTarget = PublishTarget.Http;
            TestUtil.Press(form, "btNext");

            Assert.Equal(new[] { Language.PublishMethodNotSelected, Language.MethodNotImplemented }, form.Messages);
            Assert.Equal(Language.Publish, TestUtil.Title(form));
            TestUtil.Close(form);
        }
    }
}
