/*
 * A tool window that previews the selected images and lets the user edit their name and
 * description in place. Setting EditingImages refreshes the labels and starts a worker thread that
 * builds the preview, aborting any earlier worker; the worker hands its result back to the UI
 * thread through Invoke. Clicking a label swaps it for the text box at the same spot. Enter saves
 * the text to every selected image and Escape discards it, both through EndImageMetaEdit. A
 * Rotation change that the shared observer reports for the single shown image rebuilds its
 * preview, and a close by the user only hides the window so the same instance can be shown again.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using Elvotix.Zentevik.Fx.Observables;
using SingaporeUploader.i18n;
using SingaporeUploader.Properties;
using SingaporeUploader.Singapore;
using SingaporeUploader.Utilities;

namespace SingaporeUploader.Dialogs {
    public class ImageMetaEditor : Form {
        private System.ComponentModel.IContainer components;
        public PictureBox image_preview;
        public TextBox image_name_edit;
        public TextBox image_desc_edit;
        public Label image_desc_lbl;
        public Label image_name_lbl;

        /// <summary>
        /// The shared mediator reports property changes on ImageInfo objects; only Rotation changes
        /// are acted on here.
        /// </summary>
        private ObservationMediator<PictureBox, ImageInfo> observer;
        /// <summary>
        /// Captured once from the designer size and used as the target size for the combined
        /// preview of several images.
        /// </summary>
        private Size previewSize;


        /// <summary>
        /// At most one of these two flags is true; OffBits clears both before a label click sets
        /// one of them.
        /// </summary>
        private bool isNameEditing;
        private bool isDescEditing;

        private ImageInfo[] editingImages;
        /// <summary>
        /// The worker building the current preview; it is replaced each time the selection changes.
        /// </summary>
        private Thread setThumbnailThread;

        protected override void Dispose(bool disposing) {
            if (disposing && (components != null))  {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Each label has the same position and size as its text box, and the text boxes start
        /// hidden, so only one control of each pair shows at a time.
        /// </summary>
        private void InitializeComponent() {
            this.image_name_edit = new System.Windows.Forms.TextBox();
            this.image_desc_edit = new System.Windows.Forms.TextBox();
            this.image_desc_lbl = new System.Windows.Forms.Label();
            this.image_name_lbl = new System.Windows.Forms.Label();
            this.image_preview = new System.Windows.Forms.PictureBox();
            ((System.ComponentModel.ISupportInitialize)(this.image_preview)).BeginInit();
            this.SuspendLayout();
            // 
            // image_name_edit
            // 
            this.image_name_edit.Location = new System.Drawing.Point(2, 196);
            this.image_name_edit.Name = "image_name_edit";
            this.image_name_edit.Size = new System.Drawing.Size(184, 20);
            this.image_name_edit.TabIndex = 0;
            this.image_name_edit.Visible = false;
            // 
            // image_desc_edit
            // 
            this.image_desc_edit.Location = new System.Drawing.Point(2, 225);
            this.image_desc_edit.Multiline = true;
            this.image_desc_edit.Name = "image_desc_edit";
            this.image_desc_edit.Size = new System.Drawing.Size(184, 119);
            this.image_desc_edit.TabIndex = 1;
            this.image_desc_edit.Visible = false;
            // 
            // image_desc_lbl
            // 
            this.image_desc_lbl.Cursor = System.Windows.Forms.Cursors.Hand;
            this.image_desc_lbl.Location = new System.Drawing.Point(2, 225);
            this.image_desc_lbl.Name = "image_desc_lbl";
            this.image_desc_lbl.Size = new System.Drawing.Size(184, 119);
            this.image_desc_lbl.TabIndex = 2;
            this.image_desc_lbl.Text = "Image Description";
            // 
            // image_name_lbl
            // 
            this.image_name_lbl.Cursor = System.Windows.Forms.Cursors.Hand;
            this.image_name_lbl.Location = new System.Drawing.Point(2, 196);
            this.image_name_lbl.Name = "image_name_lbl";
            this.image_name_lbl.Size = new System.Drawing.Size(184, 25);
            this.image_name_lbl.TabIndex = 3;
            this.image_name_lbl.Text = "Image Name";
            // 
            // image_preview
            // 
            this.image_preview.Location = new System.Drawing.Point(2, 2);
            this.image_preview.Name = "image_preview";
            this.image_preview.Padding = new System.Windows.Forms.Padding(5, 6, 5, 6);
            this.image_preview.Size = new System.Drawing.Size(184, 189);
            this.image_preview.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
            this.image_preview.TabIndex = 0;
            this.image_preview.TabStop = false;
            // 
            // ImageMetaEditor
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(189, 356);
            this.Controls.Add(this.image_name_edit);
            this.Controls.Add(this.image_preview);
            this.Controls.Add(this.image_desc_lbl);
            this.Controls.Add(this.image_name_lbl);
            this.Controls.Add(this.image_desc_edit);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.Name = "ImageMetaEditor";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            ((System.ComponentModel.ISupportInitialize)(this.image_preview)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        public ImageMetaEditor(ObservationMediator<PictureBox, ImageInfo> observer) {
            InitializeComponent();
            Utility.SetFormIcon(this);

            this.previewSize = image_preview.Size;

            this.observer = observer;

            this.observer.PropertyChanged += new EventHandler<ChangeEventArgs<PropertyChangedEventArgs, PictureBox, ImageInfo>>(observer_PropertyChanged);

            this.image_desc_lbl.MouseClick += new MouseEventHandler(image_desc_lbl_MouseClick);
            this.image_name_lbl.MouseClick += new MouseEventHandler(image_name_lbl_MouseClick);

            this.image_name_edit.KeyUp += new KeyEventHandler(image_edit_KeyUp);
            this.image_desc_edit.KeyUp += new KeyEventHandler(image_edit_KeyUp);

            this.FormClosing += new FormClosingEventHandler(ImageMetaEditor_FormClosing);
        }

        private object setThumbnailLock = new object();

        /// <summary>
        /// Changes are ignored unless exactly one image is shown and it is the one that changed, so
        /// a preview of several images is not rebuilt on rotation.
        /// </summary>
        private void observer_PropertyChanged(object sender, ChangeEventArgs<PropertyChangedEventArgs, PictureBox, ImageInfo> e) {
            if (e.PropertyEventArgs.PropertyName == "Rotation" && editingImages != null && editingImages.Length == 1 && editingImages[0] == e.Observable)
                EditingImagesChanged();
        }

        private void ImageMetaEditor_FormClosing(object sender, FormClosingEventArgs e) {
            // Only a close by the user becomes a hide; closes for any other reason go ahead.
            if (e.CloseReason == CloseReason.UserClosing) {
                e.Cancel = true;
                this.Hide();
            }
        }

        /// <summary>
        /// Setting this, even to the same array, restarts the preview work; null or an empty array
        /// returns the dialog to its nothing-selected state.
        /// </summary>
        public ImageInfo[] EditingImages {
            set {
                this.editingImages = value;
                this.EditingImagesChanged();
            }
            get {
                return this.editingImages;
            }
        }

        private void EditingImagesChanged() {

            // A worker that is still running is aborted so its result cannot replace the preview
            // of the new selection; its Invoke will not run, so the wait cursor it relied on is
            // cleared here.
            if (setThumbnailThread != null)
            {
                if (setThumbnailThread.IsAlive)
                {
                    setThumbnailThread.Abort();
                    Console.WriteLine("A running thread was aborted");
                    Cursor = Cursors.Default;
                }

                setThumbnailThread = null;
            }

            if (editingImages == null || editingImages.Length < 1) {
                Reset();
                return;
            }

            // The labels show the single image's own name and description; with several images
            // they keep their previous text.
            if (editingImages.Length == 1) {
                Cursor = Cursors.WaitCursor;
                UpdateImageMetaLabel(editingImages[0]);
                setThumbnailThread = new Thread(SetOneThumbnail);
                setThumbnailThread.Start();
            } else {
                Cursor = Cursors.WaitCursor;
                setThumbnailThread = new Thread(SetManyThumbnail);
                setThumbnailThread.Start();
            }
   
        }

        private void SetOneThumbnail()
        {
            // Runs on the worker thread and only builds the image; Invoke runs the control update
            // and the cursor change on the UI thread and waits until they finish.
            ImageInfo data = editingImages[0];
            Image thumbnail = Helpers.GetThumbnail(data.ImageFile, image_preview);
            // The stored rotation in degrees is applied, so the preview shows the pending turn;
            // values other than 90, 180 or 270 leave it unturned.
            thumbnail.RotateFlip(Utility.DegreeToRotateFlip(data.Rotation));
            Invoke((MethodInvoker)delegate
            {
                Utility.SetImage(image_preview, thumbnail);
                Cursor = Cursors.Default;
            });
        }

        private void SetManyThumbnail()
        {
            // Each image is thumbnailed and turned on its own, then the set is combined into one
            // preview of previewSize.
            Image[] images = new Image[editingImages.Length];
            for (int i = 0; i < editingImages.Length; i++) {
                ImageInfo data = editingImages[i];
                images[i] = Helpers.ExtractThumbnail(data.ImageFile, previewSize, false, true);
                images[i].RotateFlip(Utility.DegreeToRotateFlip(data.Rotation));
            }
            
            Image thumbnail = Helpers.GetThumbnail(images, previewSize);

            // The thumbnails of the individual images are disposed once the combined preview has
            // been built.
            for (int i = 0; i < images.Length; i++) {
                images[i].Dispose();
            }

            Invoke((MethodInvoker)delegate
            {
                Utility.SetImage(image_preview, thumbnail);
                Cursor = Cursors.Default;
            });
        }

        public bool IsEditing {
            get { return isNameEditing || isDescEditing; }
        }

        public bool IsNameEditing {
            get { return isNameEditing; }
        }

        public bool IsDescEditing {
            get { return isDescEditing; }
        }

        private void OffBits() {
            isDescEditing = isNameEditing = false;
        }

        /// <summary>
        /// Saving comes first because SaveEdit reads the editing flags that are cleared at the end;
        /// then both text boxes are hidden and both labels shown.
        /// </summary>
        public void EndImageMetaEdit(bool save) {
            if (save)
                SaveEdit();

            image_desc_edit.Visible = false;
            image_desc_lbl.Visible = true;
            image_name_edit.Visible = false;
            image_name_lbl.Visible = true;
            isNameEditing = isDescEditing = false;
        }

        /// <summary>
        /// An empty name or description shows the localized placeholder instead of a blank label.
        /// </summary>
        public void UpdateImageMetaLabel(ImageInfo data) {
            image_name_lbl.Text = data.ImageName != String.Empty ? data.ImageName : Language.Untitled;
            image_desc_lbl.Text = data.ImageDescription != String.Empty ? data.ImageDescription : Language.Undescribed;
        }


        private void image_name_lbl_MouseClick(Object sender, MouseEventArgs e) {
            if (editingImages == null || editingImages.Length < 0) return;
            // Editing the name is allowed only when exactly one image is selected.
            if (editingImages.Length != 1) return;
           
            // Switching over from the other field saves its pending edit first.
            if (IsEditing)
                EndImageMetaEdit(true);
            
            image_name_lbl.Visible = false;
            image_name_edit.Visible = true;
            if (editingImages.Length == 1)
                image_name_edit.Text = editingImages[0].ImageName;

            image_name_edit.Focus();
            OffBits();
            isNameEditing = true;
        }

        private void image_desc_lbl_MouseClick(Object sender, MouseEventArgs e) {
            if (editingImages == null || editingImages.Length < 0) return;
            if (IsEditing)
                EndImageMetaEdit(true);

            image_desc_lbl.Visible = false;
            image_desc_edit.Visible = true;
            // With several images the box starts blank, and saving writes the typed text to all of
            // them.
            if (editingImages.Length == 1)
                image_desc_edit.Text = editingImages[0].ImageDescription;
            else
                image_desc_edit.Text = "";
            image_desc_edit.Focus();
            OffBits();
            isDescEditing = true;
        }

        private void image_edit_KeyUp(Object sender, KeyEventArgs e) {
            // Enter without Ctrl ends the edit and saves, while Ctrl+Enter leaves the box open.
            if (e.KeyCode == Keys.Return && !e.Control)
                EndImageMetaEdit(true);
            if (e.KeyCode == Keys.Escape)
                EndImageMetaEdit(false);
        }

        private void SaveEdit() {
            if (editingImages == null) return;
            // The same text goes to every selected image, and each label refresh shows that
            // image's values, so the labels end up showing the last image.
            foreach (var editingImage in editingImages) {
                if (isDescEditing) {
                    editingImage.ImageDescription = image_desc_edit.Text;
                  UpdateImageMetaLabel(editingImage);
                } else if (isNameEditing) {
                    editingImage.ImageName = image_name_edit.Text;        
                   UpdateImageMetaLabel(editingImage);
                }
            }
        }

        /// <summary>
        /// Clears the selection directly rather than through the EditingImages setter, so no
        /// preview work is started.
        /// </summary>
        private void Reset() {
            Utility.SetImage(image_preview, Resources.image_icon);
            editingImages = null;
            image_name_lbl.Text = Language.NothingSelected;
            image_desc_lbl.Text = "";
        }
    }
}
