/*
 * Holds one image's metadata as string properties that raise change notifications, and writes it
 * as a quoted CSV row. Rows are filled either from EXIF data in a Bitmap via ExtractExif, which
 * also derives the names from the file path, or through ThumbnailMetaData for a generated album
 * collage. ToCSV emits the fields in the same order as CSV_HEADER, optionally cut to the first 13
 * columns for an album row. ImageFile holds the local path, while FileName is the name written
 * into the CSV.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Text;
using SingaporeUploader.Properties;
using Goheer.EXIF;
using System.IO;
using System.Windows.Forms;
using Elvotix.Zentevik.Fx.Observables;

namespace SingaporeUploader.Singapore {
    [Serializable]
    public class ImageInfo : ObservableObject {

        /// <summary>
        /// Text fields start empty rather than null, so ToCSV writes a quoted value for each until
        /// something assigns null.
        /// </summary>
        private string fileName = "";
        private string thumbnail = "";
        /// <summary>
        /// Owner and permission defaults written for any row that does not set them.
        /// </summary>
        private string owner = "__nobody__";
        private string groups="";
        private string permissions = "0";
        private string categories = "";
        private string imageName = "";
        private string artistName = "";
        private string artistEmail = "";
        private string copyright = "";
        private string imageDescription = "";
        private string imageLocation = "";
        private string dateTaken = "";
        private string cameraInfo = "";
        private string lensInfo = "";
        private string filmInfo = "";
        private string darkroomManipulation = "";
        private string digitalManipulation = "";

        public string FileName {
            get {
                return fileName;
            }
            set {
                fileName = value;
                OnPropertyChanged("FileName");
            }
        }

        public string Thumbnail {
            get {
                return thumbnail;
            }
            set {
                thumbnail = value;
                OnPropertyChanged("Thumbnail");
            }
        }

        public string Owner {
            get {
                return owner;
            }
            set {
                owner = value;
                OnPropertyChanged("Owner");
            }
        }

        public string Groups {
            get {
                return groups;
            }
            set {
                groups = value;
                OnPropertyChanged("Groups");
            }
        }

        public string Permissions {
            get {
                return permissions;
            }
            set {
                permissions = value;
                OnPropertyChanged("Permissions");
            }
        }

        public string Categories {
            get {
                return categories;
            }
            set {
                categories = value;
                OnPropertyChanged("Categories");
            }
        }

        public string ImageName {
            get {
                return imageName;
            }
            set {
                imageName = value;
                OnPropertyChanged("ImageName");
            }
        }

        public string ArtistName {
            get {
                return artistName;
            }
            set {
                artistName = value;
                OnPropertyChanged("ArtistName");
            }
        }

        public string ArtistEmail {
            get {
                return artistEmail;
            }
            set {
                artistEmail = value;
                OnPropertyChanged("ArtistEmail");
            }
        }

        public string Copyright {
            get {
                return copyright;
            }
            set {
                copyright = value;
                OnPropertyChanged("Copyright");
            }
        }

        public string ImageDescription {
            get {
                return imageDescription;
            }
            set {
                imageDescription = value;
                OnPropertyChanged("ImageDescription");
            }
        }

        public string ImageLocation {
            get {
                return imageLocation;
            }
            set {
                imageLocation = value;
                OnPropertyChanged("ImageLocation");
            }
        }

        public string DateTaken {
            get {
                return dateTaken;
            }
            set {
                dateTaken = value;
                OnPropertyChanged("DateTaken");
            }
        }

        public string CameraInfo {
            get {
                return cameraInfo;
            }
            set {
                cameraInfo = value;
                OnPropertyChanged("CameraInfo");
            }
        }

        public string LensInfo {
            get {
                return lensInfo;
            }
            set {
                lensInfo = value;
                OnPropertyChanged("LensInfo");
            }
        }

        public string FilmInfo {
            get {
                return filmInfo;
            }
            set {
                filmInfo = value;
                OnPropertyChanged("FilmInfo");
            }
        }

        public string DarkroomManipulation {
            get {
                return darkroomManipulation;
            }
            set {
                darkroomManipulation = value;
                OnPropertyChanged("DarkroomManipulation");
            }
        }

        public string DigitalManipulation {
            get {
                return digitalManipulation;
            }
            set {
                digitalManipulation = value;
                OnPropertyChanged("DigitalManipulation");
            }
        }


        public ImageInfo() {
        }


        /// <summary>
        /// Sets the backing field directly, so no ImageFile change notification is raised; FileName
        /// and the other fields stay at their defaults.
        /// </summary>
        public ImageInfo(string imageFile) {
            this.imageFile = imageFile;
        }

        /// <summary>
        /// Reads EXIF during construction; a failed read is swallowed inside ExtractExif, leaving
        /// the remaining fields at their defaults.
        /// </summary>
        public ImageInfo(string imageFile, ref Bitmap image) {
            this.imageFile = imageFile;
            ExtractExif(ref image);
        }


        /// <summary>
        /// Returns one full 18-column row ending with Environment.NewLine.
        /// </summary>
        public string ToCSV() {
            StringBuilder builder = new StringBuilder();
            ToCSV(builder, false);
            builder.Append(Environment.NewLine);
            return builder.ToString();
        }

        /// <summary>
        /// Values are wrapped in quotes, and a quote inside a value is doubled as CSV escapes it.
        /// With gallery true only the first 13 columns are written, each followed by a trailing
        /// comma.
        /// </summary>
        public void ToCSV(StringBuilder builder, bool gallery) {
            // Each column ends with a comma except the last, so a full row has exactly the 18
            // values named in CSV_HEADER.
            builder.Append("\"" + Escape(fileName) + "\",");
            builder.Append("\"" + Escape(thumbnail) + "\",");
            builder.Append("\"" + Escape(owner) + "\",");
            builder.Append("\"" + Escape(groups) + "\",");
            builder.Append("\"" + Escape(permissions) + "\",");
            builder.Append("\"" + Escape(categories) + "\",");
            builder.Append("\"" + Escape(imageName) + "\",");
            builder.Append("\"" + Escape(artistName) + "\",");
            builder.Append("\"" + Escape(artistEmail) + "\",");
            builder.Append("\"" + Escape(copyright) + "\",");
            builder.Append("\"" + Escape(imageDescription) + "\",");
            builder.Append("\"" + Escape(imageLocation) + "\",");
            builder.Append("\"" + Escape(dateTaken) + "\",");
            if (gallery) return;
            builder.Append("\"" + Escape(cameraInfo) + "\",");
            builder.Append("\"" + Escape(lensInfo) + "\",");
            builder.Append("\"" + Escape(filmInfo) + "\",");
            builder.Append("\"" + Escape(darkroomManipulation) + "\",");
            builder.Append("\"" + Escape(digitalManipulation) + "\"");
        }

        /// <summary>
        /// Doubles each quote, so a"b becomes a""b. Null is returned as null, and concatenating
        /// that in ToCSV yields an empty quoted value "".
        /// </summary>
        private static string Escape(string value) {
            return value == null ? null : value.Replace("\"", "\"\"");
        }

        public static ImageInfo ThumbnailMetaData(string localFileName, string fileName, ImageInfo album) {
            return new ImageInfo() {
                ImageName = "Album Thumbnail",
                ImageFile = localFileName,
                FileName = fileName,
                DigitalManipulation = "Collage created by " + Application.ProductName,
                CameraInfo = Application.ProductName + " v" + Application.ProductVersion,
                ArtistName = album.ArtistName,
                ArtistEmail = album.ArtistEmail,
                Copyright = album.Copyright,
                DateTaken = album.DateTaken
            };
        }

        /// <summary>
        /// Column order must match the order of appends in ToCSV; the 18 names here pair one to one
        /// with its full row.
        /// </summary>
        public const string CSV_HEADER = "filename,thumbnail,owner,group(s),permissions,catergories,image name,artist name,artist email,copyright,image description,image location,date taken,camera info,lens info,film info,darkroom manipulation,digital manipulation";

        /// <summary>
        /// Shows the local path, which is null for an instance built with the parameterless
        /// constructor until ImageFile is set.
        /// </summary>
        public override string ToString() {
            return ImageFile;
        }

        private int rotation;
        private string imageFile;

        /// <summary>
        /// Stored with change notification but not written to any CSV column.
        /// </summary>
        public int Rotation {
            get {
                return rotation;
            }
            set {
                rotation = value;
                OnPropertyChanged("Rotation");
            }
        }

        public string ImageFile {
            get {
                return imageFile;
            }
            set {
                imageFile = value;
                OnPropertyChanged("ImageFile");
            }
        }

        /// <summary>
        /// Looks up a tag by name through the extractor's indexer and turns a missing tag into an
        /// empty string.
        /// </summary>
        private string ExtractInfo(string tag, EXIFextractor ex) {
            object val = ex[tag];
            if (val != null) return val.ToString();
            return "";
        }

        public void ExtractExif(ref Bitmap image) {
            // Set before the try block, so both names are filled even when EXIF reading fails.
            // Example: a path ending in my_trip.jpg gives FileName my_trip.jpg and ImageName "my
            // trip".
            FileName = Path.GetFileName(imageFile);
            ImageName = Path.GetFileNameWithoutExtension(imageFile).Replace("_", " ");

            try {
                EXIFextractor ex = new EXIFextractor(ref image, Environment.NewLine);

                string make = ExtractInfo("Equip Make", ex).Trim();
                string model = ExtractInfo("Equip Model", ex).Trim();

                // Joins make and model with a comma when both exist, so make A and model B give
                // "A, B"; with only a model, the model is appended to whatever CameraInfo already
                // held.
                if (make != string.Empty) CameraInfo = make;
                if (model != string.Empty) {
                    if (make != string.Empty) CameraInfo += ", ";
                    CameraInfo += model;
                }
                // EXIF text values can carry NUL terminators, which are stripped so they don't
                // reach the CSV.
                CameraInfo = CameraInfo.Replace("\0", "");

                // An empty date stays empty; otherwise ParseExifDate reformats it or hands it back
                // unchanged.
                DateTaken = ExtractInfo("Date Time", ex).Replace("\0", "");
                if (DateTaken != string.Empty) {
                    DateTaken = ParseExifDate(DateTaken);
                }

                // The raw tag text is stored as extracted, without reformatting.
                LensInfo = ExtractInfo("F-Number", ex);
                FilmInfo = ExtractInfo("ISO Speed", ex);
            } catch {
                // Exif must not be present.
                Console.WriteLine("Reading Exif failed for: " + imageFile);

            }
        }

        /// <summary>
        /// Expects the EXIF form "yyyy:MM:dd HH:mm:ss": splits on the space, then each half on
        /// colons, and needs exactly 2, 3 and 3 parts. Any other shape, a non-numeric part or an
        /// impossible value such as month 13 makes it return the input unchanged.
        /// </summary>
        private string ParseExifDate(string p) {
            string[] part1 = p.Split(new char[] { ' ' });
            if (part1.Length != 2) return p;
            string[] date = part1[0].Split(new char[] { ':' });
            if (date.Length != 3) return p;
            string[] time = part1[1].Split(new char[] { ':' });
            if (time.Length != 3) return p;
            try {
                DateTime dt = new DateTime(int.Parse(date[0]), int.Parse(date[1]), int.Parse(date[2]),
                 int.Parse(time[0]), int.Parse(time[1]), int.Parse(time[2]), DateTimeKind.Local);

                // Local long date plus short time, so seconds are dropped and the wording follows
                // the current culture.
                return dt.ToLongDateString() + " " + dt.ToShortTimeString();
            } catch {
                return p;
            }
        }
    }
}
