using System;
using System.Collections.Generic;
using System.IO;
using System.Drawing;
using System.Drawing.Imaging;
using System.Text;

namespace SingaporeUploader.Singapore {
    [Serializable]
    public class Album {
        /// <summary>
        /// Image rows in CSV order; after SaveCSV builds a collage it also holds that collage row
        /// at the end.
        /// </summary>
        private List<ImageInfo> images = new List<ImageInfo>();
        /// <summary>
        /// Paths of thumbnail files; their count decides whether SaveCSV uses one file directly or
        /// builds a collage.
        /// </summary>
        private List<string> thumbnails = new List<string>();
        private string name;
        private string summary;
        private string description;
        private string artist;
        private string artistEmail;
        private string copyright;
        /// <summary>
        /// Left at DateTime.MinValue if never set, and that value is then formatted into the album
        /// and image dates.
        /// </summary>
        private DateTime dateTaken;
        // The collage row the last SaveCSV added to images, replaced by the next one
        private ImageInfo collage;


        /// <summary>
        /// Linear, case-sensitive search by ImageFile path (string.Compare with ignoreCase false),
        /// so paths differing only in letter case count as different.
        /// </summary>
        public bool Contains(string imageFile) {
            for (int i = 0; i < images.Count; i++) {
                if (string.Compare(imageFile, images[i].ImageFile, false) == 0) return true;
            }
            return false;
        }

        public List<ImageInfo> Images {
            get { return images; }
            set { images = value; }
        }

        public List<string> Thumbnails {
            get { return thumbnails; }
            set { thumbnails = value; }
        }
        public DateTime DateTaken {
            get { return dateTaken; }
            set { dateTaken = value; }
        }

        public String Copyright {
            get {
                return copyright;
            }
            set {
                copyright = value;
            }
        }

        public String ArtistEmail {
            get {
                return artistEmail;
            }
            set {
                artistEmail = value;
            }
        }

        public String Artist {
            get {
                return artist;
            }
            set {
                artist = value;
            }
        }

        public String Description {
            get {
                return description;
            }
            set {
                description = value;
            }
        }

        public String Summary {
            get {
                return summary;
            }
            set {
                summary = value;
            }
        }

        public String Name {
            get {
                return name;
            }
            set {
                name = value;
            }
        }

        public void FillMissingFields() {
            foreach (ImageInfo ii in Images) {
                ii.ArtistName = Artist;
                ii.ArtistEmail = ArtistEmail;
                ii.Copyright = Copyright;
                if (ii.DateTaken == string.Empty) {
                    ii.DateTaken = DateTaken.ToLongDateString() + " " + dateTaken.ToLongTimeString();
                }
                if (ii.ImageName == string.Empty) {
                    ii.ImageName = Path.GetFileNameWithoutExtension(ii.FileName);
                }
            }
        }

        /// <summary>
        /// Writes to a new temporary file from Path.GetTempFileName and returns its path; the file
        /// is left for the caller to delete.
        /// </summary>
        public string SaveCSV() {
            string fileName = Path.GetTempFileName();
            SaveCSV(fileName);
            return fileName;
        }

        public void SaveCSV(string fileName) {
            ImageInfo thumb = new ImageInfo();

            thumb.ImageName = Name;
            // The album summary is written in the image location column of the album row.
            thumb.ImageLocation = Summary;
            thumb.ImageDescription = Description;
            thumb.ArtistName = Artist;
            thumb.ArtistEmail = ArtistEmail;
            thumb.Copyright = Copyright;
            thumb.DateTaken = DateTaken.ToLongDateString() + " " + dateTaken.ToLongTimeString();

            // With exactly one thumbnail that file is used directly; with zero or several a
            // collage of up to 800x600 is built and added as an image row. A row added by an
            // earlier call is taken out first, with its file.
            if (collage != null) {
                images.Remove(collage);
                File.Delete(collage.ImageFile);
                collage = null;
            }
            if (thumbnails.Count == 1) {
                // Only the file name part of the thumbnail path goes into the album row.
                thumb.FileName = Path.GetFileName(Thumbnails[0]);
            } else {
                Image img = Helpers.GetThumbnail(thumbnails.ToArray(), new Size(800, 600));
                // Disposes the collage bitmap once it has been saved as JPEG.
                using (img) {
                    string tmpName = Path.GetTempFileName();
                    img.Save(tmpName, ImageFormat.Jpeg);
                    // The row keeps the temp path as ImageFile so the next call can delete it, but
                    // is named Thumbnail.jpg in the CSV, matching the album row's file name.
                    collage = ImageInfo.ThumbnailMetaData(tmpName, "Thumbnail.jpg", thumb);
                    images.Add(collage);
                    thumb.FileName = "Thumbnail.jpg";
                }
            }

            StringBuilder builder = new StringBuilder();
            // Rows end with a bare newline character rather than Environment.NewLine, unlike the
            // parameterless ImageInfo.ToCSV.
            builder.Append(ImageInfo.CSV_HEADER + "\n");
            // The album row uses the gallery form with only the first 13 columns; image rows use
            // all 18.
            thumb.ToCSV(builder, true);
            builder.Append("\n");
            foreach (ImageInfo ii in images) {
                ii.ToCSV(builder, false);
                builder.Append("\n");
            }

            // Overwrites any existing file at fileName.
            File.WriteAllText(fileName, builder.ToString());
        }
    }
}
