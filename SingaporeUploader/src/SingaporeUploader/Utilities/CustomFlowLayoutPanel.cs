using System.Windows.Forms;

namespace SingaporeUploader.Utilities
{
  using System.Drawing;
  using ImageViewer.Painters;
  using Singapore;

  /// <summary>
  /// Provides a custom FlowLayoutPanel that shows a placeholder text while it holds
  /// no controls
  /// </summary>
  public class CustomFlowLayoutPanel : FlowLayoutPanel
  {
    TextPainter txtPainter;

    /// <summary>
    /// Initializes a new instance of the <see cref="CustomFlowLayoutPanel"/> class.
    /// </summary>
    public CustomFlowLayoutPanel()
    {
      //  Set the control styles so that the control will be redrawn if it
      //  is resized.
      SetStyle(ControlStyles.ResizeRedraw, true);
      // Applies the resize-redraw style at once, so the empty-panel hint is repainted whenever the
      // panel changes size.
      UpdateStyles();

      //  Assign the paint event.
      Paint += new PaintEventHandler(CustomFlowLayoutPanel_Paint);


      Font f = new Font("Segoe UI", 12, FontStyle.Bold);
      // The backdrop is black at alpha 100 of 255, so it shows as a translucent band behind the
      // white text.
      txtPainter = new TextPainter("Drop Photos Here", f, Color.White, Color.FromArgb(100, Color.Black.R, Color.Black.G, Color.Black.B), this);
      txtPainter.AutoRedrawParent = false;
    }

    public Font NoItemsFont
    {
      get { return txtPainter.Font; }
      set { txtPainter.Font = value; }
    }

    /// <summary>
    /// Setting this does not invalidate the panel, so a new value appears on the next repaint.
    /// </summary>
    public string NoItemsText
    {
      get { return txtPainter.Text; }
      set { txtPainter.Text = value; }
    }

    //  Handles the Paint event of the CustomFlowLayoutPanel control.
    void CustomFlowLayoutPanel_Paint(object sender, PaintEventArgs e)
    {
      //  If we have no controls, draw the placeholder text.
      if (Controls.Count == 0)
      {
        // The paint event's Graphics belongs to the caller, so it is not disposed here.
        var g = e.Graphics;

        // center the text
        Point p = Helpers.CenterImage(txtPainter.Measure(g), Size);
        // The position is recomputed on every paint, so the text stays centred after a resize,
        // or after a change to the text or font.
        txtPainter.Location = p;

        // draw the text
        txtPainter.Paint(g);
      }
    }
  }
}
