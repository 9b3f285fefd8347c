/*
 * Static helpers shared by the uploader's dialogs: XML saving and loading, checks on paths and
 * image extensions, replacing PictureBox images, a connectivity check through wininet, and image
 * rotation. RotateLossles rewrites a file through a GDI+ encoder transformation into a temporary
 * JPEG, using GetCodecInfo to pick the encoder from the source's extension. DegreeToRotateFlip
 * converts the app's degree values for turning images in memory. RotateImage draws an image at any
 * angle into a new bitmap just large enough to hold it.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using System.Drawing;
using System.Windows.Forms;
using System.Drawing.Imaging;
using SingaporeUploader.Properties;

namespace SingaporeUploader.Utilities
{
    public sealed class Utility
    {
        /// <summary>
        /// These paths are resolved once, when the class is first used, under the per-user
        /// application data folder.
        /// </summary>
        public static string DEFAULT_SETTINGS_FILE = Path.Combine(Application.UserAppDataPath, "User.settings");
        public static string DEFAULT_RECOVERY_FILE = Path.Combine(Application.UserAppDataPath, "Recovery.xml");
        public static string DEBUG_FILE_PATH = Path.Combine(Application.UserAppDataPath, "Debug.txt");

        public Utility() { }
        [System.Runtime.InteropServices.DllImport("wininet.dll")]
        private extern static bool InternetGetConnectedState(out int Description, int ReservedValue);

        public delegate bool IsInternetConnectedDelegate();

        public enum Rotation { Zero = 0, Ninety = 90, OneEighty = 180, TwoSeventy = 270 };

        /// <summary>
        /// Writes to a temporary file and copies it over the target only once serialization has
        /// succeeded, so an exception partway through leaves any existing target unchanged.
        /// </summary>
        public static void Serialize<T>(T instance, string fileName) where T : class {
            string tempFile = Path.GetTempFileName();
            using (FileStream fs = new FileStream(tempFile, FileMode.Create, FileAccess.Write)) {
                XmlSerializer xs = new XmlSerializer(typeof(T));
                xs.Serialize(fs, instance);
                fs.Flush();
            }
            File.Copy(tempFile, fileName, true);
            File.Delete(tempFile);
        }

        /// <summary>
        /// Throws when the file is missing or its XML does not match the shape of T.
        /// </summary>
        public static T DeSerialize<T>(string fileName) where T : class {
            object obj;
            using (FileStream fs = new FileStream(fileName, FileMode.Open, FileAccess.Read)) {
                XmlSerializer xs = new XmlSerializer(typeof(T));
                obj = xs.Deserialize(fs);
            }
            return obj as T;
        }

        /// <summary>
        /// Only characters are checked: any one invalid character fails the path, and an empty
        /// string passes.
        /// </summary>
        public static bool IsValidPath(string path) {
            foreach (char chr in Path.GetInvalidPathChars())
                if (path.IndexOf(chr) >= 0)
                    return false;
            return true;
        }

        public static bool IsValidFileName(string path) {
            foreach (char chr in Path.GetInvalidFileNameChars())
                if (path.IndexOf(chr) >= 0)
                    return false;
            return true;
        }

        public static readonly string[] IMAGE_EXTENSIONS = new string[] { ".jpg", ".jpeg", ".png", ".gif", ".tiff", ".bmp", ".exif", ".wmf", ".emf" };

        /// <summary>
        /// Decides by the extension alone and ignores case, so photo.JPG passes and the file's
        /// content is never read.
        /// </summary>
        public static bool IsValidImage(string path) {
            foreach (string ext in IMAGE_EXTENSIONS) {
                if (path.EndsWith(ext, StringComparison.OrdinalIgnoreCase))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// The control owns its image: the previous image is disposed before the new one is
        /// assigned, so callers must not use an image after it has been replaced.
        /// </summary>
        public static void SetImage(PictureBox control, Image image) {
            if (control.Image != null)
            {
                control.Image.Dispose();
                control.Image = null;
            }
            control.Image = image;
        }

        /// <summary>
        /// Returns the wininet result and discards the connection-type flags written to value.
        /// </summary>
        public static bool IsInternetConnected() {
            int value;
            return InternetGetConnectedState(out value, 0);
        }

        /// <summary>
        /// Returns the path to use next: the unchanged input for Zero, otherwise a new GUID-named
        /// .jpg in the temp folder, which the caller then owns; the source file itself is not
        /// written.
        /// </summary>
        public static string RotateLossles(string fileName, Rotation rotation)
        {
            EncoderValue val = EncoderValue.TransformRotate90;
            switch (rotation)
            {
                case Rotation.Zero: return fileName;
                case Rotation.Ninety: val = EncoderValue.TransformRotate90; break;
                case Rotation.OneEighty: val = EncoderValue.TransformRotate180; break;
                case Rotation.TwoSeventy: val = EncoderValue.TransformRotate270; break;
                // This branch is reached only when a number outside the four named values is cast
                // to Rotation.
                default: throw new ArgumentException("Invalid enum value");
            }

            Encoder enc = Encoder.Transformation;
            EncoderParameters ep = new EncoderParameters(1);
            ImageCodecInfo codec = GetCodecInfo(Path.GetExtension(fileName));
          
            Image img = Image.FromFile(fileName);
            string newFilePath = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString() + ".jpg");
            // The encoder value is passed as a long, the type that the Transformation parameter
            // carries.
            EncoderParameter param = new EncoderParameter(enc, (long)val);
            ep.Param[0] = param;
            // libgdiplus under Mono ignores the transformation parameter, so there the image is
            // turned before it is saved.
            if (Type.GetType("Mono.Runtime") != null)
                img.RotateFlip(DegreeToRotateFlip((int)rotation));
            try {
                img.Save(newFilePath, codec, ep);
            } finally {
                // Image.FromFile keeps the source file locked until disposed, so disposal must
                // follow the save, failed or not, before the caller can replace or delete the source.
                img.Dispose();
            }
            img = null;
            
            return newFilePath;
        }

        /// <summary>
        /// Each encoder's FilenameExtension lists patterns such as *.JPG;*.JPEG, so a
        /// case-insensitive substring match finds the first encoder that mentions ext; .jpg gives
        /// the JPEG encoder, and null is returned when no encoder matches.
        /// </summary>
        private static ImageCodecInfo GetCodecInfo(string ext)
        {
            ImageCodecInfo[] info = ImageCodecInfo.GetImageEncoders();
            for (int i = 0; i < info.Length; ++i)
            {
                if (info[i].FilenameExtension.IndexOf(ext, StringComparison.CurrentCultureIgnoreCase) >= 0)
                {
                    return info[i];
                }
            }
            return null;
        }

        /// <summary>
        /// Only exactly 90, 180 or 270 map to a clockwise turn; any other value, such as 0, -90 or
        /// 450, gives no rotation.
        /// </summary>
        public static RotateFlipType DegreeToRotateFlip(int deg) {
            if (deg == 90) {
                return RotateFlipType.Rotate90FlipNone;
            } else if (deg == 180) {
                return RotateFlipType.Rotate180FlipNone;
            } else if (deg == 270) {
                return RotateFlipType.Rotate270FlipNone;
            }
            return RotateFlipType.RotateNoneFlipNone;
        }

        /// <summary>
        /// Returns a new bitmap that the caller must dispose and only reads the source; the parts
        /// of the box outside the turned image stay transparent.
        /// </summary>
        public static Bitmap RotateImage(Image image, float angle) {
            if (image == null)
                throw new ArgumentNullException("image");

            double w = image.Width, h = image.Height;
            double radians = angle * (Math.PI / 180.0);
            double radians2 = radians;

            while (radians2 < 0) radians2 += (Math.PI * 2);
            double w1, w2, h1, h2;
            // In the first and third quadrants the image's width and height project onto the box
            // directly; in the second and fourth quadrants their roles swap.
            if (radians2 >= 0 && radians2 < Math.PI / 2 || radians2 >= Math.PI && radians2 < Math.PI * 1.5) {
                w1 = Math.Abs(Math.Cos(radians2)) * w;
                w2 = Math.Abs(Math.Sin(radians2)) * w;

                h1 = Math.Abs(Math.Cos(radians2)) * h;
                h2 = Math.Abs(Math.Sin(radians2)) * h;
            } else {
                w1 = Math.Abs(Math.Sin(radians2)) * h;
                w2 = Math.Abs(Math.Cos(radians2)) * h;

                h1 = Math.Abs(Math.Sin(radians2)) * w;
                h2 = Math.Abs(Math.Cos(radians2)) * w;
            }

            // Bounding box of the turned rectangle: a 100x50 image turned 90 degrees needs a box
            // about 50 wide and 100 high.
            double wres = w1 + h2, hres = h1 + w2;

            int width = (int)Math.Ceiling(wres);
            int height = (int)Math.Ceiling(hres);

            Bitmap img = new Bitmap(width, height);
            using (var g = Graphics.FromImage(img)) {
                Point[] points;

                // DrawImage takes the destinations of the source's upper-left, upper-right and
                // lower-left corners, and each quadrant places these three corners on different
                // edges of the box. At 90 degrees the upper-left corner goes to the top-right
                // point (50, 0), which turns the image clockwise.
                if (radians2 >= 0 && radians2 < Math.PI / 2) {
                    points = new Point[] { new Point((int)h2, 0), new Point(width, (int)w2), new Point(0, (int)h1) };
                } else if (radians2 >= Math.PI / 2 && radians2 < Math.PI) {
                    points = new Point[] { new Point(width, (int)w2), new Point((int)w1, height), new Point((int)h2, 0) };
                } else if (radians2 >= Math.PI && radians2 < Math.PI * 1.5) {
                    points = new Point[] { new Point((int)w1, height), new Point(0, (int)h1), new Point(width, (int)w2) };
                } else {
                    points = new Point[] { new Point(0, (int)h1), new Point((int)h2, 0), new Point((int)w1, height) };
                }
                
               g.DrawImage(image,points);
            }
            return img;
        }

        public static void SetFormIcon(Form form) {
            form.Icon = Resources.App;
        }
    }
}
