/*
 * Exercises the image page of the main window: adding files, selecting thumbnails by click and
 * Ctrl-click, removing, rotating, and editing name and description in the meta editor. The
 * constructor runs FreshStart and opens a window, and Dispose closes it; xUnit makes a new
 * instance for each test, so each test gets its own window and folder. Images are JPEG files
 * written into that folder, and thumbnails are addressed by the index at which they were added.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using SingaporeUploader.Dialogs;
using SingaporeUploader.i18n;
using SingaporeUploader.Singapore;
using Xunit;

namespace SingaporeUploader.Tests
{
    public class ImagesPageTests : IDisposable
    {
        /// <summary>
        /// Folder for this test's image files; it is set once per instance, so once per test.
        /// </summary>
        private readonly string dir = TestUtil.NewFolder();
        private readonly TestMainForm form;

        public ImagesPageTests()
        {
            TestUtil.FreshStart();
            form = TestUtil.OpenWindow();
        }

        public void Dispose()
        {
            TestUtil.Close(form);
        }

        /// <summary>
        /// The editor is taken as the first form the main window owns, so this relies on it being
        /// the only owned form once the toolbar button is pressed.
        /// </summary>
        private ImageMetaEditor ShowMetaEditor()
        {
            TestUtil.Tool(form, "btShowMetaEditor");
            return (ImageMetaEditor)form.OwnedForms[0];
        }

        [Fact]
        public void AddSkipsNonImagesAndDuplicatesAndReadsTheExif()
        {
            // Pressing Next with no images stays on the add page and shows exactly one message,
            // AddSomeImages.
            TestUtil.Press(form, "btNext");
            Assert.Equal(new[] { Language.AddSomeImages }, form.Messages);
            Assert.Equal(Language.AddImages, TestUtil.Title(form));

            string photo = TestUtil.Jpeg(dir, "harbour_view.jpg", 320, 240, Color.Teal);
            // Writes make, model, date, aperture and ISO tags into the JPEG; the assertions at the
            // end expect them back in the ImageInfo fields.
            TestUtil.Exif(photo, "-Make=Canon -Model=\"EOS 5D\" -ModifyDate=\"2010:05:03 14:22:09\" -FNumber=2.8 -ISO=200");
            string text = Path.Combine(dir, "notes.txt");
            File.WriteAllText(text, "no image");

            // Of the three paths only the first photo is added: the text file is skipped as not an
            // image and the repeated photo as a duplicate, giving one thumbnail.
            form.AddImages(new[] { photo, text, photo });
            Assert.Single(TestUtil.Thumbnails(form));
            Assert.Equal(string.Format(Language.fItems, 1), TestUtil.Status(form));
            // When no path in a batch can be added (a non-image and an already added photo), the
            // window reports UnableToAddImages.
            form.AddImages(new[] { text, photo });
            Assert.Equal(Language.UnableToAddImages, form.Messages.Last());

            TestUtil.SelectThumbnail(form, 0, false);
            ImageInfo image = ShowMetaEditor().EditingImages[0];
            Assert.Equal("harbour_view.jpg", image.FileName);
            // The name is the file name without extension and with underscores turned into spaces:
            // harbour_view.jpg gives "harbour view".
            Assert.Equal("harbour view", image.ImageName);
            Assert.Equal("Canon, EOS 5D", image.CameraInfo);
            DateTime taken = new DateTime(2010, 5, 3, 14, 22, 9);
            // Make and model are joined by a comma and a space, and the date is expected in the
            // current culture's long date plus short time, so this holds on any locale.
            Assert.Equal(taken.ToLongDateString() + " " + taken.ToShortTimeString(), image.DateTaken);
            Assert.Equal("2.8", image.LensInfo);
            Assert.Equal("200", image.FilmInfo);
        }

        private void AddPhotos()
        {
            form.AddImages(new[] {
                TestUtil.Jpeg(dir, "a.jpg", 200, 100, Color.Red),
                TestUtil.Jpeg(dir, "b.jpg", 200, 100, Color.Green),
                TestUtil.Jpeg(dir, "c.jpg", 200, 100, Color.Blue) });
        }

        [Fact]
        public void ClickCtrlClickAndAClickOnTheEmptyAreaSelect()
        {
            AddPhotos();
            ImageMetaEditor editor = ShowMetaEditor();
            PictureBox[] thumbnails = TestUtil.Thumbnails(form);

            // A plain click on 0 and then on 1 leaves only 1 selected, and a Ctrl-click on 2 adds
            // it, so two of three are selected: b.jpg and c.jpg.
            TestUtil.SelectThumbnail(form, 0, false);
            TestUtil.SelectThumbnail(form, 1, false);
            TestUtil.SelectThumbnail(form, 2, true);
            Assert.Equal(string.Format(Language.fItemsSelected, 2, 3), TestUtil.Status(form));
            Assert.Equal(new[] { "b.jpg", "c.jpg" }, editor.EditingImages.Select(i => i.FileName));
            Assert.NotEqual(Color.Red, thumbnails[0].BackColor);
            // A selected thumbnail gets a red back colour; one left out of the selection does not.
            Assert.Equal(Color.Red, thumbnails[1].BackColor);

            // A Ctrl-click on an already selected thumbnail takes it out, leaving only c.jpg.
            TestUtil.SelectThumbnail(form, 1, true);
            Assert.Equal(new[] { "c.jpg" }, editor.EditingImages.Select(i => i.FileName));

            // A click on the empty panel clears the selection: the status falls back to the plain
            // item count and the editor shows NothingSelected.
            TestUtil.Click(TestUtil.Find<Panel>(form, "flpImages"));
            Assert.Equal(string.Format(Language.fItems, 3), TestUtil.Status(form));
            Assert.Null(editor.EditingImages);
            Assert.Equal(Language.NothingSelected, editor.image_name_lbl.Text);
        }

        [Fact]
        public void RemoveTakesTheSelectedImagesOut()
        {
            AddPhotos();
            TestUtil.SelectThumbnail(form, 0, false);
            TestUtil.SelectThumbnail(form, 2, true);
            // Thumbnail 1 is the one left unselected, so after removal it must be the only
            // thumbnail left, the very same PictureBox.
            PictureBox kept = TestUtil.Thumbnails(form)[1];

            TestUtil.Tool(form, "btRemove");
            Assert.Equal(new[] { kept }, TestUtil.Thumbnails(form));
            Assert.Equal(string.Format(Language.fItems, 1), TestUtil.Status(form));

            // A removed image can be added again.
            form.AddImages(new[] { Path.Combine(dir, "a.jpg") });
            // Two thumbnails show that removing a.jpg also dropped it from the duplicate check.
            Assert.Equal(2, TestUtil.Thumbnails(form).Length);
        }

        [Fact]
        public void RotateTurnsTheSelectedThumbnailsAndResetTurnsThemBack()
        {
            AddPhotos();
            TestUtil.SelectThumbnail(form, 0, false);
            TestUtil.SelectThumbnail(form, 1, true);
            ImageInfo[] selected = ShowMetaEditor().EditingImages;
            PictureBox[] thumbnails = TestUtil.Thumbnails(form);

            // Right adds 90 degrees to each selected image; thumbnail 0 turns taller than wide,
            // while unselected 2 stays wide like its 200 by 100 source.
            TestUtil.Tool(form, "btRotateRight");
            Assert.Equal(new[] { 90, 90 }, selected.Select(i => i.Rotation));
            Assert.True(thumbnails[0].Image.Height > thumbnails[0].Image.Width);
            Assert.True(thumbnails[2].Image.Height < thumbnails[2].Image.Width);

            // Two left turns from 90 give 270, not -90, so the angle wraps instead of going
            // negative.
            TestUtil.Tool(form, "btRotateLeft");
            TestUtil.Tool(form, "btRotateLeft");
            Assert.Equal(new[] { 270, 270 }, selected.Select(i => i.Rotation));
            TestUtil.SelectThumbnail(form, 0, false);
            // Only image 0 is selected now, so one more left turn takes it from 270 to 180 and its
            // thumbnail is wide again.
            TestUtil.Tool(form, "btRotateLeft");
            Assert.Equal(180, selected[0].Rotation);
            Assert.True(thumbnails[0].Image.Height < thumbnails[0].Image.Width);

            // Only image 0 is selected, yet image 1 also returns to 0, so reset acts on every
            // image, not just the selection.
            TestUtil.Tool(form, "btResetRotations");
            Assert.Equal(new[] { 0, 0 }, selected.Select(i => i.Rotation));
            Assert.True(thumbnails[1].Image.Height < thumbnails[1].Image.Width);
        }

        [Fact]
        public void TheMetaEditorEditsNameAndDescriptionOfTheSelection()
        {
            AddPhotos();
            ImageMetaEditor editor = ShowMetaEditor();
            Assert.True(editor.Visible);
            // The editor opens against the main window's right edge.
            Assert.Equal(form.Right, editor.Left);

            TestUtil.SelectThumbnail(form, 0, false);
            ImageInfo first = editor.EditingImages[0];
            // A click on the name label starts a name edit; EndImageMetaEdit(true) stores the text
            // in the image and shows it on the label.
            TestUtil.Click(editor.image_name_lbl);
            editor.image_name_edit.Text = "Harbour";
            editor.EndImageMetaEdit(true);
            Assert.Equal("Harbour", first.ImageName);
            Assert.Equal("Harbour", editor.image_name_lbl.Text);

            TestUtil.SelectThumbnail(form, 1, true);
            // With two images selected, a click on the name label starts no edit, while a
            // description edit is applied to both selected images.
            TestUtil.Click(editor.image_name_lbl);
            Assert.False(editor.IsNameEditing);
            TestUtil.Click(editor.image_desc_lbl);
            editor.image_desc_edit.Text = "At dusk";
            editor.EndImageMetaEdit(true);
            Assert.Equal(new[] { "At dusk", "At dusk" }, editor.EditingImages.Select(i => i.ImageDescription));

            TestUtil.Click(editor.image_desc_lbl);
            editor.image_desc_edit.Text = "dropped";
            // Ending with false drops the typed text and keeps the earlier description.
            editor.EndImageMetaEdit(false);
            Assert.Equal("At dusk", first.ImageDescription);

            // Closing hides the editor without disposing it.
            editor.Close();
            Assert.False(editor.Visible);
            Assert.False(editor.IsDisposed);
        }
    }
}
