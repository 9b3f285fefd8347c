/*
 * Tests the uploader's rules by calling its code directly, with no window shown. Non-public
 * members, the EXIF date parser and a control's OnPaint, are reached through reflection. CSV
 * output is checked one column at a time against literal rows. Image checks draw solid-colour
 * bitmaps or JPEGs and then read back sizes or single pixels. Each test instance gets its own
 * temporary folder for the files it writes.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using SingaporeUploader.i18n;
using SingaporeUploader.Singapore;
using SingaporeUploader.Utilities;
using Xunit;

namespace SingaporeUploader.Tests
{
    public class RulesTests
    {
        /// <summary>
        /// xUnit builds a new instance for every test, so each test writes its p0.jpg and wide.jpg
        /// into a folder of its own.
        /// </summary>
        private readonly string dir = TestUtil.NewFolder();

        private static string ParseExifDate(string date)
        {
            // GetMethod returns null if the private ParseExifDate is renamed, and the test then
            // fails on Invoke rather than on an assertion.
            return (string)typeof(ImageInfo).GetMethod("ParseExifDate", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(new ImageInfo(), new object[] { date });
        }

        [Fact]
        public void ExifDatesOfTheExpectedShapeAreParsedAndOthersKept()
        {
            DateTime taken = new DateTime(2010, 5, 3, 14, 22, 9);
            // The expected text is built from the local long date and short time, so the check
            // follows the machine's culture rather than a fixed string.
            Assert.Equal(taken.ToLongDateString() + " " + taken.ToShortTimeString(), ParseExifDate("2010:05:03 14:22:09"));
            // Each kept value breaks the "yyyy:MM:dd HH:mm:ss" shape in one way: no time, dashes,
            // no seconds, month 13, or a letter in the hour. Each is returned unchanged.
            foreach (string kept in new[] { "2010:05:03", "2010-05-03 14:22:09", "2010:05:03 14:22", "2010:13:03 14:22:09", "2010:05:03 aa:22:09" })
                Assert.Equal(kept, ParseExifDate(kept));
        }

        [Fact]
        public void ToCsvWritesAllColumnsOrOnlyTheGalleryOnes()
        {
            ImageInfo image = new ImageInfo() { FileName = "a.jpg", ImageName = "A", LensInfo = "2.8", DigitalManipulation = "none" };
            StringBuilder gallery = new StringBuilder();
            image.ToCSV(gallery, true);

            // The gallery form fills unset fields with empty quotes, adds the "__nobody__" and "0"
            // columns, and ends in a bare comma with no line break.
            Assert.Equal("\"a.jpg\",\"\",\"__nobody__\",\"\",\"0\",\"\",\"A\",\"\",\"\",\"\",\"\",\"\",\"\",", gallery.ToString());
            string row = image.ToCSV();
            // Counting commas matches the header only while no value contains a comma.
            Assert.Equal(ImageInfo.CSV_HEADER.Split(',').Length, row.Split(',').Length);
            Assert.EndsWith("\"2.8\",\"\",\"\",\"none\"" + Environment.NewLine, row);

            // A quote inside a value is doubled, so the value stays in its own column.
            image.ImageDescription = "The \"best\" one";
            Assert.Contains(",\"The \"\"best\"\" one\",", image.ToCSV());
        }

        private Album AlbumOf(int images)
        {
            Album album = new Album() { Name = "Trip", Summary = "Sea", Artist = "Ann" };
            for (int i = 0; i < images; i++)
            {
                // Every image is also listed as a thumbnail, so the thumbnail count equals the
                // number of images asked for.
                string file = TestUtil.Jpeg(dir, "p" + i + ".jpg", 200, 150, Color.Orange);
                album.Images.Add(new ImageInfo(file) { FileName = "p" + i + ".jpg" });
                album.Thumbnails.Add(file);
            }
            return album;
        }

        [Fact]
        public void SaveCsvUsesASingleThumbnailAsItIs()
        {
            Album album = AlbumOf(1);
            string[] rows = File.ReadAllText(album.SaveCSV()).Split('\n');

            Assert.Equal(new[] { ImageInfo.CSV_HEADER }, rows.Take(1));
            // Row 1 is the album row, with the album's name, artist and summary placed in image
            // columns. With one thumbnail it names the image itself.
            Assert.StartsWith("\"p0.jpg\",\"\",\"__nobody__\",\"\",\"0\",\"\",\"Trip\",\"Ann\",\"\",\"\",\"\",\"Sea\",", rows[1]);
            Assert.StartsWith("\"p0.jpg\"", rows[2]);
            // Four pieces: the header, the album row, the image row, and the empty piece after the
            // final line break.
            Assert.Equal(4, rows.Length);
            Assert.Single(album.Images);
        }

        [Fact]
        public void SaveCsvBuildsACollageForSeveralThumbnails()
        {
            Album album = AlbumOf(2);
            string[] rows = File.ReadAllText(album.SaveCSV()).Split('\n');

            // With two thumbnails, the album row points at a generated Thumbnail.jpg, and SaveCSV
            // appends that collage as a third image with its own row.
            Assert.StartsWith("\"Thumbnail.jpg\"", rows[1]);
            Assert.StartsWith("\"Thumbnail.jpg\",\"\",\"__nobody__\",\"\",\"0\",\"\",\"Album Thumbnail\",\"Ann\"", rows[4]);
            Assert.Equal(3, album.Images.Count);
            using (Image collage = Image.FromFile(album.Images[2].ImageFile))
                Assert.Equal(new Size(800, 600), collage.Size);

            // Saving again replaces the collage row instead of adding another one.
            Assert.Equal(rows, File.ReadAllText(album.SaveCSV()).Split('\n'));
            Assert.Equal(3, album.Images.Count);
        }

        [Fact]
        public void FittingScalesInsideOrCoversTheContainer()
        {
            // Scaling keeps the aspect ratio and fits inside: 400x300 into 100x100 uses factor
            // 0.25, which gives 100x75.
            Assert.Equal(new Size(100, 75), Helpers.FitImageScale(new Size(400, 300), new Size(100, 100)));
            Assert.Equal(new Size(75, 100), Helpers.FitImageScale(new Size(300, 400), new Size(100, 100)));
            // A 10x10 image is enlarged to fill 50x50, so fitting scales up as well as down.
            Assert.Equal(new Size(50, 50), Helpers.FitImageScale(new Size(10, 10), new Size(50, 50)));
            // Cropping covers the container: 400x300 scaled by 100/300 becomes about 133x100, so
            // the width overflows.
            Assert.Equal(new Size(133, 100), Helpers.FitImageCrop(new Size(400, 300), new Size(100, 100)));
            Assert.Equal(new Size(100, 133), Helpers.FitImageCrop(new Size(300, 400), new Size(100, 100)));
            // The crop is centred on the rectangle: 3 + (94 - 50) / 2 = 25 on each axis.
            Assert.Equal(new Rectangle(25, 25, 50, 50), Helpers.GetCenterCrop(new Rectangle(3, 3, 94, 94), new Size(50, 50)));
        }

        [Fact]
        public void TheMosaicWidensTheCellsOfItsLastRow()
        {
            Color[] colors = { Color.Red, Color.Lime, Color.Blue, Color.Yellow, Color.Magenta };
            Image[] images = colors.Select(c => { Bitmap b = new Bitmap(200, 200); using (Graphics g = Graphics.FromImage(b)) g.Clear(c); return (Image)b; }).ToArray();

            using (Bitmap mosaic = (Bitmap)Helpers.GetThumbnail(images, new Size(300, 200)))
            {
                // Five cells in 300x200 make a top row of three cells 100 wide (centres 50, 150,
                // 250) and a last row of two cells 150 wide (centres 75, 225), each row 100 tall.
                Point[] centres = { new Point(50, 50), new Point(150, 50), new Point(250, 50), new Point(75, 150), new Point(225, 150) };
                Assert.Equal(colors.Select(c => c.ToArgb()), centres.Select(p => mosaic.GetPixel(p.X, p.Y).ToArgb()));
            }
            // An empty image array ends in DivideByZeroException, and the test pins that.
            Assert.Throws<DivideByZeroException>(() => Helpers.GetThumbnail(new Image[0], new Size(300, 200)));
        }

        [Fact]
        public void TheEmptyDropAreaWrapsItsHintInsideItselfAndLeavesThePaintGraphicsUsable()
        {
            CustomFlowLayoutPanel panel = new CustomFlowLayoutPanel() { Size = new Size(120, 200), NoItemsText = Language.DropImagesToAdd };
            using (Bitmap bitmap = new Bitmap(400, 200))
            {
                using (Graphics g = Graphics.FromImage(bitmap))
                {
                    g.Clear(Color.Black);
                    // OnPaint is protected, so it is invoked by reflection with a PaintEventArgs
                    // that draws onto the bitmap.
                    typeof(Control).GetMethod("OnPaint", BindingFlags.NonPublic | BindingFlags.Instance)
                        .Invoke(panel, new object[] { new PaintEventArgs(g, new Rectangle(Point.Empty, panel.Size)) });
                    // Drawing after the paint would throw if the paint had disposed the Graphics
                    // or left it unusable.
                    g.FillRectangle(Brushes.Black, 0, 0, 1, 1);
                }
                // Walks the 120x200 panel area in row order. A red channel above 127 marks hint
                // text against the black background.
                Assert.Contains(Enumerable.Range(0, 120 * 200), i => bitmap.GetPixel(i % 120, i / 120).R > 127);
                // Nothing may be drawn right of the panel's width, which shows the hint wraps
                // instead of running off.
                for (int x = panel.Width; x < bitmap.Width; x++)
                    for (int y = 0; y < bitmap.Height; y++)
                        Assert.Equal(Color.Black.ToArgb(), bitmap.GetPixel(x, y).ToArgb());
            }
        }

        [Fact]
        public void DegreesMapToRotationsAndOthersToNone()
        {
            Assert.Equal(RotateFlipType.Rotate90FlipNone, Utility.DegreeToRotateFlip(90));
            Assert.Equal(RotateFlipType.Rotate180FlipNone, Utility.DegreeToRotateFlip(180));
            Assert.Equal(RotateFlipType.Rotate270FlipNone, Utility.DegreeToRotateFlip(270));
            // Only 90, 180 and 270 map to a turn. Angles are not normalised, so 360 and -90 give
            // no rotation.
            Assert.Equal(RotateFlipType.RotateNoneFlipNone, Utility.DegreeToRotateFlip(360));
            Assert.Equal(RotateFlipType.RotateNoneFlipNone, Utility.DegreeToRotateFlip(-90));
        }

        [Fact]
        public void RotateLosslesWritesATurnedTempCopy()
        {
            string file = TestUtil.Jpeg(dir, "wide.jpg", 64, 32, Color.Navy);
            // Rotation.Zero returns the source path itself, and no copy is written.
            Assert.Equal(file, Utility.RotateLossles(file, Utility.Rotation.Zero));

            string turned = Utility.RotateLossles(file, Utility.Rotation.Ninety);
            Assert.NotEqual(file, turned);
            using (Image copy = Image.FromFile(turned))
                Assert.Equal(new Size(32, 64), copy.Size);
            using (Image source = Image.FromFile(file))
                Assert.Equal(new Size(64, 32), source.Size);
            // 45 is cast into Rotation but is not one of its handled values, so ArgumentException
            // is expected.
            Assert.Throws<ArgumentException>(() => Utility.RotateLossles(file, (Utility.Rotation)45));
        }

        [Fact]
        public void SerializeRoundTripsAnAlbum()
        {
            string file = Path.Combine(dir, "album.xml");
            Album album = AlbumOf(1);
            // Rotation and description are set away from their defaults so the round trip proves
            // both are written and read.
            album.Images[0].Rotation = 270;
            album.Images[0].ImageDescription = "Pier";
            Utility.Serialize(album, file);

            Album back = Utility.DeSerialize<Album>(file);
            Assert.Equal("Trip", back.Name);
            Assert.Equal(270, back.Images[0].Rotation);
            Assert.Equal("Pier", back.Images[0].ImageDescription);
            Assert.Equal(album.Images[0].ImageFile, back.Images[0].ImageFile);
        }
    }
}
