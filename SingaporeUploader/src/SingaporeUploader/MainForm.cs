/*
 * Runs a five-page wizard that gathers image files into an album, takes the album's text fields,
 * and copies or uploads the album to the local folder or FTP server set in the preferences. Each
 * thumbnail PictureBox is bound through the mediator to its ImageInfo, so rotation and edit
 * changes come back as property events that redraw the thumbnail and rewrite the recovery file.
 * The wizard's leaving, entering and entered events handle saving, checking and which panel is
 * shown. Entering the publishing page starts a background thread, which reports its steps and its
 * result back to the UI thread through BeginInvoke. The constructor wires events and pages first,
 * then fills fields from the settings, restores a recovered album and moves to the first page.
 */
using System;
using System.Windows.Forms;

namespace SingaporeUploader
{
  using System.Collections.Generic;
  using System.ComponentModel;
  using System.Drawing;
  using System.IO;
  using System.Net;
  using System.Threading;
  using Dialogs;
  using Elvotix.Zentevik.Fx.Observables;
  using i18n;
  using Properties;
  using SimpleWizardLib;
  using Singapore;
  using User;
  using Utilities;

  /// <summary>
  /// The main window: a wizard that collects the images of an album, its information, and
  /// publishes it to the target chosen in the preferences.
  /// </summary>
  public class MainForm : Form
  {
    /// <summary>
    /// Name the metadata file gets in the published folder; the temp file that SaveCSV returns is
    /// sent under this name.
    /// </summary>
    private const string METADATA_FILE = "metadata.csv";
    /// <summary>
    /// Used both as the size thumbnails are extracted at and as the size of each PictureBox that
    /// shows one.
    /// </summary>
    private static readonly Size THUMBNAIL_SIZE = new Size(100, 100);

    private System.ComponentModel.IContainer components = null;
    private Panel pnlHeader;
    private Label lblTitle;
    private Label lblDescription;
    private Panel pnlFooter;
    private Label lblStatus;
    private CheckBox ckRecover;
    private Button btPrevious;
    private Button btNext;
    private Panel pnlImages;
    private CustomFlowLayoutPanel flpImages;
    private ToolStrip tsImages;
    private ToolStripButton btAdd;
    private ToolStripButton btRemove;
    private ToolStripButton btRotateLeft;
    private ToolStripButton btRotateRight;
    private ToolStripButton btResetRotations;
    private ToolStripButton btShowMetaEditor;
    private Panel pnlAlbumInfo;
    private Label lblName;
    private Label lblSummary;
    private Label lblAlbumDescription;
    private Label lblAuthor;
    private Label lblEmail;
    private Label lblLicense;
    private Label lblDate;
    private TextBox tbName;
    private TextBox tbSummary;
    private TextBox tbDescription;
    private TextBox tbAuthor;
    private TextBox tbEmail;
    private ComboBox cbLicense;
    private DateTimePicker dtpDate;
    private Panel pnlPublish;
    private Label lblPublishTo;
    private Button btPreferences;
    private Panel pnlPublishing;
    private PictureBox pbIndicator;
    private TextBox tbSteps;
    private Panel pnlDone;

    private Wizard wizard;
    private GenericWizardRenderer renderer;
    private WizardPage imagesPage;
    private WizardPage albumInfoPage;
    private WizardPage publishPage;
    private WizardPage publishingPage;
    private WizardPage donePage;
    /// <summary>
    /// Page whose panel is visible; it is null until the first PageEntered, so that first switch
    /// has no panel to hide.
    /// </summary>
    private WizardPage currentPage;

    /// <summary>
    /// The album being built. AddThumbnail adds to both its Images list and flpImages, and
    /// btRemove_Click removes from both, so the two stay in the same order.
    /// </summary>
    private Album album = new Album();
    /// <summary>
    /// Two-way map between each thumbnail box and its ImageInfo. Property changes on a bound
    /// ImageInfo arrive in mediator_PropertyChanged with the box as the binding.
    /// </summary>
    private ObservationMediator<PictureBox, ImageInfo> mediator = new ObservationMediator<PictureBox, ImageInfo>();
    private SelectionManager<PictureBox> selection = new SelectionManager<PictureBox>();
    private ImageMetaEditor metaEditor;
    /// <summary>
    /// Set by StartPublishing and cleared by PublishFinished; while it is set, UpdateButtons
    /// disables both navigation buttons.
    /// </summary>
    private bool publishing;

    /// <summary>
    /// Default Constructor
    /// </summary>
    public MainForm()
    {
      InitializeComponent();

      Utility.SetFormIcon(this);

      Localize();

      // The editor gets the same mediator instance the thumbnails are bound in.
      metaEditor = new ImageMetaEditor(mediator);
      metaEditor.Owner = this;
      mediator.PropertyChanged += new EventHandler<ChangeEventArgs<PropertyChangedEventArgs, PictureBox, ImageInfo>>(mediator_PropertyChanged);
      selection.SelectionChanged += new EventHandler(selection_SelectionChanged);

      renderer = new GenericWizardRenderer(this, pnlHeader, pnlFooter);
      wizard = new Wizard(renderer);
      wizard.PageLeaving += new EventHandler<CancelPageEventArgs>(wizard_PageLeaving);
      wizard.PageEntering += new EventHandler<CancelPageEventArgs>(wizard_PageEntering);
      wizard.PageEntered += new EventHandler<PageEventArgs>(wizard_PageEntered);

      imagesPage = new WizardPage(pnlImages, Language.AddImages, Language.DropImagesToAdd, false, WizardPageType.Welcome);
      albumInfoPage = new WizardPage(pnlAlbumInfo, Language.EditAlbumInfo, "", true, WizardPageType.Normal);
      publishPage = new WizardPage(pnlPublish, Language.Publish, Language.PublishFileBy, true, WizardPageType.Normal);
      publishingPage = new WizardPage(pnlPublishing, Language.Publishing, "", true, WizardPageType.Progress);
      donePage = new WizardPage(pnlDone, Language.AllDone, "", true, WizardPageType.Finish);
      wizard.AddPage(imagesPage);
      wizard.AddPage(albumInfoPage);
      wizard.AddPage(publishPage);
      wizard.AddPage(publishingPage);
      wizard.AddPage(donePage);

      // Reading the settings here lets an unreadable settings file end the start, which
      // Program.Main then logs.
      tbAuthor.Text = Settings.Instance.AlbumAuthor;
      tbEmail.Text = Settings.Instance.AlbumAuthorEmail;
      cbLicense.Items.AddRange(Settings.Instance.AlbumLicenses);
      cbLicense.Text = Settings.Instance.AlbumLicense;
      ckRecover.Checked = Settings.Instance.NeedRecovery;
      // The handler is attached only after Checked is set, so the initial value does not trigger a
      // settings save.
      ckRecover.CheckedChanged += new EventHandler(ckRecover_CheckedChanged);

      // Recovered images go straight to AddThumbnail, so the validity and duplicate checks in
      // AddImages are not applied to them.
      if (Settings.Instance.NeedRecovery && File.Exists(Utility.DEFAULT_RECOVERY_FILE))
        RecoverAlbum(Recovery.GetRecoveryData());

      UpdateStatus();
      // Entering the first page raises PageEntered, which shows its panel, sets the buttons and
      // sizes the window.
      wizard.MoveNext();
    }

    /// <summary>
    /// Applies the localized strings to the controls
    /// </summary>
    private void Localize()
    {
      Text = Application.ProductName;
      ckRecover.Text = Language.RecoverLastAlbum;
      btPrevious.Text = Language.Previous;
      flpImages.NoItemsText = Language.DropImagesToAdd;
      btAdd.ToolTipText = Language.AddImages;
      btRemove.ToolTipText = Language.RemoveImages;
      btRotateLeft.ToolTipText = Language.RotateLeft;
      btRotateRight.ToolTipText = Language.RotateRight;
      btResetRotations.Text = Language.ResetRotations;
      btResetRotations.ToolTipText = Language.DiscardRotations;
      btShowMetaEditor.ToolTipText = Language.ShowMetaEditor;
      lblName.Text = Language.Name;
      lblSummary.Text = Language.Summary;
      lblAlbumDescription.Text = Language.Description;
      lblAuthor.Text = Language.Author;
      lblEmail.Text = Language.Email;
      lblLicense.Text = Language.License;
      lblDate.Text = Language.Date;
      // Default album name; RecoverAlbum later overwrites it when an album is recovered.
      tbName.Text = Language.NewAlbum;
      btPreferences.Text = Language.Preferences;
    }

    /// <summary>
    /// Shows a message to the user; the window waits until it is read.
    /// </summary>
    protected virtual void ShowMessage(string text, string caption)
    {
      MessageBox.Show(this, text, caption, MessageBoxButtons.OK, MessageBoxIcon.Information);
    }

    #region wizard

    private void wizard_PageLeaving(object sender, CancelPageEventArgs e)
    {
      // Every page change writes the recovery file first, so fields typed on the info page are
      // kept even when moving back.
      SaveRecovery();
    }

    private void wizard_PageEntering(object sender, CancelPageEventArgs e)
    {
      // Setting Cancel keeps the wizard on its current page. Album info needs at least one image,
      // the publish page needs a valid album name, and the publishing page needs a publish thread
      // that was started.
      if (e.Page == albumInfoPage && album.Images.Count == 0)
      {
        ShowMessage(Language.AddSomeImages, Language.NoImagesMessage);
        e.Cancel = true;
      }
      else if (e.Page == publishPage)
      {
        e.Cancel = !SaveAlbumInformation();
      }
      else if (e.Page == publishingPage)
      {
        e.Cancel = !StartPublishing();
      }
    }

    private void wizard_PageEntered(object sender, PageEventArgs e)
    {
      if (currentPage != null)
        currentPage.Page.Visible = false;

      currentPage = e.Page;
      currentPage.Page.Visible = true;
      lblTitle.Text = currentPage.Title;
      lblDescription.Text = currentPage.Description;
      UpdateButtons();
      UpdatePublishTo();

      // Either animates to the renderer's preferred size or jumps straight to it.
      if (currentPage.Animate)
        new FormResizeAnimator(this, renderer.PreferredSize).Animate();
      else
        ClientSize = renderer.PreferredSize;
    }

    /// <summary>
    /// Enables the buttons the current page's behavior allows; none while publishing.
    /// </summary>
    private void UpdateButtons()
    {
      WizardPageBehavior behavior = currentPage.Behavior;
      bool nextIsClose = (behavior & WizardPageBehavior.NextIsClose) != 0;

      btPrevious.Enabled = !publishing && (behavior & WizardPageBehavior.CanMovePrevious) != 0;
      // On a NextIsClose page, Next stays enabled even without CanMoveNext, and btNext_Click then
      // closes the form.
      btNext.Enabled = !publishing && (nextIsClose || (behavior & WizardPageBehavior.CanMoveNext) != 0);
      btNext.Text = nextIsClose ? Language.Close : currentPage == publishPage ? Language.Publish : Language.Next;
      btNext.Image = currentPage == publishPage ? Resources.media_playback_start : Resources.go_next;
    }

    private void btPrevious_Click(object sender, EventArgs e)
    {
      wizard.MovePrevious();
    }

    private void btNext_Click(object sender, EventArgs e)
    {
      if ((currentPage.Behavior & WizardPageBehavior.NextIsClose) != 0)
        Close();
      else
        wizard.MoveNext();
    }

    #endregion

    #region images page

    private void btAdd_Click(object sender, EventArgs e)
    {
      using (OpenFileDialog ofd = new OpenFileDialog())
      {
        ofd.Multiselect = true;
        // The extensions are joined into one pattern; entries jpg and png would give *jpg;*png.
        ofd.Filter = Language.SupportedImageFiles + "|*" + string.Join(";*", Utility.IMAGE_EXTENSIONS) + "|" + Language.AllFiles + "|*.*";
        if (ofd.ShowDialog(this) == DialogResult.OK)
          AddImages(ofd.FileNames);
      }
    }

    private void flpImages_DragEnter(object sender, DragEventArgs e)
    {
      // Only file drops are accepted, as a copy; any other drag shows no drop effect.
      e.Effect = e.Data.GetDataPresent(DataFormats.FileDrop) ? DragDropEffects.Copy : DragDropEffects.None;
    }

    private void flpImages_DragDrop(object sender, DragEventArgs e)
    {
      AddImages((string[])e.Data.GetData(DataFormats.FileDrop));
    }

    /// <summary>
    /// Adds the image files that are not in the album yet, each with its thumbnail and EXIF data
    /// </summary>
    internal void AddImages(string[] files)
    {
      // Counts only accepted files, so a drop made up entirely of duplicates or invalid files also
      // shows the failure message.
      int added = 0;

      Cursor = Cursors.WaitCursor;
      foreach (string file in files)
      {
        if (!Utility.IsValidImage(file) || album.Contains(file))
          continue;

        Bitmap realImage;
        // The full bitmap comes back through out, is passed to ImageInfo by ref, and is disposed
        // right after, whatever the constructor left in it.
        Image thumbnail = Helpers.ExtractThumbnail(file, THUMBNAIL_SIZE, true, false, out realImage);
        AddThumbnail(new ImageInfo(file, ref realImage), thumbnail);
        realImage.Dispose();
        added++;
      }
      Cursor = Cursors.Default;

      if (added == 0)
        ShowMessage(Language.UnableToAddImages, Application.ProductName);
      else
        SaveRecovery();

      UpdateStatus();
    }

    /// <summary>
    /// Shows the thumbnail of the image in a new picture box bound to it
    /// </summary>
    private void AddThumbnail(ImageInfo image, Image thumbnail)
    {
      PictureBox pictureBox = new PictureBox();
      pictureBox.Size = THUMBNAIL_SIZE;
      pictureBox.SizeMode = PictureBoxSizeMode.CenterImage;
      pictureBox.Image = thumbnail;
      pictureBox.MouseClick += new MouseEventHandler(thumbnail_MouseClick);

      // Bind comes first, so the box can be mapped back to its image once it is in the panel.
      mediator.Bind(image, pictureBox);
      album.Images.Add(image);
      flpImages.Controls.Add(pictureBox);
    }

    private void thumbnail_MouseClick(object sender, MouseEventArgs e)
    {
      // A Ctrl+click toggles the box in the selection; a plain click makes it the only selected
      // box.
      SelectThumbnail((PictureBox)sender, (ModifierKeys & Keys.Control) != 0);
    }

    private void flpImages_MouseClick(object sender, MouseEventArgs e)
    {
      // Clicks on a thumbnail go to the PictureBox handler, so this one sees only clicks on empty
      // panel area.
      selection.Clear();
    }

    /// <summary>
    /// Selects only the given thumbnail, or with toggle adds it to or removes it from the selection
    /// </summary>
    internal void SelectThumbnail(PictureBox thumbnail, bool toggle)
    {
      selection.BeginUpdate();
      if (!toggle)
        selection.Clear();

      // Example: a Ctrl+click on a selected box unselects it, while a plain click on it clears the
      // selection and selects it again alone.
      if (toggle && selection.SelectedControlsList.Contains(thumbnail))
        selection.UnSelect(thumbnail);
      else
        selection.Select(thumbnail);
      selection.EndUpdate();
    }

    private void selection_SelectionChanged(object sender, EventArgs e)
    {
      UpdateStatus();
      // A hidden editor is not updated; btShowMetaEditor_Click hands it the selection when it is
      // shown.
      if (metaEditor.Visible)
        metaEditor.EditingImages = SelectedImages();
    }

    private ImageInfo[] SelectedImages()
    {
      // Maps each selected box back to its ImageInfo through the mediator, keeping the order of
      // SelectedControls.
      PictureBox[] selected = selection.SelectedControls;
      ImageInfo[] images = new ImageInfo[selected.Length];
      for (int i = 0; i < selected.Length; i++)
        images[i] = mediator.GetObservable(selected[i]);
      return images;
    }

    private void UpdateStatus()
    {
      // With a selection the text shows both the selected count and the total; otherwise it shows
      // only the total.
      if (selection.Count > 0)
        lblStatus.Text = string.Format(Language.fItemsSelected, selection.Count, album.Images.Count);
      else
        lblStatus.Text = string.Format(Language.fItems, album.Images.Count);
    }

    private void btRemove_Click(object sender, EventArgs e)
    {
      PictureBox[] selected = selection.SelectedControls;
      // The selection is copied, then cleared before any box is disposed.
      selection.Clear();

      foreach (PictureBox pictureBox in selected)
      {
        ImageInfo image = mediator.GetObservable(pictureBox);
        // Each box is unbound, removed from the album and the panel, and then disposed, in that
        // order.
        mediator.UnBind(image);
        album.Images.Remove(image);
        flpImages.Controls.Remove(pictureBox);
        pictureBox.Dispose();
      }
      // Repainted whole, so the hint shows again once the panel is empty.
      flpImages.Invalidate();

      SaveRecovery();
      UpdateStatus();
    }

    private void btRotateLeft_Click(object sender, EventArgs e)
    {
      // A left turn is 270 degrees to the right; for example, 90 + 270 = 360, which wraps to 0.
      RotateSelection(270);
    }

    private void btRotateRight_Click(object sender, EventArgs e)
    {
      RotateSelection(90);
    }

    private void RotateSelection(int degrees)
    {
      foreach (ImageInfo image in SelectedImages())
        image.Rotation = (image.Rotation + degrees) % 360;
    }

    private void btResetRotations_Click(object sender, EventArgs e)
    {
      foreach (ImageInfo image in album.Images)
      {
        // Only images that are already rotated are assigned, so only those redraw and save.
        if (image.Rotation != 0)
          image.Rotation = 0;
      }
    }

    private void mediator_PropertyChanged(object sender, ChangeEventArgs<PropertyChangedEventArgs, PictureBox, ImageInfo> e)
    {
      // A rotation rebuilds the thumbnail and saves recovery; name or description changes only
      // save; other properties are ignored.
      switch (e.PropertyEventArgs.PropertyName)
      {
        case "Rotation":
          Utility.SetImage(e.Binding, GetThumbnail(e.Observable));
          SaveRecovery();
          break;
        case "ImageName":
        case "ImageDescription":
          SaveRecovery();
          break;
      }
    }

    private static Image GetThumbnail(ImageInfo image)
    {
      // The thumbnail is rebuilt from the file each time and turned by the total rotation, so
      // turns never pile up on an already rotated image.
      Image thumbnail = Helpers.ExtractThumbnail(image.ImageFile, THUMBNAIL_SIZE, true, false);
      thumbnail.RotateFlip(Utility.DegreeToRotateFlip(image.Rotation));
      return thumbnail;
    }

    private void btShowMetaEditor_Click(object sender, EventArgs e)
    {
      // The editor opens against the main window's right edge, and gets the selection after it is
      // shown.
      metaEditor.Location = new Point(Right, Top);
      metaEditor.Show();
      metaEditor.EditingImages = SelectedImages();
    }

    #endregion

    #region album information and recovery

    /// <summary>
    /// Copies the form fields into the target; used for the recovery album and for the published
    /// copy.
    /// </summary>
    private void FillAlbumInformation(Album target)
    {
      target.Name = tbName.Text;
      target.Summary = tbSummary.Text;
      target.Description = tbDescription.Text;
      target.Artist = tbAuthor.Text;
      target.ArtistEmail = tbEmail.Text;
      target.Copyright = cbLicense.Text;
      target.DateTaken = dtpDate.Value;
    }

    /// <summary>
    /// Refuses an album name that can not name its folder, else remembers the author, email and
    /// license for the next album
    /// </summary>
    private bool SaveAlbumInformation()
    {
      // A name of only spaces fails the trim test; both failures show the same message and keep
      // the wizard where it is.
      if (tbName.Text.Trim() == string.Empty || !Utility.IsValidFileName(tbName.Text))
      {
        ShowMessage(Language.UnableToCreateTargetDir, Language.Name);
        return false;
      }

      Settings.Instance.AlbumAuthor = tbAuthor.Text;
      Settings.Instance.AlbumAuthorEmail = tbEmail.Text;
      Settings.Instance.AlbumLicense = cbLicense.Text;
      // A license that is not empty and not listed yet is added to the combo box and to the stored
      // list.
      if (cbLicense.Text != string.Empty && !cbLicense.Items.Contains(cbLicense.Text))
      {
        cbLicense.Items.Add(cbLicense.Text);
        List<string> licenses = new List<string>(Settings.Instance.AlbumLicenses);
        licenses.Add(cbLicense.Text);
        Settings.Instance.AlbumLicenses = licenses.ToArray();
      }
      Settings.Save();
      return true;
    }

    private void ckRecover_CheckedChanged(object sender, EventArgs e)
    {
      // Each toggle is saved to the settings at once.
      Settings.Instance.NeedRecovery = ckRecover.Checked;
      Settings.Save();
    }

    /// <summary>
    /// Writes the album to the recovery file while the user wants it recovered
    /// </summary>
    private void SaveRecovery()
    {
      // When recovery is off nothing is written, and any existing recovery file is left as it is.
      if (!Settings.Instance.NeedRecovery)
        return;

      lblStatus.Text = Language.SavingRecoveryInfo;
      // Refresh paints the status now, because the save below runs on the UI thread before
      // returning.
      lblStatus.Refresh();
      FillAlbumInformation(album);
      Recovery.SaveRecoveryData(album);
      UpdateStatus();
    }

    private void RecoverAlbum(Album recovered)
    {
      // Thumbnails are rebuilt with each image's saved rotation.
      foreach (ImageInfo image in recovered.Images)
        AddThumbnail(image, GetThumbnail(image));

      tbName.Text = recovered.Name;
      tbSummary.Text = recovered.Summary;
      tbDescription.Text = recovered.Description;
      tbAuthor.Text = recovered.Artist;
      tbEmail.Text = recovered.ArtistEmail;
      cbLicense.Text = recovered.Copyright;
      dtpDate.Value = recovered.DateTaken;
    }

    #endregion

    #region publishing

    private void btPreferences_Click(object sender, EventArgs e)
    {
      using (Preferences preferences = new Preferences())
      {
        preferences.ShowDialog(this);
      }
      // The target may have changed in the dialog, so the label is rebuilt.
      UpdatePublishTo();
    }

    /// <summary>
    /// The folder or server the album is published into
    /// </summary>
    private static string PublishFolder()
    {
      // Any target other than LocalFile and Ftp falls through to its enum name.
      switch (Settings.Instance.PublishTarget)
      {
        case PublishTarget.LocalFile:
          return Settings.Instance.FileTargetSettings.TargetDirectory;
        case PublishTarget.Ftp:
          return Settings.Instance.FtpTargetSettings.FtpServer;
      }
      return Settings.Instance.PublishTarget.ToString();
    }

    private void UpdatePublishTo()
    {
      lblPublishTo.Text = string.Format(Language.fPublishTo, PublishFolder());
      // The FTP hint is shown only when each album gets its own directory on the server.
      if (Settings.Instance.PublishTarget == PublishTarget.Ftp && Settings.Instance.FtpTargetSettings.CreateAlbumDirectory)
        lblPublishTo.Text += Environment.NewLine + Environment.NewLine + Language.UnCheckCreateDir;
    }

    /// <summary>
    /// Starts publishing a copy of the album off the UI thread, when a working method is chosen
    /// </summary>
    private bool StartPublishing()
    {
      PublishTarget target = Settings.Instance.PublishTarget;
      if (target == PublishTarget.None)
      {
        ShowMessage(Language.PublishMethodNotSelected, Language.Publish);
        return false;
      }
      if (target == PublishTarget.Http)
      {
        ShowMessage(Language.MethodNotImplemented, Language.Publish);
        return false;
      }

      // The copy has its own list sharing the same ImageInfo objects, so rows that SaveCSV adds
      // stay out of the form's album.
      Album published = new Album();
      published.Images.AddRange(album.Images);
      FillAlbumInformation(published);
      published.FillMissingFields();

      publishingPage.Description = string.Format(Language.fPublishingBy, target);
      tbSteps.Clear();
      // Set before the page is entered, so UpdateButtons in PageEntered already disables
      // navigation.
      publishing = true;

      Thread publishThread = new Thread(delegate() { Publish(published, target); });
      // A background thread does not keep the process running once the form closes.
      publishThread.IsBackground = true;
      publishThread.Start();
      return true;
    }

    /// <summary>
    /// Shows a step on the publishing page; called from the publishing thread
    /// </summary>
    private void ReportStep(string step)
    {
      // BeginInvoke posts to the UI thread without waiting, so the publish thread keeps going.
      BeginInvoke((MethodInvoker)delegate
      {
        tbSteps.AppendText(step + Environment.NewLine);
      });
    }

    private void Publish(Album album, PublishTarget target)
    {
      // The root comes from the settings; it also appears in the upload failure message.
      string folder = PublishFolder();
      bool creatingFolder = false;
      string error = null;

      try
      {
        List<string> sources = new List<string>();
        List<string> temporary = new List<string>();
        foreach (ImageInfo image in album.Images)
        {
          string source = image.ImageFile;
          // A rotated image is sent from a rotated temp copy, which is deleted after the sends;
          // unrotated images are sent from their own file.
          if (image.Rotation != 0)
          {
            ReportStep(string.Format(Language.fRotating, image.FileName));
            source = Utility.RotateLossles(source, (Utility.Rotation)image.Rotation);
            temporary.Add(source);
          }
          sources.Add(source);
          album.Thumbnails.Add(image.ImageFile);
        }

        ReportStep(Language.PreparingMetaData);
        ReportStep(string.Format(Language.SavingMetadataFile, METADATA_FILE));
        // SaveCSV returns the path of a temp file, which is deleted with the rest.
        string metadata = album.SaveCSV();
        temporary.Add(metadata);

        // A collage row added by SaveCSV is sent from its own temp file.
        for (int i = sources.Count; i < album.Images.Count; i++)
        {
          sources.Add(album.Images[i].ImageFile);
          temporary.Add(album.Images[i].ImageFile);
        }

        // The flag tells the catch block whether the failure happened while making the folder.
        creatingFolder = true;
        folder = CreateFolder(target, folder, album.Name);
        creatingFolder = false;

        // Pairs sources[i] with album.Images[i], which relies on both lists being filled in the
        // same order above.
        for (int i = 0; i < album.Images.Count; i++)
          Send(target, sources[i], folder, album.Images[i].FileName);
        Send(target, metadata, folder, METADATA_FILE);

        // Temp files are deleted only after every send succeeded.
        foreach (string file in temporary)
          File.Delete(file);
      }
      catch (Exception ex)
      {
        if (creatingFolder)
          error = Language.UnableToCreateTargetDir + Environment.NewLine + Environment.NewLine + (target == PublishTarget.Ftp ? Language.ServerMayNotAllowMkdir : ex.Message);
        else
          error = string.Format(Language.fUploadFailed, folder, ex.Message);
      }

      // Runs on every outcome; a null error means success.
      BeginInvoke((MethodInvoker)delegate { PublishFinished(error); });
    }

    private FtpWebRequest CreateFtpRequest(string url, string method)
    {
      FtpWebRequest request = (FtpWebRequest)WebRequest.Create(url);
      request.Method = method;
      // Each request carries the FTP user name and password from the settings.
      request.Credentials = new NetworkCredential(Settings.Instance.FtpTargetSettings.Username, Settings.Instance.FtpTargetSettings.Password);
      return request;
    }

    /// <summary>
    /// Makes the album's folder in the target's root and returns it; on an FTP server only when
    /// each album gets its own directory
    /// </summary>
    private string CreateFolder(PublishTarget target, string root, string name)
    {
      if (target == PublishTarget.Ftp)
      {
        // Without its own directory, the files go straight into the server root.
        if (!Settings.Instance.FtpTargetSettings.CreateAlbumDirectory)
          return root;

        ReportStep(string.Format(Language.fCreatingDirectory, root + name));
        CreateFtpRequest(root + name, WebRequestMethods.Ftp.MakeDirectory).GetResponse().Close();
        return root + name + "/";
      }

      // CreateDirectory also succeeds when the folder already exists.
      string directory = Path.Combine(root, name);
      ReportStep(string.Format(Language.fCreatingDirectory, directory));
      Directory.CreateDirectory(directory);
      return directory;
    }

    private void Send(PublishTarget target, string source, string folder, string name)
    {
      if (target == PublishTarget.Ftp)
      {
        ReportStep(string.Format(Language.fUploading, name));
        FtpWebRequest request = CreateFtpRequest(folder + name, WebRequestMethods.Ftp.UploadFile);
        // The whole file is read into memory, then written to the request stream.
        byte[] data = File.ReadAllBytes(source);
        using (Stream stream = request.GetRequestStream())
        {
          stream.Write(data, 0, data.Length);
        }
        // Getting the response completes the upload; a failure throws here and is caught in
        // Publish.
        request.GetResponse().Close();
      }
      else
      {
        ReportStep(string.Format(Language.fCopying, name));
        // The third argument overwrites a file of the same name in the target.
        File.Copy(source, Path.Combine(folder, name), true);
      }
    }

    /// <summary>
    /// Moves on to the last page after a publish, or back to the publish page with the reason it
    /// failed
    /// </summary>
    private void PublishFinished(string error)
    {
      // Cleared first, so the UpdateButtons run in PageEntered enables navigation again.
      publishing = false;
      if (error == null)
      {
        wizard.MoveNext();
        // Deleted after MoveNext, because leaving the publishing page rewrites the recovery file
        // through SaveRecovery.
        File.Delete(Utility.DEFAULT_RECOVERY_FILE);
      }
      else
      {
        tbSteps.AppendText(error + Environment.NewLine);
        // The error is added to the step log, and the wizard goes back to the publish page so the
        // user can change the preferences and try again.
        wizard.MovePrevious();
        ShowMessage(error, Language.Failed);
      }
    }

    #endregion

    protected override void Dispose(bool disposing)
    {
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    /// <summary>
    /// Builds every control. The page panels start hidden with no location, and the wizard shows
    /// one at a time with the header and footer.
    /// </summary>
    private void InitializeComponent()
    {
      this.pnlHeader = new Panel();
      this.lblTitle = new Label();
      this.lblDescription = new Label();
      this.pnlFooter = new Panel();
      this.lblStatus = new Label();
      this.ckRecover = new CheckBox();
      this.btPrevious = new Button();
      this.btNext = new Button();
      this.pnlImages = new Panel();
      this.flpImages = new CustomFlowLayoutPanel();
      this.tsImages = new ToolStrip();
      this.btAdd = new ToolStripButton();
      this.btRemove = new ToolStripButton();
      this.btRotateLeft = new ToolStripButton();
      this.btRotateRight = new ToolStripButton();
      this.btResetRotations = new ToolStripButton();
      this.btShowMetaEditor = new ToolStripButton();
      this.pnlAlbumInfo = new Panel();
      this.lblName = new Label();
      this.lblSummary = new Label();
      this.lblAlbumDescription = new Label();
      this.lblAuthor = new Label();
      this.lblEmail = new Label();
      this.lblLicense = new Label();
      this.lblDate = new Label();
      this.tbName = new TextBox();
      this.tbSummary = new TextBox();
      this.tbDescription = new TextBox();
      this.tbAuthor = new TextBox();
      this.tbEmail = new TextBox();
      this.cbLicense = new ComboBox();
      this.dtpDate = new DateTimePicker();
      this.pnlPublish = new Panel();
      this.lblPublishTo = new Label();
      this.btPreferences = new Button();
      this.pnlPublishing = new Panel();
      this.pbIndicator = new PictureBox();
      this.tbSteps = new TextBox();
      this.pnlDone = new Panel();
      this.pnlHeader.SuspendLayout();
      this.pnlFooter.SuspendLayout();
      this.pnlImages.SuspendLayout();
      this.tsImages.SuspendLayout();
      this.pnlAlbumInfo.SuspendLayout();
      this.pnlPublish.SuspendLayout();
      this.pnlPublishing.SuspendLayout();
      ((System.ComponentModel.ISupportInitialize)(this.pbIndicator)).BeginInit();
      this.SuspendLayout();
      // 
      // pnlHeader
      // 
      this.pnlHeader.BackColor = Color.White;
      this.pnlHeader.Controls.Add(this.lblTitle);
      this.pnlHeader.Controls.Add(this.lblDescription);
      this.pnlHeader.Name = "pnlHeader";
      this.pnlHeader.Size = new Size(600, 60);
      this.pnlHeader.TabIndex = 0;
      // 
      // lblTitle
      // 
      this.lblTitle.AutoSize = true;
      this.lblTitle.Font = new Font("Segoe UI", 12F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
      this.lblTitle.Location = new Point(12, 8);
      this.lblTitle.Name = "lblTitle";
      this.lblTitle.TabIndex = 0;
      // 
      // lblDescription
      // 
      this.lblDescription.Location = new Point(14, 34);
      this.lblDescription.Name = "lblDescription";
      this.lblDescription.Size = new Size(574, 22);
      this.lblDescription.TabIndex = 1;
      // 
      // pnlFooter
      // 
      this.pnlFooter.Controls.Add(this.lblStatus);
      this.pnlFooter.Controls.Add(this.ckRecover);
      this.pnlFooter.Controls.Add(this.btPrevious);
      this.pnlFooter.Controls.Add(this.btNext);
      this.pnlFooter.Name = "pnlFooter";
      this.pnlFooter.Size = new Size(600, 64);
      this.pnlFooter.TabIndex = 1;
      // 
      // lblStatus
      // 
      this.lblStatus.Location = new Point(9, 6);
      this.lblStatus.Name = "lblStatus";
      this.lblStatus.Size = new Size(580, 20);
      this.lblStatus.TabIndex = 0;
      // 
      // ckRecover
      // 
      this.ckRecover.AutoSize = true;
      this.ckRecover.Location = new Point(12, 34);
      this.ckRecover.Name = "ckRecover";
      this.ckRecover.TabIndex = 1;
      this.ckRecover.UseVisualStyleBackColor = true;
      // 
      // btPrevious
      // 
      this.btPrevious.Image = Resources.go_previous;
      this.btPrevious.Location = new Point(400, 30);
      this.btPrevious.Name = "btPrevious";
      this.btPrevious.Size = new Size(90, 26);
      this.btPrevious.TabIndex = 2;
      this.btPrevious.TextImageRelation = TextImageRelation.ImageBeforeText;
      this.btPrevious.UseVisualStyleBackColor = true;
      this.btPrevious.Click += new EventHandler(this.btPrevious_Click);
      // 
      // btNext
      // 
      this.btNext.Location = new Point(498, 30);
      this.btNext.Name = "btNext";
      this.btNext.Size = new Size(90, 26);
      this.btNext.TabIndex = 3;
      this.btNext.TextImageRelation = TextImageRelation.TextBeforeImage;
      this.btNext.UseVisualStyleBackColor = true;
      this.btNext.Click += new EventHandler(this.btNext_Click);
      // 
      // pnlImages
      // 
      this.pnlImages.Controls.Add(this.flpImages);
      this.pnlImages.Controls.Add(this.tsImages);
      this.pnlImages.Name = "pnlImages";
      this.pnlImages.Size = new Size(600, 380);
      this.pnlImages.TabIndex = 2;
      this.pnlImages.Visible = false;
      // 
      // flpImages
      // 
      this.flpImages.AllowDrop = true;
      this.flpImages.AutoScroll = true;
      this.flpImages.BorderStyle = BorderStyle.FixedSingle;
      this.flpImages.Location = new Point(8, 8);
      this.flpImages.Name = "flpImages";
      this.flpImages.Size = new Size(584, 340);
      this.flpImages.TabIndex = 0;
      this.flpImages.DragEnter += new DragEventHandler(this.flpImages_DragEnter);
      this.flpImages.DragDrop += new DragEventHandler(this.flpImages_DragDrop);
      this.flpImages.MouseClick += new MouseEventHandler(this.flpImages_MouseClick);
      // 
      // tsImages
      // 
      this.tsImages.Dock = DockStyle.Bottom;
      this.tsImages.GripStyle = ToolStripGripStyle.Hidden;
      this.tsImages.Items.AddRange(new ToolStripItem[] {
        this.btAdd,
        this.btRemove,
        this.btRotateLeft,
        this.btRotateRight,
        this.btResetRotations,
        this.btShowMetaEditor});
      this.tsImages.Name = "tsImages";
      this.tsImages.TabIndex = 1;
      // 
      // btAdd
      // 
      this.btAdd.DisplayStyle = ToolStripItemDisplayStyle.Image;
      this.btAdd.Image = Resources.list_add;
      this.btAdd.Name = "btAdd";
      this.btAdd.Click += new EventHandler(this.btAdd_Click);
      // 
      // btRemove
      // 
      this.btRemove.DisplayStyle = ToolStripItemDisplayStyle.Image;
      this.btRemove.Image = Resources.list_remove;
      this.btRemove.Name = "btRemove";
      this.btRemove.Click += new EventHandler(this.btRemove_Click);
      // 
      // btRotateLeft
      // 
      this.btRotateLeft.DisplayStyle = ToolStripItemDisplayStyle.Image;
      this.btRotateLeft.Image = Resources.image_rotate_left;
      this.btRotateLeft.Name = "btRotateLeft";
      this.btRotateLeft.Click += new EventHandler(this.btRotateLeft_Click);
      // 
      // btRotateRight
      // 
      this.btRotateRight.DisplayStyle = ToolStripItemDisplayStyle.Image;
      this.btRotateRight.Image = Resources.image_rotate_right;
      this.btRotateRight.Name = "btRotateRight";
      this.btRotateRight.Click += new EventHandler(this.btRotateRight_Click);
      // 
      // btResetRotations
      // 
      this.btResetRotations.DisplayStyle = ToolStripItemDisplayStyle.Text;
      this.btResetRotations.Name = "btResetRotations";
      this.btResetRotations.Click += new EventHandler(this.btResetRotations_Click);
      // 
      // btShowMetaEditor
      // 
      this.btShowMetaEditor.DisplayStyle = ToolStripItemDisplayStyle.Image;
      this.btShowMetaEditor.Image = Resources.system_search;
      this.btShowMetaEditor.Name = "btShowMetaEditor";
      this.btShowMetaEditor.Click += new EventHandler(this.btShowMetaEditor_Click);
      // 
      // pnlAlbumInfo
      // 
      this.pnlAlbumInfo.Controls.Add(this.lblName);
      this.pnlAlbumInfo.Controls.Add(this.tbName);
      this.pnlAlbumInfo.Controls.Add(this.lblSummary);
      this.pnlAlbumInfo.Controls.Add(this.tbSummary);
      this.pnlAlbumInfo.Controls.Add(this.lblAlbumDescription);
      this.pnlAlbumInfo.Controls.Add(this.tbDescription);
      this.pnlAlbumInfo.Controls.Add(this.lblAuthor);
      this.pnlAlbumInfo.Controls.Add(this.tbAuthor);
      this.pnlAlbumInfo.Controls.Add(this.lblEmail);
      this.pnlAlbumInfo.Controls.Add(this.tbEmail);
      this.pnlAlbumInfo.Controls.Add(this.lblLicense);
      this.pnlAlbumInfo.Controls.Add(this.cbLicense);
      this.pnlAlbumInfo.Controls.Add(this.lblDate);
      this.pnlAlbumInfo.Controls.Add(this.dtpDate);
      this.pnlAlbumInfo.Name = "pnlAlbumInfo";
      this.pnlAlbumInfo.Size = new Size(600, 260);
      this.pnlAlbumInfo.TabIndex = 3;
      this.pnlAlbumInfo.Visible = false;
      // 
      // lblName
      // 
      this.lblName.AutoSize = true;
      this.lblName.Location = new Point(12, 15);
      this.lblName.Name = "lblName";
      this.lblName.TabIndex = 0;
      // 
      // tbName
      // 
      this.tbName.Location = new Point(120, 12);
      this.tbName.Name = "tbName";
      this.tbName.Size = new Size(468, 23);
      this.tbName.TabIndex = 1;
      // 
      // lblSummary
      // 
      this.lblSummary.AutoSize = true;
      this.lblSummary.Location = new Point(12, 43);
      this.lblSummary.Name = "lblSummary";
      this.lblSummary.TabIndex = 2;
      // 
      // tbSummary
      // 
      this.tbSummary.Location = new Point(120, 40);
      this.tbSummary.Name = "tbSummary";
      this.tbSummary.Size = new Size(468, 23);
      this.tbSummary.TabIndex = 3;
      // 
      // lblAlbumDescription
      // 
      this.lblAlbumDescription.AutoSize = true;
      this.lblAlbumDescription.Location = new Point(12, 71);
      this.lblAlbumDescription.Name = "lblAlbumDescription";
      this.lblAlbumDescription.TabIndex = 4;
      // 
      // tbDescription
      // 
      this.tbDescription.Location = new Point(120, 68);
      this.tbDescription.Multiline = true;
      this.tbDescription.Name = "tbDescription";
      this.tbDescription.Size = new Size(468, 56);
      this.tbDescription.TabIndex = 5;
      // 
      // lblAuthor
      // 
      this.lblAuthor.AutoSize = true;
      this.lblAuthor.Location = new Point(12, 135);
      this.lblAuthor.Name = "lblAuthor";
      this.lblAuthor.TabIndex = 6;
      // 
      // tbAuthor
      // 
      this.tbAuthor.Location = new Point(120, 132);
      this.tbAuthor.Name = "tbAuthor";
      this.tbAuthor.Size = new Size(468, 23);
      this.tbAuthor.TabIndex = 7;
      // 
      // lblEmail
      // 
      this.lblEmail.AutoSize = true;
      this.lblEmail.Location = new Point(12, 163);
      this.lblEmail.Name = "lblEmail";
      this.lblEmail.TabIndex = 8;
      // 
      // tbEmail
      // 
      this.tbEmail.Location = new Point(120, 160);
      this.tbEmail.Name = "tbEmail";
      this.tbEmail.Size = new Size(468, 23);
      this.tbEmail.TabIndex = 9;
      // 
      // lblLicense
      // 
      this.lblLicense.AutoSize = true;
      this.lblLicense.Location = new Point(12, 191);
      this.lblLicense.Name = "lblLicense";
      this.lblLicense.TabIndex = 10;
      // 
      // cbLicense
      // 
      this.cbLicense.Location = new Point(120, 188);
      this.cbLicense.Name = "cbLicense";
      this.cbLicense.Size = new Size(468, 23);
      this.cbLicense.TabIndex = 11;
      // 
      // lblDate
      // 
      this.lblDate.AutoSize = true;
      this.lblDate.Location = new Point(12, 219);
      this.lblDate.Name = "lblDate";
      this.lblDate.TabIndex = 12;
      // 
      // dtpDate
      // 
      this.dtpDate.Location = new Point(120, 216);
      this.dtpDate.Name = "dtpDate";
      this.dtpDate.Size = new Size(468, 23);
      this.dtpDate.TabIndex = 13;
      // 
      // pnlPublish
      // 
      this.pnlPublish.Controls.Add(this.lblPublishTo);
      this.pnlPublish.Controls.Add(this.btPreferences);
      this.pnlPublish.Name = "pnlPublish";
      this.pnlPublish.Size = new Size(600, 260);
      this.pnlPublish.TabIndex = 4;
      this.pnlPublish.Visible = false;
      // 
      // lblPublishTo
      // 
      this.lblPublishTo.Location = new Point(12, 12);
      this.lblPublishTo.Name = "lblPublishTo";
      this.lblPublishTo.Size = new Size(576, 120);
      this.lblPublishTo.TabIndex = 0;
      // 
      // btPreferences
      // 
      this.btPreferences.Image = Resources.application_preferences;
      this.btPreferences.Location = new Point(12, 140);
      this.btPreferences.Name = "btPreferences";
      this.btPreferences.Size = new Size(130, 28);
      this.btPreferences.TabIndex = 1;
      this.btPreferences.TextImageRelation = TextImageRelation.ImageBeforeText;
      this.btPreferences.UseVisualStyleBackColor = true;
      this.btPreferences.Click += new EventHandler(this.btPreferences_Click);
      // 
      // pnlPublishing
      // 
      this.pnlPublishing.Controls.Add(this.pbIndicator);
      this.pnlPublishing.Controls.Add(this.tbSteps);
      this.pnlPublishing.Name = "pnlPublishing";
      this.pnlPublishing.Size = new Size(600, 260);
      this.pnlPublishing.TabIndex = 5;
      this.pnlPublishing.Visible = false;
      // 
      // pbIndicator
      // 
      this.pbIndicator.Image = Resources.indicator_medium;
      this.pbIndicator.Location = new Point(12, 12);
      this.pbIndicator.Name = "pbIndicator";
      this.pbIndicator.Size = new Size(32, 32);
      this.pbIndicator.TabIndex = 0;
      this.pbIndicator.TabStop = false;
      // 
      // tbSteps
      // 
      this.tbSteps.Location = new Point(52, 12);
      this.tbSteps.Multiline = true;
      this.tbSteps.Name = "tbSteps";
      this.tbSteps.ReadOnly = true;
      this.tbSteps.ScrollBars = ScrollBars.Vertical;
      this.tbSteps.Size = new Size(536, 236);
      this.tbSteps.TabIndex = 1;
      // 
      // pnlDone
      // 
      this.pnlDone.Name = "pnlDone";
      this.pnlDone.Size = new Size(600, 80);
      this.pnlDone.TabIndex = 6;
      this.pnlDone.Visible = false;
      // 
      // MainForm
      // 
      this.AutoScaleMode = AutoScaleMode.None;
      this.Controls.Add(this.pnlHeader);
      this.Controls.Add(this.pnlImages);
      this.Controls.Add(this.pnlAlbumInfo);
      this.Controls.Add(this.pnlPublish);
      this.Controls.Add(this.pnlPublishing);
      this.Controls.Add(this.pnlDone);
      this.Controls.Add(this.pnlFooter);
      this.Font = new Font("Segoe UI", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
      this.FormBorderStyle = FormBorderStyle.FixedSingle;
      this.MaximizeBox = false;
      this.Name = "MainForm";
      this.StartPosition = FormStartPosition.CenterScreen;
      this.pnlHeader.ResumeLayout(false);
      this.pnlHeader.PerformLayout();
      this.pnlFooter.ResumeLayout(false);
      this.pnlFooter.PerformLayout();
      this.tsImages.ResumeLayout(false);
      this.tsImages.PerformLayout();
      this.pnlImages.ResumeLayout(false);
      this.pnlImages.PerformLayout();
      this.pnlAlbumInfo.ResumeLayout(false);
      this.pnlAlbumInfo.PerformLayout();
      this.pnlPublish.ResumeLayout(false);
      this.pnlPublishing.ResumeLayout(false);
      this.pnlPublishing.PerformLayout();
      ((System.ComponentModel.ISupportInitialize)(this.pbIndicator)).EndInit();
      this.ResumeLayout(false);
      this.PerformLayout();
    }
  }
}
