namespace SingaporeUploader.Singapore
{
  using System;
  using System.Drawing;
  using System.Drawing.Imaging;
  using System.Windows.Forms;
  using System.IO;

  public class Helpers
  {
    /// <summary>
    /// CACHED THUMBNAIL DATA TAG
    /// </summary>
    private const int THUMBNAIL_DATA = 0x501B;

    /// <summary>
    /// Gets the EXIF thumbnail.
    /// </summary>
    /// <param name="path">The path.</param>
    /// <param name="img">The image.</param>
    /// <returns>the image's exif thumbnail, or null if it has none</returns>
    public static Image GetExifThumbnail(string path, Image img)
    {
      bool found = false;

      // The id list is checked first because GetPropertyItem throws ArgumentException for an id
      // the image does not carry.
      for (int i = 0; i < img.PropertyIdList.Length; i++)
      {
        if (img.PropertyIdList[i] == THUMBNAIL_DATA)
        {
          found = true;

          break;
        }
      }

      if (!found)
      {
        return null;
      }

      PropertyItem prop = img.GetPropertyItem(THUMBNAIL_DATA);
      byte[] buf = prop.Value;

      MemoryStream mem = new MemoryStream(buf.Length);
      mem.Write(buf, 0, buf.Length);

      // Image.FromStream needs its stream for the image's whole lifetime, so mem is left open.
      Image thumb = System.Drawing.Image.FromStream(mem);

      return thumb;
    }

    /// <summary>
    /// returns a mosaic image for the specified file names
    /// </summary>
    /// <param name="images">list of file names</param>
    /// <param name="clientSize">the size of the output image</param>
    /// <returns>the created mosaic image</returns>
    public static Image GetThumbnail(string[] images, Size clientSize)
    {
      #region image size calculations
      //  Count the items we have to display. If we have a single item, then that will be
      //  the only thing shown on screen.
      double baseSize = 1;
      // baseSize becomes the smallest value of at least 2 whose square covers the count. For
      // example, 5 images give baseSize 3 and col (int)(5/3+0.5)=2, so 3 cells across and 2 down.
      // An empty array gives col 0, and the height division throws DivideByZeroException.
      do
        baseSize++;
      while (baseSize * baseSize < images.Length);

      int row = (int) baseSize;
      int col = (int) (images.Length/baseSize + 0.5);

      while (row*col < images.Length)
      {
        col++;
      }

      //  Calculate the column/row count we're using, and the individual item size.
      Size itemCount = new Size(row, col);
      // Integer division can leave a few pixels at the right and bottom that no cell covers.
      Size itemSize = new Size(clientSize.Width/itemCount.Width, clientSize.Height/itemCount.Height);
      #endregion

      // draw the image
      Image img = new Bitmap(clientSize.Width, clientSize.Height);
      using (Graphics g = Graphics.FromImage(img))
      {
        #region draw the specified files into image
        int x = 0; // cell X-coord
        int y = 0; // cell Y-coord
        int curr = 0;
        int file = 0; // the file number

        foreach (var s in images)
        {
          file++;
          Image curImage = Image.FromFile(s);

          // A 3-pixel margin is left out on every edge. The crop is the same size as the cell, so
          // pixels are copied unscaled from the image centre.
          Rectangle crop = Helpers.GetCenterCrop(new Rectangle(3, 3, curImage.Width -6, curImage.Height -6), itemSize);
          Rectangle dest = new Rectangle(x, y, itemSize.Width, itemSize.Height);

          g.DrawImage(curImage, dest, crop, GraphicsUnit.Pixel);
          // Each file is released right after drawing, so only one full image is held at a time.
          curImage.Dispose();
          curImage = null;

          x += itemSize.Width;

          // Wraps to a new row when another cell would no longer fit in the width.
          if (x > clientSize.Width - itemSize.Width)
          {
            x = 0;
            y += itemSize.Height;
            curr++;

            // On entering the last row, the cell width is widened so the remaining images share
            // the full width. For example, with 5 images in a 3 by 2 grid, the last 2 each get
            // clientSize.Width/2.
            if (curr + 1 == itemCount.Height)
            {
              if (images.Length - file != 0)
              {
                itemSize = new Size(clientSize.Width/(images.Length - file), itemSize.Height);
              }
            }
          }
        }
        #endregion
      }
      return img;
    }

     /// <summary>
    /// returns a mosaic image for the specified images
    /// </summary>
    /// <param name="images">list of images</param>
    /// <param name="clientSize">the size of the output image</param>
    /// <returns>the created mosaic image</returns>
    public static Image GetThumbnail(Image[] images, Size clientSize)
    {
      #region image size calculations
      //  Count the items we have to display. If we have a single item, then that will be
      //  the only thing shown on screen.
      double baseSize = 1;
      do
        baseSize++;
      while (baseSize * baseSize < images.Length);

      int row = (int)baseSize;
      int col = (int)(images.Length / baseSize + 0.5);

      while (row * col < images.Length)
      {
        col++;
      }

      //  Calculate the column/row count we're using, and the individual item size.
      Size itemCount = new Size(row, col);
      Size itemSize = new Size(clientSize.Width / itemCount.Width, clientSize.Height / itemCount.Height);
      #endregion

      // draw the image
      Image img = new Bitmap(clientSize.Width, clientSize.Height);
      using (Graphics g = Graphics.FromImage(img))
      {
        #region draw the specified files into image
        int x = 0; // cell X-coord
        int y = 0; // cell Y-coord
        int curr = 0;
        int file = 0; // the file number

        // The caller's images are drawn but never disposed here. A null entry throws on
        // curImage.Width.
        foreach (var curImage in images )
        {
          file++;
          Rectangle crop = Helpers.GetCenterCrop(new Rectangle(3, 3, curImage.Width - 6, curImage.Height - 6), itemSize);
          Rectangle dest = new Rectangle(x, y, itemSize.Width, itemSize.Height);

          g.DrawImage(curImage, dest, crop, GraphicsUnit.Pixel);

          x += itemSize.Width;

          if (x > clientSize.Width - itemSize.Width)
          {
            x = 0;
            y += itemSize.Height;
            curr++;

            if (curr + 1 == itemCount.Height)
            {
              if (images.Length - file != 0)
              {
                itemSize = new Size(clientSize.Width / (images.Length - file), itemSize.Height);
              }
            }
          }
        }
        #endregion
      }
      return img;
    }

    /// <summary>
    /// Gets a mosaic thumbnail of the images of the given picture boxes
    /// </summary>
    /// <param name="controls">the picture boxes</param>
    /// <param name="picBox">the picture box whose client size is used</param>
    /// <returns>the created mosaic image</returns>
    public static Image GetThumbnail(PictureBox[] controls, PictureBox picBox)
    {
      Image[] imgs = new Image[controls.Length];
      for (int i = 0; i < controls.Length; i++)
        imgs[i] = controls[i].Image;

      // Only the area inside the padding is used.
      return GetThumbnail(imgs, new Size(picBox.Width - picBox.Padding.Horizontal, picBox.Height - picBox.Padding.Vertical));
    }

    public static Rectangle GetCenterCrop(Rectangle src, Size size)
    {
      // For example, src (3,3,94,94) and size 50x50 give x = 3+(47-25) = 25. A size larger than
      // src gives an origin before src.
      int x = src.X + (int)(src.Width / 2f - size.Width / 2f);
      int y = src.Y + (int)(src.Height / 2f - size.Height / 2f);

      return new Rectangle(x, y, size.Width, size.Height);
    }

    /// <summary>
    /// Given an image path, a picture box, it returns a thumbnail
    /// </summary>
    /// <param name="image">full path to image</param>
    /// <param name="picBox">the picture box</param>
    /// <returns>the created thumbnail</returns>
    public static Image GetThumbnail(string image, PictureBox picBox)
    {
      return GetThumbnail(image, new Size(picBox.Width - picBox.Padding.Horizontal, picBox.Height - picBox.Padding.Vertical));
    }

    /// <summary>
    /// Given an image and a client size, it returns a thumbnail
    /// </summary>
    /// <param name="image">Image object</param>
    /// <param name="clientSize">the size to fit in</param>
    /// <returns>the created thumbnail</returns>
    public static Image GetThumbnail(Image image, Size clientSize)
    {
      //  Calculate the size of the image we're rendering so it fits.
      Size sz = FitImageScale(image.Size, clientSize);
      return image.GetThumbnailImage(sz.Width, sz.Height, null, IntPtr.Zero);
    }

    /// <summary>
    /// Given an image path and a client size, it returns a thumbnail
    /// </summary>
    /// <param name="image">full path to image</param>
    /// <param name="clientSize">the size to fit in</param>
    /// <returns>the created thumbnail</returns>
    public static Image GetThumbnail(string image, Size clientSize)
    {
      Image img = Image.FromFile(image);
      Image thumb = GetThumbnail(img, clientSize);
      // Image.FromFile keeps the file locked until Dispose. The returned thumbnail is a separate
      // image, so the source can be released.
      img.Dispose();
      img = null;
      return thumb;
    }

    /// <summary>
    /// Returns the offset point needed to center
    /// imageSize in container Size
    /// </summary>
    /// <param name="imageSize"></param>
    /// <param name="containerSize"></param>
    /// <returns>X,Y point offsets</returns>
    public static Point CenterImage(Size imageSize, Size containerSize)
    {
      // For example, a 50x20 image in a 200x100 container gives (75,40). An image larger than the
      // container gives negative offsets.
      int xOffset = (int)(containerSize.Width / 2f - imageSize.Width / 2f);
      int yOffset = (int)(containerSize.Height / 2f - imageSize.Height / 2f);

      return new Point(xOffset, yOffset);
    }

    /// <summary>
    /// Finds the optimal size to stretch {imageSize} in {containerSize} keeping
    /// the aspect ratio intact crop any overflowing bits
    /// </summary>
    /// <param name="imageSize"></param>
    /// <param name="containerSize"></param>
    /// <returns>clipped size of the image</returns>
    public static Size FitImageCrop(Size imageSize, Size containerSize)
    {
      float wOut = 0;
      float hOut = 0;

      float dr = containerSize.Width / (float)containerSize.Height;
      float ds = imageSize.Width / (float)imageSize.Height;

      // The result covers the container and overflows one side. For example, 400x300 in 100x100
      // gives 133x100.
      if (dr < ds)
      {
        // width gets clipped.
        wOut = containerSize.Height * (imageSize.Width / (float)imageSize.Height);
        hOut = containerSize.Height;
      }
      else if (dr > ds)
      {
        // height gets clipped
        wOut = containerSize.Width;
        hOut = containerSize.Width * (imageSize.Height / (float)imageSize.Width);
      }
      else
      {
        wOut = containerSize.Width;
        hOut = containerSize.Height;
      }

      // Adding 0.5 before truncating rounds positive sizes to the nearest pixel.
      return new Size((int) (wOut + 0.5), (int) (hOut + 0.5));
    }

    /// <summary>
    /// Finds the optimal size to stretch {imageSize} in {containerSize} keeping
    /// the aspect ratio intact
    /// </summary>
    /// <param name="imageSize"></param>
    /// <param name="containerSize"></param>
    /// <returns>ideal size of the scaled image</returns>
    public static Size FitImageScale(Size imageSize, Size containerSize)
    {
      float wOut = 0;
      float hOut = 0;

      float dr = containerSize.Width/(float) containerSize.Height;
      float ds = imageSize.Width / (float) imageSize.Height;

      // The result fits inside the container. For example, 400x300 in 100x100 gives 100x75.
      if (dr < ds)
      {
        // fit to the width
        wOut = containerSize.Width;
        hOut = containerSize.Width*(imageSize.Height/(float) imageSize.Width);
      }
      else if (dr > ds)
      {
        // fit to the height.
        wOut = containerSize.Height*(imageSize.Width/(float) imageSize.Height);
        hOut = containerSize.Height;
      }
      else
      {
        wOut = containerSize.Width;
        hOut = containerSize.Height;
      }

      return new Size((int) (wOut + 0.5), (int) (hOut + 0.5));
    }

    /// <summary>
    /// Extracts the thumbnail.
    /// </summary>
    /// <param name="file">The file.</param>
    /// <param name="clientSize">Size of the client.</param>
    /// <param name="drawBorder">if set to <c>true</c> [draw border].</param>
    /// <param name="crop">if set to <c>true</c> [crop].</param>
    /// <returns></returns>
    public static Image ExtractThumbnail(string file, Size clientSize, bool drawBorder, bool crop)
    {
      Bitmap realImage;
      // The returned image is independent of realImage, so realImage is disposed here.
      Image img = ExtractThumbnail(file, clientSize, drawBorder, crop, out realImage);

      if (realImage != null)
      {
        realImage.Dispose();

        realImage = null;
      }
      return img;
    }

    /// <summary>
    /// Extracts the thumbnail.
    /// </summary>
    /// <param name="file">The file.</param>
    /// <param name="clientSize">Size of the client.</param>
    /// <param name="drawBorder">if set to <c>true</c> [draw border].</param>
    /// <param name="crop">if set to <c>true</c> [crop].</param>
    /// <param name="realImage">The real image.</param>
    /// <returns></returns>
    public static Image ExtractThumbnail(string file, Size clientSize, bool drawBorder, bool crop, out Bitmap realImage)
    {
      Image img;
      Size size;
      Bitmap thumb = null;
      // The file is read into memory, so it is closed at once, even when it is no image.
      MemoryStream fileStream = new MemoryStream(File.ReadAllBytes(file));
      // With validation off, only what is needed to read the EXIF property is loaded. The image
      // depends on fileStream, which is closed only once the image is replaced; otherwise it stays
      // with realImage for the caller.
      realImage = (Bitmap)System.Drawing.Image.FromStream(fileStream, false, false);
      
      #region exif thumbnail
      // Any failure while reading the embedded thumbnail falls back to the full image.
      try
      {
        thumb = GetExifThumbnail(file, realImage) as Bitmap;
      }
      catch
      {
      }
      #endregion

      #region get the real image if the exif thumbnail isn't available
      if (thumb == null)
      {
        Console.WriteLine("{0} has no embedded thumbnail", file);
        // The full image replaces realImage, so thumb and realImage are then the same object, and
        // the cleanup below leaves it for the caller.
        thumb = Image.FromFile(file) as Bitmap;
        realImage.Dispose();
        fileStream.Close();
        realImage = thumb;
      }
      #endregion

      int borderSize = 3;

      // Shrinks by 2*3+1 so the image, its 3-pixel margin and the outline fit. For example,
      // 100x100 becomes 93x93, and the output is img plus 7 in each direction.
      if (drawBorder)
        clientSize = new Size(clientSize.Width - (borderSize*2) - 1, clientSize.Height - (borderSize*2) - 1);

      if (crop)
        size = FitImageCrop(thumb.Size, clientSize);
      else
        size = FitImageScale(thumb.Size, clientSize);

      img = thumb.GetThumbnailImage(size.Width, size.Height, null, IntPtr.Zero);

      if (drawBorder)
      {
        Point start = new Point(borderSize, borderSize);
        Rectangle flipRect = new Rectangle(start.X - borderSize, start.Y - borderSize,
                                           img.Width + borderSize*2, img.Height + borderSize*2);

        // DrawRectangle covers width+1 pixels, hence the extra pixel.
        Image returnImage = new Bitmap(flipRect.Width + 1, flipRect.Height + 1);

        using (Graphics g = Graphics.FromImage(returnImage))
        {
          g.DrawImage(img, new Rectangle(start, img.Size));
          g.DrawRectangle(Pens.LightGray, flipRect);
        }

        img.Dispose();

        img = returnImage;
      }

      // thumb is disposed only when it is the separate embedded thumbnail. realImage stays with
      // the caller through the out parameter.
      if (realImage != thumb)
      {
        if (thumb != null)
        {
          thumb.Dispose();
          thumb = null;
        }
      }

      return img;
    }
  }
}
