/*
 * Checks that with the recover box ticked, an album comes back after a restart with its
 * thumbnails, rotation, description and album name, and that with the box off no recovery file is
 * written. Restart reloads the settings as a new start of the program would, and the last check
 * shows the setting behind the box left off.
 */
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using SingaporeUploader.Dialogs;
using SingaporeUploader.Singapore;
using SingaporeUploader.User;
using SingaporeUploader.Utilities;
using Xunit;

namespace SingaporeUploader.Tests
{
    public class RecoveryTests
    {
        [Fact]
        public void AnAlbumSavedByOneWindowComesBackInTheNext()
        {
            TestUtil.FreshStart();
            string dir = TestUtil.NewFolder();
            TestMainForm form = TestUtil.OpenWindow();
            // The box is ticked before any change, so every edit below is expected in the next
            // window.
            TestUtil.Find<CheckBox>(form, "ckRecover").Checked = true;
            form.AddImages(new[] { TestUtil.Jpeg(dir, "a.jpg", 200, 100, Color.Red), TestUtil.Jpeg(dir, "b.jpg", 200, 100, Color.Blue) });
            TestUtil.SelectThumbnail(form, 1, false);
            TestUtil.Tool(form, "btRotateRight");
            TestUtil.Tool(form, "btShowMetaEditor");
            ImageMetaEditor editor = (ImageMetaEditor)form.OwnedForms[0];
            editor.EditingImages[0].ImageDescription = "Pier";
            TestUtil.Press(form, "btNext");
            TestUtil.Find<TextBox>(form, "tbName").Text = "Trip";
            // Going back with Previous, without publishing, still keeps the typed name for
            // recovery.
            TestUtil.Press(form, "btPrevious");
            TestUtil.Close(form);
            TestUtil.Restart();

            form = TestUtil.OpenWindow();
            PictureBox[] thumbnails = TestUtil.Thumbnails(form);
            Assert.Equal(2, thumbnails.Length);
            // Image 1 was turned right once, so its thumbnail from a 200 by 100 source is taller
            // than wide and its Rotation reads 90.
            Assert.True(thumbnails[1].Image.Height > thumbnails[1].Image.Width);
            Assert.Equal("Trip", TestUtil.Find<TextBox>(form, "tbName").Text);
            TestUtil.SelectThumbnail(form, 1, false);
            TestUtil.Tool(form, "btShowMetaEditor");
            ImageInfo recovered = ((ImageMetaEditor)form.OwnedForms[0]).EditingImages[0];
            Assert.Equal("Pier", recovered.ImageDescription);
            Assert.Equal(90, recovered.Rotation);

            // With the item off nothing is written any more.
            TestUtil.Find<CheckBox>(form, "ckRecover").Checked = false;
            // The old file is deleted first, so its absence after adding and rotating shows that
            // these changes wrote nothing.
            File.Delete(Utility.DEFAULT_RECOVERY_FILE);
            form.AddImages(new[] { TestUtil.Jpeg(dir, "c.jpg", 20, 20, Color.Green) });
            TestUtil.Tool(form, "btRotateLeft");
            Assert.False(File.Exists(Utility.DEFAULT_RECOVERY_FILE));
            TestUtil.Close(form);
            TestUtil.Restart();
            // After the restart NeedRecovery is false, matching the box left unticked.
            Assert.False(Settings.Instance.NeedRecovery);
        }
    }
}
